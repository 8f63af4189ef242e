/*
 * Holds an item's download and preview permissions, mapped by Json.NET from can_download and
 * can_preview.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using mireza.Migration.Box;


sealed class ItemPermissions
     {
     private bool canDownload;
     private BoxPermissionType? preview;
     public ItemPermissions()
          {
          }

     [JsonProperty(@"can_download")]
     public bool Download
          {
          get { return canDownload; }
          set { canDownload = value; }
          }

     /// <summary>
     /// Marked obsolete. The value is converted to and from its enum name, and null stays null.
     /// </summary>
     [Obsolete(@"CanPreview is now deprecated in the API and cannot be altered. Results will always be true")]
     [JsonProperty(@"can_preview")]
     [JsonConverter(typeof(StringEnumConverter))]
     public BoxPermissionType? Preview
          {
          get { return preview; }
          set { preview = value; }
          }
     }
