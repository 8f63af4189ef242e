/*
 * Provides the shared machinery for connection tests. It keeps the result object that is locked
 * around every change, and it runs work on a dedicated thread. ExecuteAction turns exceptions into
 * a status and a message. Subclasses implement Start and then report progress through
 * AddTestResult, UpdateResult and TestCompleted. Callers poll GetResult for a cloned snapshot
 * while the test runs, and can call Stop to end it early.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Localization;
using System;
using System.Linq;
using System.Threading;

namespace PoweredBy.TestConnectionService.TestConnection;

public abstract class BaseTest : ITestConnection
{
    private static readonly Logger Logger = LogManager.GetLogger(StringLoader.GetString(580720028));

    protected readonly ITestConnectionDependencies _dependencies;
    /// <summary>
    /// Acts both as the shared result and as the lock object. Derived tests pass the same instance
    /// to nested tests, such as the license and Redis tests, so all their rows land in one list.
    /// </summary>
    protected readonly TestConnectionResult _testConnectionResult;

    private bool _stopped;
    private int _platformConnectionId;

    public abstract int TestIterations { get; }

    protected ILocalizationProvider Localization => _dependencies.LocalizationProvider;

    protected BaseTest(
        ITestConnectionDependencies dependencies,
        TestConnectionResult testConnectionResult)
    {
        // Rejects a missing dependency set at construction, because Localization and every derived
        // test read from it later.
        if (dependencies == null)
        {
            throw new ArgumentNullException(StringLoader.GetString(580720011));
        }
        _dependencies = dependencies;
        _testConnectionResult = testConnectionResult;
    }

    protected BaseTest(ITestConnectionDependencies dependencies)
        : this(dependencies, new TestConnectionResult())
    {
    }

    /// <summary>
    /// Copies Completed and clones each result under the lock, so the caller gets a snapshot that
    /// later updates cannot change. If copying throws, the error is logged and whatever was filled
    /// in so far is returned.
    /// </summary>
    public virtual TestConnectionResult GetResult()
    {
        var result = new TestConnectionResult();

        lock (_testConnectionResult)
        {
            try
            {
                result.Completed = _testConnectionResult.Completed;
                result.Results = _testConnectionResult.Results.Select(r => r.Clone()).ToList();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        return result;
    }

    protected bool Stopped => _stopped;

    /// <summary>
    /// Sets the flag that the action loop checks before each action, and marks the result completed
    /// at once. An action already running is not interrupted.
    /// </summary>
    public void Stop()
    {
        _stopped = true;
        TestCompleted();
    }

    public abstract void Start(Configuration configuration, Guid configurationId);

    protected void DoWork(Action action)
    {
        // Starts a new thread with a 4194304-byte maximum stack size and returns without waiting
        // for it. Exceptions inside the action are not caught here.
        var thread = new Thread(() => { action(); }, 4194304);

        thread.Start();
    }

    protected void TestCompleted()
    {
        lock (_testConnectionResult)
        {
            _testConnectionResult.Completed = true;
        }
    }

    protected string GetLocalizationResource(string key)
    {
        return Localization.Get(string.Format(StringLoader.GetString(580719981), key));
    }

    protected string GetLocalizationResourceFormat(string key, params object[] args)
    {
        // Unlike GetLocalizationResource, which inserts the key into a format template, this
        // method appends the key to a fixed prefix and formats the resolved text with args.
        return Localization.GetFormat(StringLoader.GetString(580719941) + key, args);
    }

    protected string GetLicenseLocalizationResource(string key)
    {
        return Localization.Get(string.Format(StringLoader.GetString(580719952), key));
    }

    protected void AddTestResult(TestStateResult result)
    {
        lock (_testConnectionResult)
        {
            _testConnectionResult.Results.Add(result);
        }
    }

    /// <summary>
    /// Silently does nothing when no result carries the given id.
    /// </summary>
    protected void UpdateResult(Guid id, TestConnectionStatus status, string message, TestExtraInformation extraInformation = null)
    {
        lock (_testConnectionResult)
        {
            if (_testConnectionResult.Results.Any(r => r.Id == id))
            {
                var result = _testConnectionResult.Results.First(r => r.Id == id);
                result.Status = status;
                result.Message = message;
                result.ExtraInformation = extraInformation;
            }
        }
    }

    /// <summary>
    /// A TestConnectionException supplies both the status and the message. Any other exception is
    /// logged, and ErrorMessage is used as a format template with the exception text as {0}. For
    /// example, "Failed: {0}" plus "timeout" becomes "Failed: timeout" with status Error.
    /// </summary>
    protected TestConnectionStatus ExecuteAction(TestAction testAction)
    {
        try
        {
            testAction.Action.Invoke();

            return TestConnectionStatus.Success;
        }
        catch (TestConnectionException e)
        {
            testAction.ErrorMessage = e.Message;
            return e.Status;
        }
        catch (Exception e)
        {
            Logger.Error(e);
            testAction.ErrorMessage = string.Format(testAction.ErrorMessage, e.Message);
            return TestConnectionStatus.Error;
        }
    }

    protected string TestingMessage => GetLocalizationResource(StringLoader.GetString(580719906));
    protected string SuccessTestMessage => GetLocalizationResource(StringLoader.GetString(580719880));
    protected string FailedTestMessage => GetLocalizationResource(StringLoader.GetString(580719748));

    /// <summary>
    /// Zero means no platform connection is linked. In that case BaseTestConnection skips writing
    /// the overall status back to the repository.
    /// </summary>
    public int PlatformConnectionId { get => _platformConnectionId; set => _platformConnectionId = value; }
}
