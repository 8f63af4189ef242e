using System;
using System.IO;
using System.Net;

namespace mireza.Migration.SharePoint.Common
{
    public static class WebExceptionExtensions
    {
        /// <summary>The failure for the log: status, HTTP status and the body the server sent back.</summary>
        public static string Dump(this WebException exception)
        {
            if (exception == null) return string.Empty;
            var text = exception.Status + ": " + exception.Message;
            if (exception.Response is HttpWebResponse response)
            {
                text += " (" + (int)response.StatusCode + " " + response.StatusDescription + ")";
                try
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        text += " " + reader.ReadToEnd();
                }
                catch (Exception) { }
            }
            return text;
        }
    }
}
