/*
 * Holds automatic-reply settings as a value item. It stores internal and external reply text in
 * plain and HTML form, a language for each audience, a subject, start and end times, an
 * on/off/scheduled state and the external audience. New instances get a fresh GUID id and no user
 * id, and all strings start empty. StartTime and EndTime are plain strings, so nothing here parses
 * them or checks that the end comes after the start.
 */
using mireza.Common;

namespace mireza.Migration.Core
{


  public class InternalOutOfOffice : InternalValueBase
  {
    public enum OutOfOfficeState
    {
      /// <summary>
      /// The members get implicit values 0, 1 and 2 in declaration order, so reordering them
      /// changes their numeric values.
      /// </summary>
      Disabled  ,
      Enabled   ,
      Scheduled ,
    }
    public enum ExternalAudience
    {
      /// <summary>
      /// None is 0, which is the default for an unassigned ExternalAudience, although this class
      /// starts its own field at All.
      /// </summary>
      None,
      /// <summary>
      /// People directory in the same Microsoft Exchange Server organization as you.
      /// </summary>
      Known,
      /// <summary>
      /// Everyone outside your organization.
      /// </summary>
      All,
    }
    /// <summary>
    /// New instances reply to all external senders unless the caller narrows the audience.
    /// </summary>
    private ExternalAudience _externalAudience = ExternalAudience.All;
    /// <summary>
    /// New instances start Enabled rather than Disabled, the enum's zero value.
    /// </summary>
    private OutOfOfficeState _outOfOfficeState = OutOfOfficeState.Enabled;
    private string _internalReply=string.Empty;
    private string _internalHtmlReply = string.Empty;
    private string _externalReply=string.Empty;
    private string _externalHtmlReply = string.Empty;
    private string _startTime=string.Empty;
    private string _endTime=string.Empty;
    private string _internalReplyLanguage=string.Empty;
    private string _externalReplyLanguage=string.Empty;
    private string _subject  =string.Empty;

    public InternalOutOfOffice(Configuration configuration)
      : base(configuration, null)
    {
       _id = System.Guid.NewGuid().ToString();
    }

    [NotPersistable]
    public string ExtraInfo { get { return string.Empty; } set { } }

    public ExternalAudience Audience { get { return _externalAudience; } set { _externalAudience = value; } }

    public OutOfOfficeState State { get { return _outOfOfficeState; } set { _outOfOfficeState = value; } }

    [LongText(true)]
    public string InternalReply { get { return _internalReply; } set { _internalReply = value; } }

    [LongText(true)]
    public string InternalReplyHtml { get { return _internalHtmlReply; } set { _internalHtmlReply = value; } }

    [LongText(true)]
    public string ExternalReply { get { return _externalReply; } set { _externalReply = value; } }

    [LongText(true)]
    public string ExternalReplyHtml { get { return _externalHtmlReply; } set { _externalHtmlReply = value; } }

    public string StartTime { get { return _startTime; } set { _startTime = value; } }

    public string EndTime { get { return _endTime; } set { _endTime = value; } }

    public string InternalReplyLanguage { get { return _internalReplyLanguage; } set { _internalReplyLanguage = value; } }

    public string ExternalReplyLanguage { get { return _externalReplyLanguage; } set { _externalReplyLanguage = value; } }

    public string Subject { get { return _subject; } set { _subject = value; } }

  }
}
