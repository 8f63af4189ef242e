// Stand-in for the Windows PowerShell 5.1 pipeline API (Runspace.CreatePipeline, Pipeline,
// PipelineReader/Writer, RunspaceInvoke), which PowerShellStandard.Library does not carry and no
// registry serves. Written from its callers (065 PowerShellExecuter, PipelineExecutor); it hands
// every call on to System.Management.Automation.PowerShell on the same runspace, so it works
// wherever a PowerShell engine is installed.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace System.Management.Automation.Runspaces
{
    // PipelineState is PowerShellStandard's (System.Management.Automation.Runspaces).

    public sealed class PipelineStateInfo
    {
        internal PipelineStateInfo(PipelineState state, Exception reason = null)
        {
            State = state;
            Reason = reason;
        }

        public PipelineState State { get; }

        public Exception Reason { get; }
    }

    public sealed class PipelineStateEventArgs : EventArgs
    {
        internal PipelineStateEventArgs(PipelineStateInfo info)
        {
            PipelineStateInfo = info;
        }

        public PipelineStateInfo PipelineStateInfo { get; }
    }

    /// <summary>The commands of a pipeline, in order: scripts and commands with parameters.</summary>
    public sealed class PipelineCommandCollection : Collection<Command>
    {
        public void Add(string command)
        {
            Add(new Command(command));
        }

        public void AddScript(string scriptContents)
        {
            Add(new Command(scriptContents, true));
        }

        public void AddScript(string scriptContents, bool useLocalScope)
        {
            Add(new Command(scriptContents, true, useLocalScope));
        }
    }

    /// <summary>Reads the objects a pipeline writes; DataReady fires when new ones arrive and once at
    /// the end.</summary>
    public sealed class PipelineReader<T>
    {
        private readonly Queue<T> _items = new Queue<T>();
        private readonly object _sync = new object();
        private bool _closed;

        public event EventHandler DataReady;

        public int Count
        {
            get { lock (_sync) return _items.Count; }
        }

        public bool EndOfPipeline
        {
            get { lock (_sync) return _closed && _items.Count == 0; }
        }

        public Collection<T> NonBlockingRead()
        {
            lock (_sync)
            {
                var result = new Collection<T>(_items.ToList());
                _items.Clear();
                return result;
            }
        }

        public T Read()
        {
            lock (_sync)
            {
                while (_items.Count == 0 && !_closed) Monitor.Wait(_sync);
                return _items.Count > 0 ? _items.Dequeue() : default(T);
            }
        }

        internal void Write(T item)
        {
            lock (_sync)
            {
                _items.Enqueue(item);
                Monitor.PulseAll(_sync);
            }
            DataReady?.Invoke(this, EventArgs.Empty);
        }

        internal void Close()
        {
            lock (_sync)
            {
                _closed = true;
                Monitor.PulseAll(_sync);
            }
            DataReady?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Input of a pipeline.</summary>
    public sealed class PipelineWriter
    {
        private readonly List<object> _items = new List<object>();

        public bool IsOpen { get; private set; } = true;

        public int Write(object obj)
        {
            if (!IsOpen) throw new PipelineClosedException("The pipeline input is closed.");
            _items.Add(obj);
            return 1;
        }

        public void Close()
        {
            IsOpen = false;
        }

        internal IList<object> Items => _items;
    }

    public class PipelineClosedException : RuntimeException
    {
        public PipelineClosedException(string message) : base(message)
        {
        }
    }

    /// <summary>A pipeline of commands on a runspace.</summary>
    public sealed class Pipeline : IDisposable
    {
        private readonly Runspace _runspace;
        private PowerShell _powerShell;

        internal Pipeline(Runspace runspace, string command)
        {
            _runspace = runspace ?? throw new ArgumentNullException(nameof(runspace));
            if (!string.IsNullOrEmpty(command)) Commands.AddScript(command);
        }

        public PipelineCommandCollection Commands { get; } = new PipelineCommandCollection();

        public PipelineReader<PSObject> Output { get; } = new PipelineReader<PSObject>();

        public PipelineReader<object> Error { get; } = new PipelineReader<object>();

        public PipelineWriter Input { get; } = new PipelineWriter();

        public PipelineStateInfo PipelineStateInfo { get; private set; } = new PipelineStateInfo(PipelineState.NotStarted);

        public event EventHandler<PipelineStateEventArgs> StateChanged;

        public Collection<PSObject> Invoke()
        {
            return Invoke(Input.Items);
        }

        public Collection<PSObject> Invoke(IEnumerable input)
        {
            var ps = Build();
            SetState(PipelineState.Running);
            try
            {
                var results = input == null ? ps.Invoke() : ps.Invoke(input);
                foreach (var r in results) Output.Write(r);
                foreach (var e in ps.Streams.Error) Error.Write(e);
                Output.Close();
                Error.Close();
                SetState(ps.HadErrors ? PipelineState.Failed : PipelineState.Completed);
                return results;
            }
            catch (Exception ex)
            {
                foreach (var e in ps.Streams.Error) Error.Write(e);
                Output.Close();
                Error.Close();
                SetState(PipelineState.Failed, ex);
                throw;
            }
        }

        public void InvokeAsync()
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    Invoke();
                }
                catch (Exception)
                {
                    // The failure is in PipelineStateInfo.Reason and the Error reader.
                }
            });
        }

        public void Stop()
        {
            SetState(PipelineState.Stopping);
            _powerShell?.Stop();
            SetState(PipelineState.Stopped);
        }

        public void Dispose()
        {
            _powerShell?.Dispose();
        }

        private PowerShell Build()
        {
            var ps = PowerShell.Create();
            ps.Runspace = _runspace;
            foreach (var command in Commands)
            {
                if (command.IsScript) ps.AddScript(command.CommandText, command.UseLocalScope);
                else ps.AddCommand(command.CommandText);
                foreach (var p in command.Parameters)
                {
                    if (p.Value == null) ps.AddParameter(p.Name);
                    else ps.AddParameter(p.Name, p.Value);
                }
            }
            _powerShell = ps;
            return ps;
        }

        private void SetState(PipelineState state, Exception reason = null)
        {
            PipelineStateInfo = new PipelineStateInfo(state, reason);
            StateChanged?.Invoke(this, new PipelineStateEventArgs(PipelineStateInfo));
        }
    }

    /// <summary>The Windows PowerShell 5.1 way to start a pipeline on a runspace.</summary>
    public static class RunspacePipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace)
        {
            return new Pipeline(runspace, null);
        }

        public static Pipeline CreatePipeline(this Runspace runspace, string command)
        {
            return new Pipeline(runspace, command);
        }
    }
}

namespace System.Management.Automation
{
    using System.Management.Automation.Runspaces;

    /// <summary>Runs a script on a runspace and returns its output and errors.</summary>
    public class RunspaceInvoke : IDisposable
    {
        private readonly Runspace _runspace;

        public RunspaceInvoke(Runspace runspace)
        {
            _runspace = runspace ?? throw new ArgumentNullException(nameof(runspace));
        }

        public Collection<PSObject> Invoke(string script)
        {
            return Invoke(script, null, out _);
        }

        public Collection<PSObject> Invoke(string script, IEnumerable input)
        {
            return Invoke(script, input, out _);
        }

        public Collection<PSObject> Invoke(string script, IEnumerable input, out IList errors)
        {
            var pipeline = _runspace.CreatePipeline(script);
            try
            {
                return pipeline.Invoke(input);
            }
            finally
            {
                errors = pipeline.Error.NonBlockingRead().ToList();
                pipeline.Dispose();
            }
        }

        public void Dispose()
        {
        }
    }
}
