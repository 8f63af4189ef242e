using System;
using System.Text;
using Independentsoft.Email.Mime;
using Independentsoft.Msg;
using mireza.Common;

namespace mireza.Migration.Core
{
  public static class MsgUtil
  {
    private static readonly System.Text.RegularExpressions.Regex __rtfLangRegex = new System.Text.RegularExpressions.Regex(@"\\lang\d{4,}",
      System.Text.RegularExpressions.RegexOptions.Compiled);
    private static readonly System.Text.RegularExpressions.Regex __rtfFontRegex = new System.Text.RegularExpressions.Regex(@"\\f\d{1,}",
      System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Normalises a MSG item before converting it to MIME: content ids are wrapped in angle
    /// brackets and an HTML body is built from RTF when none is present.
    /// </summary>
    public static Independentsoft.Email.Mime.Message ConvertToMime(Independentsoft.Msg.Message ms)
    {
      ///ensure that we have corect content-id
      ///we have different behavior in when .msg is read, compared to when .eml is read
      ///based on spams it is not allways right
      ///for consistensens in the output, and easier usage, we set it here, for every .msg
      ///in output
      if (ms.Attachments != null && ms.Attachments.Count > 0)
      {
        foreach (var attachment in ms.Attachments)
        {
          //attachment in my spam had this value set as null
          if (!string.IsNullOrEmpty(attachment.ContentId))
          {
            // Each bracket is added on its own, so "abc" becomes "<abc>" and "<abc" becomes
            // "<abc>".
            if (!attachment.ContentId.StartsWith("<"))
            {
              attachment.ContentId = "<" + attachment.ContentId;
            }

            if (!attachment.ContentId.EndsWith(">"))
            {
              attachment.ContentId = attachment.ContentId + ">";
            }
          }
        }
      }


      if (ms.BodyRtf != null && ms.BodyRtf.Length > 0)
      {
        // RTF language and font control words, such as "\lang1033" and "\f0", are removed before
        // the HTML body is built.
        string rtfUnicode = UTF8Encoding.UTF8.GetString(ms.BodyRtf);
        rtfUnicode = __rtfLangRegex.Replace(rtfUnicode, string.Empty);
        rtfUnicode = __rtfFontRegex.Replace(rtfUnicode, string.Empty);
        ms.BodyRtf = UTF8Encoding.UTF8.GetBytes(rtfUnicode);
      }

      // An HTML body that is already set is kept; RTF is used only when it is missing.
      if (string.IsNullOrEmpty(ms.BodyHtmlText) && ms.BodyRtf != null && ms.BodyRtf.Length > 0)
      {
        ms.BodyHtmlText = StringUtil.GetHtmlBodyFromRtf(ms.BodyRtf);
      }

      return ms.ConvertToMimeMessage();
    }
  }
}
