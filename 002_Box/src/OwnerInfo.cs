/*
 * Identifies a Box item's owner by id and type, as read from JSON. The type is converted by its
 * enum name and may be null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using mireza.Migration.Box;
using mireza.Migration.Box.Models;

class OwnerInfo
     {
     private string id;
     private BoxType? type;
     public OwnerInfo()
          {
          }

     [JsonProperty(@"id")]
     public string Id
          {
          get { return id; }
          set { id = value; }
          }

     [JsonProperty(@"type")]
     [JsonConverter(typeof(StringEnumConverter))]
     public BoxType? Type
          {
          get { return type; }
          set { type = value; }
          }
     }
