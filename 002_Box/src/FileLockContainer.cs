/*
 * Wraps a Box file lock so Json.NET maps it under the JSON key "lock".
 */
using Newtonsoft.Json;
using mireza.Migration.Box;
using mireza.Migration.Box.Models;


sealed class FileLockContainer
     {
     private BoxFileLock fileLock;
     public FileLockContainer()
          {
          }

     [JsonProperty(@"lock")]
     public BoxFileLock Lock
          {
          get { return fileLock; }
          set { fileLock = value; }
          }
     }
