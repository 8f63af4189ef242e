/*
 * Runs connection tests in the background and lets callers poll or stop them by a task id.
 * StartTest returns the id of a matching test still in the dictionary, or else launches
 * HandleStartTest under a new GUID on a long-running task. That method runs the runner to
 * completion, caches its result for ten minutes and then unregisters it. GetProgress looks in the
 * dictionary first, then in the cache, and reports TestNotFound when neither holds the id.
 */
using System.Collections.Concurrent;
using System.Runtime.Caching;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.TestConnection;
using NLog;
using PoweredBy.DataAccess;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.TestConnectionService;

public class TestConnectionService : ITestConnectionService
{
    private readonly ITestConnectionDependencies _dependencies;
    private readonly IConfigurationHelper _configurationHelper;
    private readonly IConnectionConfigurationHelper _connectionConfigHelper;
    private readonly IConnectionFactory _connectionFactory;
    /// <summary>
    /// Holds only tests that are still running, keyed by task id; once an entry is removed, its
    /// result lives only in the cache.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConnectionTestRunner> _testConnections = new();

    public TestConnectionService(ITestConnectionDependencies dependencies, IConfigurationHelper configurationHelper, IConnectionConfigurationHelper connectionConfigHelper, IConnectionFactory connectionFactory)
    {
        _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
        _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
        _connectionConfigHelper = connectionConfigHelper ?? throw new ArgumentNullException(nameof(connectionConfigHelper));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    private static readonly Logger Logger = LogManager.GetLogger(nameof(TestConnectionService));

    /// <inheritdoc />
    public Task<TestStartModel> StartTest(TestConnectionRequest request)
    {
        if (request.SimpleConnectionTestOnly)
        {
            return StartSimpleTest(request);
        }

        return StartNormalTest(request);
    }

    private Task<TestStartModel> StartNormalTest(TestConnectionRequest request)
    {
        return Task.Run(() =>
        {
            // When nothing matches, FirstOrDefault returns a default pair whose Key is null, so a
            // new test starts.
            var existingTaskKey = _testConnections?.FirstOrDefault(x => x.Value.GetRequest().ConfigurationId == request.ConfigurationId && x.Value.GetRequest().TestType == request.TestType).Key;

            // A test for the same configuration and test type reuses its task id instead of
            // starting a second run.
            if (!String.IsNullOrEmpty(existingTaskKey) && _testConnections.ContainsKey(existingTaskKey))
            {
                Logger.Debug("Test is already running for config: {0}", request.ApplicationName);

                return new TestStartModel()
                {
                    TaskId = existingTaskKey
                };
            }

            var taskId = Guid.NewGuid().ToString();

            // Not awaited: the caller gets the id at once and polls GetProgress while the test
            // runs on its own thread.
            Task.Factory.StartNew(() => HandleStartTest(request, taskId), TaskCreationOptions.LongRunning);

            return new TestStartModel()
            {
                TaskId = taskId
            };
        });
    }
    
    private Task<TestStartModel> StartSimpleTest(TestConnectionRequest request)
    {
        return Task.Run(() =>
        {
            // Simple tests are matched by platform connection and test type rather than by
            // configuration.
            var existingTaskKey = _testConnections?.FirstOrDefault(x => x.Value.GetRequest().PlatformConnectionId == request.PlatformConnectionId && x.Value.GetRequest().TestType == request.TestType).Key;

            if (!String.IsNullOrEmpty(existingTaskKey) && _testConnections.ContainsKey(existingTaskKey))
            {
                Logger.Debug("Test is already running for platform connection: {0}", request.PlatformConnectionId);

                return new TestStartModel() { TaskId = existingTaskKey };
            }

            var taskId = Guid.NewGuid().ToString();

            Task.Factory.StartNew(() => HandleStartTest(request, taskId), TaskCreationOptions.LongRunning);

            return new TestStartModel() { TaskId = taskId };
        });
    }

    private void HandleStartTest(TestConnectionRequest request, string taskId)
    {
        try
        {
            try
            {
                // If the runner constructor throws, the failure is cached under taskId and the
                // TryGetValue below finds nothing, so Run is skipped.
                _testConnections.TryAdd(taskId, new ConnectionTestRunner(_dependencies, _configurationHelper, _connectionConfigHelper, request, _connectionFactory));

            }
            catch (Exception ex)
            {
                Logger.Error(ex, "There was a problem running the test");

                GetMemoryCache().Set(taskId, new ConnectionTestResultModel()
                {
                    Status = new Status() { Message = ex.Message, Success = false },
                }, DateTimeOffset.Now.AddMinutes(10));
            }

            Logger.Debug("New Test created...");

            if (_testConnections.TryGetValue(taskId, out var testConnection))
            {
                // Blocks this thread until the test ends, while GetProgress reads intermediate
                // results from the runner still held in the dictionary.
                testConnection.Run();

                var result = testConnection.GetResult();

                // Cached before the finally block removes the runner, so a poller finds the id in
                // either the dictionary or the cache until it expires.
                GetMemoryCache().Set(taskId, result, DateTimeOffset.Now.AddMinutes(10));
            }

            Logger.Debug("Test is finished");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "There was a problem running the test");

            // A failure from Run or GetResult replaces any cached result with a failed status that
            // carries the exception message.
            GetMemoryCache().Set(taskId, new ConnectionTestResultModel()
            {
                Status = new Status() { Message = ex.Message, Success = false },
            }, DateTimeOffset.Now.AddMinutes(10));
        }
        finally
        {
            // Runs on every path, and TryRemove does nothing when the runner was never added.
            _testConnections.TryRemove(taskId, out _);
        }
    }

    /// <inheritdoc />
    public Task<ConnectionTestResultModel> GetProgress(TestConnectionProgressRequest request)
    {
        return Task.Run(() =>
        {
            ConnectionTestResultModel result = null;

            // A null key would make the dictionary and cache lookups throw, so the request is
            // rewritten to the empty GUID string, which generated ids do not match.
            if (request.TaskId == null)
            {
                request.TaskId = Guid.Empty.ToString();
            }

            if (_testConnections.TryGetValue(request.TaskId, out var testConnection))
            {
                result = testConnection.GetResult();
            }
            else
            {
                var cacheValue = GetMemoryCache().Get(request.TaskId);

                if (cacheValue != null)
                {
                    // A cached value of any other type becomes null here and falls through to the
                    // not-found result.
                    result = cacheValue as ConnectionTestResultModel;
                }
            }

            // Unknown, expired or never-started ids all report success with an empty result list
            // and TestNotFound set, rather than an error.
            if (result == null)
            {
                Logger.Debug("No test found for task {TaskId}", request.TaskId);

                result = new ConnectionTestResultModel()
                {
                    Status = new Status() { Success = true },
                    Results = new List<TestResultModel>(),
                    TestNotFound = true
                };
            }

            return result;
        });
    }

    /// <inheritdoc />
    public async Task Stop(TestConnectionStopRequest request)
    {
        await Task.Run(() =>
        {
            // Only tests still in the dictionary can be stopped, and a finished test's cached
            // result is left untouched.
            if (_testConnections.TryGetValue(request.TaskId, out var testConnection))
            {
                testConnection.RequestStop();
            }
            else
            {
                Logger.Debug("No test found for task {TaskId}", request.TaskId);
            }
        });
    }

    /// <summary>
    /// MemoryCache.Default is shared across the process, so results are keyed by the GUID task id
    /// alone.
    /// </summary>
    private MemoryCache GetMemoryCache()
    {
        return MemoryCache.Default;
    }
}
