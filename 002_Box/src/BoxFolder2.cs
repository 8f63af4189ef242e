/*
 * Maps a Box folder's upload email, owner and sync state onto properties, so Json.NET can read and
 * write them under their snake_case JSON names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using mireza.Migration.Box;


sealed class BoxFolder2 : ft
     {
     private UploadEmail folderUploadEmail;
     private OwnerInfo ownedBy;
     private BoxSyncStateType? syncState;
     public BoxFolder2()
          {
          }
     /// <summary>
     /// Specifies the email to which the owner of the folder can email files
     /// to upload to the folder.
     /// </summary>
     [JsonProperty(@"folder_upload_email")]
     public UploadEmail FolderUploadEmail
          {
          get { return folderUploadEmail; }
          set { folderUploadEmail = value; }
          }

     [JsonProperty(@"owned_by")]
     public OwnerInfo OwnedBy
          {
          get { return ownedBy; }
          // The setter is private, so outside code can't assign the owner. Json.NET can still fill
          // it during deserialization because the property is marked with JsonProperty.
          private set { ownedBy = value; }
          }

     [JsonProperty(@"sync_state")]
     [JsonConverter(typeof(StringEnumConverter))]
     public BoxSyncStateType? SyncState
          {
          get { return syncState; }
          set { syncState = value; }
          }
     }
