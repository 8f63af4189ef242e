using Google.Apis.Tasks.v1;
using mireza.Migration.Core;
using mireza.Migration.Core.MaaS;
using mireza.Migration.Google;

/// <summary>
/// Google Base Services class for the object based Google Services Services.
/// </summary>
internal sealed class TasksServiceClient : GoogleBaseService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TasksServiceClient"/> class.
    /// </summary>
    /// <param name="configuration">The application configuration.</param>
    public TasksServiceClient(Configuration configuration)
        : base(configuration)
    {
    }

    /// <summary>
    /// Gets the tasks service using classic protocol.
    /// </summary>
    /// <param name="configuration">The app configuration.</param>
    /// <param name="applicationName">The application name.</param>
    /// <param name="serviceCredentialEmail">The destination mail address.</param>
    /// <param name="serviceCredentialP12FilePath">The file path to the client secret file.</param>
    /// <param name="traceHttp">Log HTTP request/response.</param>
    /// <returns>A authenticated TasksService .</returns>
    public static TasksService CreateTasksService(
        Configuration configuration,
        string applicationName,
        string serviceCredentialEmail,
        string serviceCredentialP12FilePath,
        bool traceHttp)
    {
        // The true and AdminPermissionType.None arguments, together with the tasks scope, set the
        // credential's permissions; the P12 path precedes the email here although the parameters
        // arrive in the reverse order.
        var initializer = GetInitializer(
            configuration,
            applicationName,
            serviceCredentialP12FilePath,
            serviceCredentialEmail,
            TasksService.Scope.Tasks,
            traceHttp,
            true,
            AdminPermissionType.None);

        var tasksSerivce = new TasksService(initializer);

        return tasksSerivce;
    }
}
