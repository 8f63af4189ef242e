// Stand-in for the Burn engine's API (WixToolset.BootstrapperApplicationApi): the base class of a
// managed bootstrapper application. The engine raises its events through the On... methods.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    public abstract class BootstrapperApplication
    {
        /// <summary>The engine that runs this application, set before Run.</summary>
        protected IEngine engine;

        /// <summary>How the bundle was started, set before Run.</summary>
        protected IBootstrapperCommand command;

        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanRelatedBundleEventArgs> PlanRelatedBundle;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;

        internal void Start(IEngine startEngine, IBootstrapperCommand startCommand)
        {
            engine = startEngine;
            command = startCommand;
            Run();
        }

        /// <summary>The application's own loop: it returns when the application quits.</summary>
        protected abstract void Run();

        protected internal virtual void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args) => DetectRelatedBundle?.Invoke(this, args);
        protected internal virtual void OnDetectPackageComplete(DetectPackageCompleteEventArgs args) => DetectPackageComplete?.Invoke(this, args);
        protected internal virtual void OnDetectComplete(DetectCompleteEventArgs args) => DetectComplete?.Invoke(this, args);
        protected internal virtual void OnPlanRelatedBundle(PlanRelatedBundleEventArgs args) => PlanRelatedBundle?.Invoke(this, args);
        protected internal virtual void OnPlanComplete(PlanCompleteEventArgs args) => PlanComplete?.Invoke(this, args);
        protected internal virtual void OnProgress(ProgressEventArgs args) => Progress?.Invoke(this, args);
        protected internal virtual void OnError(ErrorEventArgs args) => Error?.Invoke(this, args);
        protected internal virtual void OnApplyComplete(ApplyCompleteEventArgs args) => ApplyComplete?.Invoke(this, args);
    }

    /// <summary>Entry point: starts the engine stand-in and runs the application on it.</summary>
    public static class ManagedBootstrapperApplication
    {
        public static void Run(BootstrapperApplication application)
        {
            var command = new BootstrapperCommand(Environment.GetCommandLineArgs());
            var engine = new Engine(application, command);
            application.Start(engine, command);
            engine.WaitForIdle();
        }
    }
}
