/*
 * Declares an importer class that holds no state and has only an empty constructor.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Dropbox.Interfaces;

using Newtonsoft.Json;

using NLog;

namespace mireza.Migration.Dropbox
{
    public class DropboxUserImporter
    {
        public DropboxUserImporter() { }        
    }
}
