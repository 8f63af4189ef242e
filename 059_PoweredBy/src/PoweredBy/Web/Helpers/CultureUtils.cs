/*
 * Picks the request culture from the browser's first preferred language, limited to
 * AllowedCultures with en-US as the fallback. It writes that culture to a "_culture" cookie and to
 * the current thread's cultures. RenderAngularLocale reads the same cookie back to emit the
 * matching AngularJS locale script.
 */
namespace PoweredBy.Web.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Web;
    using System.Web.Optimization;

    public class CultureUtils
    {
        public static readonly List<string> AllowedCultures = new List<string>
        {
            "en-US",
            "zh-CN"
        };

        public const string DefaultCulture = "en-US";

        public static bool IsAllowed(string culture)
        {
            return AllowedCultures.Contains(culture);
        }

        /// <summary>
        /// Set culture before server processing step.
        /// </summary>
        /// <returns><see cref="string"/></returns>
        public static string SetCulture()
        {
            string culture = DefaultCulture;

            if (HttpContext.Current != null && HttpContext.Current.Request.UserLanguages != null)
            {
                // Only the first preferred language is checked, and the match is exact and
                // case-sensitive, so "en" or "zh-cn" leaves the default en-US.
                string culternameReq = HttpContext.Current.Request.UserLanguages[0]; // keep the format of languagecode-COUNTRY/REGION

                if (!string.IsNullOrEmpty(culternameReq) && IsAllowed(culternameReq))
                {
                    culture = culternameReq;
                }
            }

            HttpCookie cookie = HttpContext.Current.Request.Cookies["_culture"];
            if (cookie != null)
            {
                // The existing cookie gets the newly chosen culture on every call, so the
                // browser's language always replaces any value stored earlier.
                cookie.Value = culture;
                cookie.SameSite = SameSiteMode.Lax;
            }
            else
            {
                cookie = new HttpCookie("_culture", culture)
                {
                    Expires = DateTime.Now.AddYears(1),
                    HttpOnly = false,
                    SameSite = SameSiteMode.Lax
                };
            }

            HttpContext.Current.Response.Cookies.Add(cookie);

            var cultureInfo = new CultureInfo(culture);
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            // The UI culture drives resource lookup, and the specific culture derived from its
            // name drives number and date formatting.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(cultureInfo.Name);

            return culture;
        }

        /// <summary>
        /// Inject angular localization script in view.
        /// </summary>
        /// <returns>HtmlString</returns>
        public static HtmlString RenderAngularLocale()
        {
            HtmlString html = new HtmlString(string.Empty);

            string localeScriptPathPattern = "~/Content/angular/i18n/angular-locale_{0}.js";
            string cultureName = DefaultCulture;

            HttpCookie cookieCulterName = HttpContext.Current.Request.Cookies["_culture"];

            // With no cookie the default en-US is used, but a cookie holding a value outside
            // AllowedCultures renders nothing at all instead of falling back.
            if (cookieCulterName != null)
            {
                if (IsAllowed(cookieCulterName.Value))
                {
                    cultureName = cookieCulterName.Value;
                }
                else
                {
                    return html;
                }
            }

            // For example, "zh-CN" gives "~/Content/angular/i18n/angular-locale_zh-CN.js".
            string scriptPath = string.Format(localeScriptPathPattern, cultureName);

            // The script is rendered only if the file exists on disk; otherwise the empty string
            // is returned.
            if (File.Exists(HttpContext.Current.Server.MapPath(scriptPath)))
            {
                html = (HtmlString)Scripts.Render(scriptPath);
            }

            return html;
        }
    }
}
