/*
 * Provides fixed string lookups. FolderLocationMap ties parenthesised folder names to folder
 * locations, and ItemNameMapper turns template and resource link type codes into category names,
 * flag bits, display labels and description text. Each mapper matches exact strings and falls back
 * to a default such as "emailtemplate", 2 or "ILLEGAL" for unknown input. BuildOutput splits a
 * semicolon list and hands it to one of three private builders, which use MapShortName for the
 * labels.
 */
using mireza.Migration.Core.Enums;
using Domino;
using System;
using System.Collections.Generic;
namespace mireza.Migration.Notes;

internal sealed class FolderLocationMap
{
    /// <summary>
    /// Keys match exactly, parentheses and case included, since the dictionary uses the default
    /// string comparer. "($Junk)" maps to Other rather than to a location of its own.
    /// </summary>
    public static readonly Dictionary<string, mireza.Migration.Core.Enums.FolderLocation> FolderLocations = new Dictionary<string, FolderLocation>() {
        { $"($Inbox)", FolderLocation.Inbox},
        { $"($Sent)", FolderLocation.Sent},
        { $"($Drafts)", FolderLocation.Drafts},
        { $"($Junk)", FolderLocation.Other }
    };
}

internal sealed class ItemNameMapper
{
    /// <summary>
    /// Null, empty and unknown names all give "emailtemplate". Several codes share a category:
    /// "serverlinks", "action" and "certificate" all give "linktemplate".
    /// </summary>
    public static string MapStatus(string templateName)
    {
        if (string.IsNullOrEmpty(templateName))
            return "emailtemplate";
        switch (templateName)
        {
            case "certsty":
                return "certstyle";
            case "serverlinkw":
                return "emailtemplate";
            case "serverlinks":
                return "linktemplate";
            case "action":
                return "linktemplate";
            case "certificate":
                return "linktemplate";
            case "invit8":
                return "invitetemplate";
            case "mailsty":
                return "invitetemplate";
            default:
                return "emailtemplate";
        }
    }

    /// <summary>
    /// Returns one power of two per code (1, 2, 4, 8 or 16) and defaults to 2, matching MapStatus's
    /// "emailtemplate". It is finer than MapStatus: "serverlinks" gives 4, while "action" and
    /// "certificate" give 8 despite sharing "linktemplate".
    /// </summary>
    public static int MapFlags(string templateName)
    {
        if (string.IsNullOrEmpty(templateName))
            return 2;
        switch (templateName)
        {
            case "certsty":
                return 1;
            case "serverlinkw":
                return 2;
            case "serverlinks":
                return 4;
            case "action":
                return 8;
            case "certificate":
                return 8;
            case "invit8":
                return 16;
            case "mailsty":
                return 16;
            default:
                return 2;
        }
    }

    /// <summary>
    /// Gives the label used in link descriptions. Null, empty, unknown codes and "spoutlinkw" all
    /// give "ILLEGAL". Matching is exact, so " action" with a leading space is also "ILLEGAL".
    /// </summary>
    public static string MapShortName(string resourceLinkType)
    {
        if (string.IsNullOrEmpty(resourceLinkType))
            return "ILLEGAL";
        switch (resourceLinkType)
        {
            case "rsvplink":
                return "RSVP LINK";
            case "spoutlinkw":
                return "ILLEGAL";
            case "spoutlinks":
                return "SPOUTLINK S";
            case "serverlinkw":
                return "SERVER LINK W";
            case "serverlinks":
                return "SERVER LINK S";
            case "certificate":
                return "CERTIFICATE";
            case "action":
                return "ACTION";
        }
        return "ILLEGAL";

    }

    /// <summary>
    /// True for exactly "serverlinkw" or anything starting with "serverlinks", such as
    /// "serverlinks2". A null argument throws NullReferenceException.
    /// </summary>
    public static bool IsReservedName(string resourceLinkType)
    {
        return (resourceLinkType.Equals("serverlinkw") || resourceLinkType.StartsWith("serverlinks"));
    }

    /// <summary>
    /// target is split on ';' without trimming before the type is chosen, so a null target throws
    /// even for types that return an empty string. Only "action", "certificate" and "serverlinkw"
    /// produce text.
    /// </summary>
    public static string BuildOutput(string resourceLinkType, string target, string view)
    {
        string[] targets = target.Split(new char[] {';'});
        switch (resourceLinkType)
        {
            case "action":
                return getActionDescription(view, target, targets);
            case "certificate":
                return getCertificateDescription(view, targets);
            case "serverlinkw":
                return getServerlinkWDescription(targets);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Labels every code through MapShortName and joins the labels with " and ", so
    /// "rsvplink;action" gives "Direct to RSVP LINK and ACTION".
    /// </summary>
    private static string getServerlinkWDescription(string[] targets)
    {
        var description = string.Empty;
        var ret = new System.Text.StringBuilder("Direct to ");
        foreach (var target in targets)
        {
            ret.Append(description);
            ret.Append(MapShortName(target));
            description = " and ";
        }
        return ret.ToString();
    }

    private static string getCertificateDescription(string view, string[] targets)
    {
        var description = string.Empty;
        var ret = new System.Text.StringBuilder("Direct to ");
        foreach (var target in targets)
        {
            ret.Append(description);
            // With view "spoutlinkw", each entry gets a leading '-'.
            if (!string.IsNullOrEmpty(view) && view.Equals("spoutlinkw"))
            {
                ret.Append('-');
            }
            // Each target must have the form module.code, and a part without a '.' makes
            // targetparts[1] throw. "certificate.rsvplink" becomes "serverlinksRSVP LINK", with no
            // space between module and label.
            string[] targetparts = target.Split(new char[] { '.' });
            string module = targetparts[0];
            if (module.Equals("certificate"))
            {
                module = "serverlinks";
            }
            ret.Append(module);
            ret.Append(MapShortName(targetparts[1]));
            description = " and ";
        }
        return ret.ToString();
    }

    private static string getActionDescription(string view, string target, string[] targets)
    {
        var description = string.Empty;
        var ret = new System.Text.StringBuilder("User says: ");
        // Outside the "spoutlinkw" view the raw target is kept with ';' turned into ',', so "a;b"
        // gives "User says: a,b". In that view each part gets a leading apostrophe and " and "
        // between parts, giving "User says: 'a and 'b".
        if (string.IsNullOrEmpty(view) || !view.Equals("spoutlinkw"))
        {
            ret.Append(target.Replace(';', ','));
        }
        else
        {
            foreach (var targetval in targets)
            {
                ret.Append(description);
                ret.Append("'" + targetval);
                description = " and ";
            }
        }

        return ret.ToString();
    }
}
