/*
 * Carries the access setting of a folder's upload email, mapped from the JSON field "access".
 */
using Newtonsoft.Json;


sealed class UploadEmail
     {
     private string access;
     public UploadEmail()
          {
          }

     [JsonProperty(@"access")]
     public string Access
          {
          get { return access; }
          set { access = value; }
          }
     }
