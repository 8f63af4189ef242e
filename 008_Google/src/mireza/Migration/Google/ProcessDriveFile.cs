/*
 * Callback signature receiving a Drive v2 file plus version and parent strings.
 */
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;

namespace mireza.Migration.Google
{    
    internal delegate void ProcessDriveFile(File fileEntry, string version, string parent);
}
