/*
 * Builds and saves one InternalCalendar record for a folder, taking its id and name from the
 * folder kind. It uses only the values given to the constructor, and it checks the shared
 * Controller.Stop flag before creating anything.
 */
using System;
using mireza.Migration.Core;
using NLog;

sealed class CalendarFolderPreparer
{
    private static Logger LOG = LogManager.GetLogger("ScalixCalendarExporter");

    private ExportFolder _folder;
    private String _userId;
    private Configuration _configuration;

    public CalendarFolderPreparer(Configuration configuration, ExportFolder folder,
                                  String userId)
    {
        _configuration = configuration;
        _folder = folder;
        _userId = userId;
    }

    /// <summary>
    /// Exports the calendar.
    /// </summary>
    public void ExportCalendar()
    {
        // Throwing here ends the export when a stop is requested, before a calendar record is
        // created or saved.
        if (Controller.Stop)
        {
            throw new Exception("Controller Stopped");
        }

        InternalCalendar calendar = new InternalCalendar(_configuration, _userId);
        calendar.UserId = _userId;
        if (_folder.GetFolderKind() == MailFolderKind.CalendarMain)
        {
            // For the main calendar the id joins the user id and the import domain with a slash,
            // so user "u1" with domain "d1" gives "u1/d1".
            calendar.Id = _userId + "/" + _configuration.ImportDomain;
            calendar.Name = InternalCalendar.MAIN_CALENDAR;
        }
        else
        {
            // Any other calendar folder takes both its id and its name from the folder owner.
            calendar.Id = _folder.GetOwner();
            calendar.Name = _folder.GetOwner();
        }
        calendar.Save();
    }
}
