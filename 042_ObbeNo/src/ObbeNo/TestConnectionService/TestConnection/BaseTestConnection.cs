/*
 * Turns a list of titled actions into a sequential connection test. Start gathers the subclass
 * actions and then runs the Redis test, the license test (only when the configuration id is not
 * empty) and the action sequence on one worker thread. Each action adds a Testing row and then
 * updates it to its outcome. A failed critical action ends the sequence early. Afterwards the
 * worst status across all rows is saved to the linked platform connection, and the result is
 * marked completed.
 */
using PoweredBy.DataAccess.Repositories.Interfaces;
using NLog;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.TestConnectionService.TestConnection;

public abstract class BaseTestConnection : BaseTest
{
    private readonly List<TestAction> _actions;
    private readonly LicenseTest _licenseTest;
    private readonly RedisTestConnection _redisTestConnection;
    private readonly IPlatformConnectionRepository _platformConnectionRepository;

    /// <summary>
    /// _actions is filled only by Start, so before Start this count covers only the license test
    /// iterations.
    /// </summary>
    public override int TestIterations => _actions.Count + _licenseTest.TestIterations;

    protected abstract string Title { get; }

    protected abstract IList<TestAction> GetActions(Configuration configuration, Guid configurationId);

    protected BaseTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
        _licenseTest = new LicenseTest(dependencies, _testConnectionResult);
        _redisTestConnection = new RedisTestConnection(dependencies, _testConnectionResult);
        _actions = new List<TestAction>();
        _platformConnectionRepository = dependencies.PlatformConnectionRepository;
    }

    /// <summary>
    /// GetActions runs on the calling thread before the worker starts, so exceptions from building
    /// services or exporters reach the caller directly.
    /// </summary>
    public override void Start(Configuration configuration, Guid configurationId)
    {
        _actions.AddRange(GetActions(configuration, configurationId));

        DoWork(() =>
        {
            _redisTestConnection.Start(configuration, configurationId);
            if (configurationId != Guid.Empty)
            {
              _licenseTest.Start(configuration, configurationId);
            }

            ExecuteActionsSequence(_actions);
        });
    }

    protected TestAction CreateAction(string title, Action action, bool isCritical = false)
    {
      return CreateAction(title, action, FailedTestMessage, SuccessTestMessage, isCritical);
    }

    /// <summary>
    /// A null or empty errorMessage or successMessage falls back to the default failed or success
    /// text. Subclasses therefore pass null to mean "use the default".
    /// </summary>
    protected TestAction CreateAction(
        string title,
        Action action,
        string errorMessage,
        string successMessage,
        bool isCritical = false,
        TestExtraInformation extraInformation = null)
    {
        return new TestAction
        {
            Action = action,
            Title = title,
            ErrorMessage = string.IsNullOrEmpty(errorMessage) ? FailedTestMessage : errorMessage,
            SuccessMessage = string.IsNullOrEmpty(successMessage) ? SuccessTestMessage : successMessage,
            IsCritical = isCritical,
            ExtraInformation = extraInformation
        };
    }

    /// <summary>
    /// Called on the worker thread after the Redis and license tests have been started. It catches
    /// and logs any exception, and in that case TestCompleted is not reached on this path.
    /// </summary>
    private void ExecuteActionsSequence(IEnumerable<TestAction> actions)
    {
        try
        {
            foreach (TestAction action in actions)
            {
                if (Stopped)
                {
                    Logger.Info(StringLoader.GetString(580720329));
                    break;
                }

                TestStateResult testStateResult = new TestStateResult
                {
                    Title = string.Format(Title, action.Title),
                    Status = TestConnectionStatus.Testing,
                    Message = TestingMessage,
                    ExtraInformation = action.ExtraInformation
                };

                AddTestResult(testStateResult);

                Logger.Info(StringLoader.GetString(580720303), action.Title);

                bool critical = false;

                TestConnectionStatus status = ExecuteAction(action);

                // Only Success, Error and Warning update the row. Any other status leaves it
                // showing the Testing message.
                switch (status)
                {
                    case TestConnectionStatus.Success:
                        UpdateResult(testStateResult.Id, status, action.SuccessMessage, action.ExtraInformation);
                        Logger.Info(StringLoader.GetString(580720268), status);
                        break;
                    case TestConnectionStatus.Error:
                    case TestConnectionStatus.Warning:
                        UpdateResult(testStateResult.Id, status, action.ErrorMessage, action.ExtraInformation);
                        Logger.Info(StringLoader.GetString(580720268), status);
                        // A Warning from a critical action also stops the sequence, just as an
                        // Error does.
                        if (action.IsCritical)
                        {
                            critical = true;
                        }

                        break;
                }

                if (critical)
                {
                    break;
                }
            }

            if (PlatformConnectionId != 0)
            {
                var platformConnection = _platformConnectionRepository.GetById(PlatformConnectionId);
                // Error outranks Warning, which outranks Success. Rows added by the license and
                // Redis tests share this list, so they count toward the result too.
                if (_testConnectionResult.Results.Any(r => r.Status == TestConnectionStatus.Error))
                {
                    platformConnection.TestStatus = PlatformConnectionStatus.Error;
                }
                else if (_testConnectionResult.Results.Any(r => r.Status == TestConnectionStatus.Warning))
                {
                    platformConnection.TestStatus = PlatformConnectionStatus.Warning;
                }
                else
                {
                    platformConnection.TestStatus = PlatformConnectionStatus.Success;
                }
                _platformConnectionRepository.Update(platformConnection);
            }

            TestCompleted();
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    private static readonly Logger Logger = LogManager.GetLogger(StringLoader.GetString(580720374));
}
