/*
 * Prepares a migration configuration, picks a source or destination connection tester, and polls
 * it until it reports completion or a stop is requested. The constructor checks its dependencies
 * and builds the configuration, either from a saved platform connection or from the request's
 * configuration id. It then chooses the tester by TestType and takes a first result snapshot. Run
 * starts the tester and refreshes the snapshot every 500 ms on the calling thread, while
 * RequestStop sets a flag that the next refresh turns into stopping the tester. GetResult returns
 * whichever snapshot was built last.
 */
using System;
using System.Linq;
using MelveVia.Grpc.Common.Models.TestConnection;
using mireza.Migration.Core;
using PoweredBy.DataAccess;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.TestConnectionService;
using PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// Handles test connection
/// </summary>
sealed class ConnectionTestRunner
{
    /// <summary>
    /// Kept only to build the TestConnectionFactory in the constructor.
    /// </summary>
    private readonly ITestConnectionDependencies _iTestConnectionDependencies;
    private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
    private readonly TestConnectionRequest _testConnectionRequest;

    //Necesario para el objeto testConnection se encarga de relizar el testeo
    private readonly PoweredBy.TestConnectionService.ITestConnection _testConnection;
    /// <summary>
    /// Set once in the constructor and handed to the tester's Start in Run.
    /// </summary>
    private readonly Configuration _configuration;
    /// <summary>
    /// Set only by RequestStop and never cleared, so once it is true every later refresh stops the
    /// tester and returns true.
    /// </summary>
    private bool _isFinished;
    /// <summary>
    /// Replaced by every refresh that runs while no stop has been requested; after a stop the last
    /// snapshot is kept and only marked Completed.
    /// </summary>
    private ConnectionTestResultModel _response;
    private readonly IConnectionFactory _connectionFactory;
    /// <summary>
    /// Constructor of the ConnectionTestRunner class
    /// </summary>
    /// <param name="iTestConnectionDependencies"></param>
    /// <param name="configurationHelper"></param>
    /// <param name="connectionConfigurationHelper"></param>
    /// <param name="testConnectionRequest"></param>
    /// <param name="connectionFactory"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public ConnectionTestRunner(ITestConnectionDependencies iTestConnectionDependencies,
        IConfigurationHelper configurationHelper,
        IConnectionConfigurationHelper connectionConfigurationHelper,
        TestConnectionRequest testConnectionRequest,
        IConnectionFactory connectionFactory
        )
    {
        _iTestConnectionDependencies = iTestConnectionDependencies ?? throw new ArgumentNullException(nameof(iTestConnectionDependencies));
        _testConnectionRequest = testConnectionRequest ?? throw new ArgumentNullException(nameof(testConnectionRequest));
        // configurationHelper is not stored in a field; it is only used below when the request has
        // no positive PlatformConnectionId.
        if (configurationHelper == null)
        {
            throw new ArgumentNullException(nameof(configurationHelper));
        }

        _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        // A positive id loads the saved platform connection; zero or a negative id builds the
        // configuration from the request and its ConfigurationId.
        if (testConnectionRequest.PlatformConnectionId > 0)
        {
            _configuration = _connectionConfigurationHelper.PrepareConnectionToTest(_testConnectionRequest.PlatformConnectionId, _testConnectionRequest.CustomerId);
            // An empty or null connection string falls back to the factory's, but the provider is
            // always taken from the factory in this branch.
            if (string.IsNullOrEmpty(_configuration.SqlConnectionString))
            {
                _configuration.SqlConnectionString = _connectionFactory.ConnectionString;
            }
            _configuration.DatabaseProvider = _connectionFactory.DatabaseProvider;

        }
        else
        {
            _configuration = configurationHelper.PrepareConfigurationToMigrate(testConnectionRequest, testConnectionRequest.ConfigurationId, false);
        }
        TestConnectionFactory testConnectionFactory = new TestConnectionFactory(_iTestConnectionDependencies);

        // Only Source selects by MigrationPlatform; any other test type is treated as a
        // destination test, using MigrationPlatformImport and the request's email flag.
        if (testConnectionRequest.TestType == MelveVia.Grpc.Common.Models.Enums.TestConnnectionType.Source)
        {
            _testConnection = testConnectionFactory.GetSourceTestingConnection(_configuration.MigrationPlatform, testConnectionRequest.PlatformConnectionId);
        }
        else
        {
            _testConnection = testConnectionFactory.GetDestinationTestingConnection(_configuration.MigrationPlatformImport, testConnectionRequest.PlatformConnectionId, testConnectionRequest.EmailSendTestConnnection);
        }
        // Builds an initial snapshot so GetResult has a value before Run is called; the returned
        // completion flag is ignored here.
        RefreshResult();
    }

    /// <summary>
    /// Starts the connection
    /// </summary>
    public void Run()
    {
        // Copies the request's id onto the tester before Start, so the tester has it when it
        // begins.
        _testConnection.PlatformConnectionId = _testConnectionRequest.PlatformConnectionId;
        _testConnection.Start(_configuration, _testConnectionRequest.ConfigurationId);
        // Blocks the caller until the tester reports Completed or a stop is seen, so a RequestStop
        // from another thread takes effect within roughly one 500 ms sleep.
        while (!RefreshResult())
        {
            System.Threading.Thread.Sleep(500);
        }

    }
    /// <summary>
    /// Stops the request
    /// </summary>
    public void RequestStop()
    {
        _isFinished = true;
    }
    /// <summary>
    /// Returns the actual response
    /// </summary>
    /// <returns></returns>
    public ConnectionTestResultModel GetResult()
    {
        return _response;
    }
    /// <summary>
    /// Gets the result of the connection
    /// </summary>
    /// <returns></returns>
    private bool RefreshResult()
    {
        // When stopped, the tester is not polled again, so the snapshot's results stay as they
        // were last read and only Completed is forced to true.
        if (_isFinished)
        {
            _testConnection.Stop();
            if (_response != null)
            {
                _response.Completed = true;
            }
            return true;
        }
        // Status.Success is always true here; a failed check shows up only in the mapped per-test
        // results. Success, Warning and Testing map to Success, Warning and InProgress, and every
        // other status maps to Failed.
        TestConnectionResult testConnectionResult = _testConnection.GetResult();
        ConnectionTestResultModel response = new ConnectionTestResultModel()
        {
            Status = new MelveVia.Grpc.Common.Models.Status()
            {
                Success = true
            },
            Completed = testConnectionResult.Completed,
            TestConnectionType = _testConnectionRequest.TestType,
            Results = testConnectionResult.Results.Select(a => new TestResultModel()
            {
                Status = a.Status switch
                {
                    MelveVia.Grpc.Common.Models.Enums.TestConnectionStatus.Success => PoweredBy.MigrationInterface.Models.TestStatus.Success,
                    MelveVia.Grpc.Common.Models.Enums.TestConnectionStatus.Warning => PoweredBy.MigrationInterface.Models.TestStatus.Warning,
                    MelveVia.Grpc.Common.Models.Enums.TestConnectionStatus.Testing => PoweredBy.MigrationInterface.Models.TestStatus.InProgress,
                    _ => PoweredBy.MigrationInterface.Models.TestStatus.Failed
                },
                Message = a.Message,
                Name = a.Title,
                ExtraInformation = a.ExtraInformation == null ? null : new TestExtraInformationModel()
                {
                    Domain = a.ExtraInformation.Domain,
                    InformationType = a.ExtraInformation.ExtraInformationType
                },
            }).ToList()
        };
        // Only a non-stopped refresh updates the snapshot, and its Completed value ends the loop
        // in Run.
        _response = response;
        return testConnectionResult.Completed;
    }

    /// <summary>
    /// Returns the actual request
    /// </summary>
    /// <returns></returns>
    public TestConnectionRequest GetRequest()
    {
        return _testConnectionRequest;
    }

    /// <summary>
    /// True as soon as RequestStop runs, even if the tester has not yet been stopped by the next
    /// refresh.
    /// </summary>
    public bool IsStopRequested()
    {
        return _isFinished;
    }
}
