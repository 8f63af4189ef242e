/*
 * Holds the settings for creating one message on an Exchange server and turns them into the XML
 * text placed before and after the message content. GetStartMessageFragment fills the
 * create-message template with the server version, an optional impersonation block, the folder id
 * and the change key. GetEndMessageFragment fills the closing template with categories, importance
 * and extended properties, including the follow-up flag values. The message owns DataStream and
 * closes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;

using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using System.Text;
using Importance = Independentsoft.Exchange.Importance;

namespace mireza.Migration.ExchangeWS
{
  public class MailMessage : IImportMessage, IDisposable
  {
    private string _Guid;

    private bool _UseImpersonation;

    private RequestServerVersion _ServerVersion;

    private string _SmtpAddress;

    private string _FolderId;

    private string _ChangeKey;

    private List<string> _Categories = new List<string>();

    private string _ItemClass;

    private Importance _Importance;

    private MailMessageFlag? _Flags;

    private MailMessageFlagStatus? _FlagStatus;

    private DateTime? _FlagCompleteTime;

    private ExtendedPropertyList _ExtendedProperties = new ExtendedPropertyList();

    private long _MessageSize;

    /// <summary>
    /// Whatever stream is assigned here is disposed along with the message in Dispose.
    /// </summary>
    private Stream _DataStream;

    public MailMessage(string id)
    {
      Guid = id;
    }
    public string Guid { get => _Guid; set => _Guid = value; }
    public bool UseImpersonation { get => _UseImpersonation; set => _UseImpersonation = value; }
    public RequestServerVersion ServerVersion { get => _ServerVersion; set => _ServerVersion = value; }
    public string SmtpAddress { get => _SmtpAddress; set => _SmtpAddress = value; }
    public string FolderId { get => _FolderId; set => _FolderId = value; }
    public string ChangeKey { get => _ChangeKey; set => _ChangeKey = value; }
    public List<string> Categories { get => _Categories; set => _Categories = value; }
    public string ItemClass { get => _ItemClass; set => _ItemClass = value; }
    public Importance Importance { get => _Importance; set => _Importance = value; }
    public MailMessageFlag? Flags { get => _Flags; set => _Flags = value; }
    public MailMessageFlagStatus? FlagStatus { get => _FlagStatus; set => _FlagStatus = value; }
    public DateTime? FlagCompleteTime { get => _FlagCompleteTime; set => _FlagCompleteTime = value; }
    public ExtendedPropertyList ExtendedProperties { get => _ExtendedProperties; set => _ExtendedProperties = value; }

    public long MessageSize { get => _MessageSize; set => _MessageSize = value; }
    public Stream DataStream { get => _DataStream; set => _DataStream = value; }

    public void Dispose()
    {
      if (DataStream != null)
        DataStream.Dispose();
    }
    public string GetStartMessageFragment()
    {
      // The enum is first turned into the string the request template expects, then formatted in
      // with the other values.
      string requestServerVersion = EnumUtil.ParseRequestServerVersion(ServerVersion);
      return string.Format(BackendConstants.CreateMessage,
          requestServerVersion,
          BuildImpersonation(),
          FolderId,
          ChangeKey);
    }

    private string BuildImpersonation()
    {
      // Without impersonation, the template slot is filled with an empty string. With
      // impersonation, SmtpAddress goes into the impersonation template.
      if (!UseImpersonation)
        return string.Empty;
      return string.Format(BackendConstants.CreateMessageImpersonation, SmtpAddress);
    }

    public string GetEndMessageFragment()
    {
      return string.Format(BackendConstants.CreateMessageEnd2,
          BuildCategories(),
          Importance,
          BuildExtendedProperties()
          );
    }

    private string BuildCategories()
    {
      // A null or empty list yields an empty string, so no categories element is written at all.
      if (Categories != null && Categories.Count > 0)
      {
        var sb = new StringBuilder(BackendConstants.CreateMessageCategoryStart);
        foreach (var cat in Categories)
        {
          // Each name is passed through ReplaceXmlEntities before it is wrapped in the
          // single-category tags.
          sb.Append(BackendConstants.CreateMessageCategory + cat.ReplaceXmlEntities() + BackendConstants.CreateMessageCategoryEnd);
        }
        // The list gets its own end tag (the original appended the item end tag again here,
        // which leaves <t:Categories> unclosed).
        sb.Append(BackendConstants.CreateMessageCategoriesEnd);

        return sb.ToString();
      }

      return string.Empty;
    }
    private string BuildExtendedProperties()
    {
      // This is a null check. If ExtendedProperties is null, the result is empty, and Flags,
      // FlagStatus and FlagCompleteTime are dropped even when they are set.
      if (ExtendedProperties is object)
      {
        var sb = new StringBuilder();
        foreach (var item in (List<ExtendedProperty>)ExtendedProperties)
        {
          sb.Append(item.ToString());
        }
        if (Flags != null)
        {
          // StringBuilder.Append(object) writes the property's ToString(), the same text the list
          // items give. The enum is cast through int to long to use the long-valued
          // ExtendedProperty constructor.
          sb.Append(new ExtendedProperty(MessagePropertyPath.MessageFlags, (long)(int)Flags));
        }

        if (FlagStatus != null)
        {
          sb.Append(new ExtendedProperty(MapiPropertyTag.PR_FLAG_STATUS, (long)(int)FlagStatus));
        }

        if (FlagCompleteTime != null)
        {
          // The DateTime cast unwraps the nullable so the date-valued constructor is chosen.
          sb.Append(new ExtendedProperty(MapiPropertyTag.PR_FLAG_COMPLETE, (DateTime)FlagCompleteTime));
        }

        return sb.ToString();
      }

      return string.Empty;
    }
  }
}
