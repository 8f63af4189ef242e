/*
 * Builds TestAction objects whose action logs any exception and rethrows it as a
 * TestConnectionException with Fail status and a message resolved through lazyMessage. Two methods
 * wrap a Google exporter's or importer's TestSpacesService call, and CreateTestAction wraps any
 * caller-supplied action after checking its arguments. All titles and messages are resolved
 * through lazyMessage when the action is built, and every action is marked non-critical.
 */
using MelveVia.Grpc.Common.Models.TestConnection;
using mireza.Common;
using mireza.Migration.Google;
using NLog;
using PoweredBy.TestConnectionService.TestConnection;
using System;

/// <summary>
/// It provides to create a TestAction object for a specific actions
/// </summary>
internal sealed partial class TestActionFactory
{
    
    /// <summary>
    /// One named logger is shared by all actions this class builds.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger("MelveVia.TestConnection.log");

    public static TestAction CreateExportTestAction(GoogleUserExporter exporter, string adminUser, Func<string, string> lazyMessage, bool isBeta)
    {
        Action api = () =>
        {
            try
            {
                // The exporter passes true here and the importer passes false; apart from that,
                // the two wrappers are the same.
                exporter.TestSpacesService(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TestSpacesService failed");
                // The original exception is only logged; the thrown message comes from a fixed
                // key, and ex.Message is not added as it is in CreateTestAction.
                throw new TestConnectionException(lazyMessage("TestSpacesServiceError"), MelveVia.Grpc.Common.Models.Enums.TestConnectionStatus.Fail);
            }
        };

        return BuildAction(api, lazyMessage);
    }

    public static TestAction CreateImportTestAction(GoogleUserImporter importer, string adminUser, Func<string, string> lazyMessage, bool isBeta)
    {
        Action api = () =>
        {
            try
            {
                importer.TestSpacesService(false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TestSpacesService failed");
                throw new TestConnectionException(lazyMessage("TestSpacesServiceError"), MelveVia.Grpc.Common.Models.Enums.TestConnectionStatus.Fail);
            }
        };

        return BuildAction(api, lazyMessage);
    }

    /// <summary>
    /// Creates a TestAction obejct using a custom action
    /// </summary>
    /// <param name="title"></param>
    /// <param name="action"></param>
    /// <param name="lazyMessage"></param>
    /// <exception cref="ArgumentException">Tittle cannot be empty or null</exception>
    /// <exception cref="ArgumentNullException">Action cannot be null</exception>
    /// <exception cref="ArgumentNullException">Lazymessage cannot be null</exception>
    /// <returns></returns>
    public static TestAction CreateTestAction(string title,
        Action action,
        Func<string, string> lazyMessage)
    {
        // Arguments are checked before anything is built, so an empty title fails at once rather
        // than when the action runs.
        ThrowIf.Argument.IsEmpty(title, nameof(title));
        ThrowIf.Argument.IsNull(action, nameof(action));
        ThrowIf.Argument.IsNull(lazyMessage, nameof(lazyMessage));

        return new TestAction()
        {
            Action = () =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // The raw title goes into the log, while the TestAction's Title is the
                    // lazyMessage lookup of that same title.
                    _logger.Error(ex, "Test connection action exception:{0}", title);
                    // The resolved "ExceptionThrown" text is used as a format string with
                    // ex.Message as its only argument, so a template like "Failed: {0}" with
                    // message "timeout" becomes "Failed: timeout".
                    throw new TestConnectionException(string.Format(lazyMessage("ExceptionThrown"),ex.Message), MelveVia.Grpc.Common.Models.Enums.TestConnectionStatus.Fail);
                }
            },
            Title = lazyMessage(title),
            ErrorMessage = lazyMessage(GDataHelper.ConnectivityErrorMessage),
            SuccessMessage = lazyMessage("ValidatationCompleted"),
            IsCritical = false
        };
    }

    /// <summary>
    /// Uses the given action as it is, so the exception it throws decides the reported status; the
    /// title always comes from the "TestSpacesService" key.
    /// </summary>
    private static TestAction BuildAction(Action action, Func<string, string> lazyMessage)
    {
        return new TestAction()
        {
            Action = action,
            Title = lazyMessage("TestSpacesService"),
            ErrorMessage = lazyMessage(GDataHelper.ConnectivityErrorMessage),
            SuccessMessage = lazyMessage("ValidatationCompleted"),
            IsCritical = false
        };
    }
}
