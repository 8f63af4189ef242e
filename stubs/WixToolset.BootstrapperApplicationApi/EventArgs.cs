// Stand-in for the Burn engine's API (WixToolset.BootstrapperApplicationApi): the arguments of the
// engine's events that the installer's bootstrapper application handles.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    /// <summary>Base of the events that end a phase: Status is an HRESULT, below 0 on failure.</summary>
    public abstract class StatusEventArgs : EventArgs
    {
        protected StatusEventArgs(int status) { Status = status; }
        public int Status { get; }
    }

    public class DetectCompleteEventArgs : StatusEventArgs
    {
        public DetectCompleteEventArgs(int status) : base(status) { }
    }

    public class PlanCompleteEventArgs : StatusEventArgs
    {
        public PlanCompleteEventArgs(int status) : base(status) { }
    }

    public class ApplyCompleteEventArgs : StatusEventArgs
    {
        public ApplyCompleteEventArgs(int status) : base(status) { }
    }

    /// <summary>Another version of this bundle is registered on the machine.</summary>
    public class DetectRelatedBundleEventArgs : EventArgs
    {
        public DetectRelatedBundleEventArgs(string bundleCode, string version)
        {
            BundleCode = bundleCode;
            Version = version;
        }
        public string BundleCode { get; }
        public string Version { get; }
    }

    /// <summary>A package's state was found.</summary>
    public class DetectPackageCompleteEventArgs : EventArgs
    {
        public DetectPackageCompleteEventArgs(string packageId, PackageState state)
        {
            PackageId = packageId;
            State = state;
        }
        public string PackageId { get; }
        public PackageState State { get; }
    }

    /// <summary>Plan asks what to do with a related bundle; the handler sets State.</summary>
    public class PlanRelatedBundleEventArgs : EventArgs
    {
        public PlanRelatedBundleEventArgs(string bundleCode, RequestState state)
        {
            BundleCode = bundleCode;
            State = state;
        }
        public string BundleCode { get; }
        public RequestState State { get; set; }
    }

    /// <summary>Progress of apply; a handler that sets Cancel stops it.</summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(string packageId, int progressPercentage, int overallPercentage)
        {
            PackageId = packageId;
            ProgressPercentage = progressPercentage;
            OverallPercentage = overallPercentage;
        }
        public string PackageId { get; }
        public int ProgressPercentage { get; }
        public int OverallPercentage { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>A package failed during apply.</summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string packageId, int errorCode, string errorMessage)
        {
            PackageId = packageId;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
        public string PackageId { get; }
        public int ErrorCode { get; }
        public string ErrorMessage { get; }
    }
}
