/*
 * Four independent internal helpers for a mail migration. One records a folder's current name and
 * its earlier names, and one turns a multi-line IMAP folder-list response into sorted, decoded
 * folder names and can then drop system labels and order names by depth. Two plain holders carry a
 * Drive v2 comment insert request with its text, and a user name with a password. The classes
 * share no state and need no call order.
 */
using mireza.Common;
using Google.Apis.Auth.OAuth2;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

/// <summary>
/// Keeps the current name of a folder and the names it had before
/// </summary>
internal sealed class PathChangeTracker
{
    /// <summary>
    /// Stays null until the first non-label name is tracked.
    /// </summary>
    private string currentName;
    /// <summary>
    /// A set, so the same label or replaced name is stored once.
    /// </summary>
    private readonly HashSet<string> previousNames = new HashSet<string>();
    public PathChangeTracker()
    {
    }

    public string GetCurrentName()
    {
        return this.currentName;
    }

    private void SetCurrentName(string value)
    {
        this.currentName = value;
    }

    /// <summary>
    /// Returns the live set, so callers that add to it change this tracker.
    /// </summary>
    public HashSet<string> GetPreviousNames()
    {
        return this.previousNames;
    }

    /// <summary>
    /// Records a folder name; labels and replaced names go to the previous names
    /// </summary>
    /// <param name="name">Folder name</param>
    /// <param name="kind">Kind of the folder</param>
    public void TrackName(string name, ParentFolderKind kind)
    {
        // Null or empty names leave the tracker unchanged.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        // Gmail labels never become the current name; they only join the previous names.
        if (kind == ParentFolderKind.GmailLabel)
        {
            this.GetPreviousNames().Add(name);
        }
        else
        {
            if (string.IsNullOrEmpty(this.GetCurrentName()))
            {
                this.SetCurrentName(name);
            }
            else
            {
                // Tracking "A" then "B" leaves current "B" and previous {"A"}; tracking "B" again
                // changes nothing. Equals is case-sensitive, so "a" after "A" counts as a rename.
                if (!this.GetCurrentName().Equals(name))
                {
                    this.GetPreviousNames().Add(this.GetCurrentName());
                    this.SetCurrentName(name);
                }
            }
        }
    }
}
/// <summary>
/// Utility for processing Gmail mailbox folders
/// </summary>
internal sealed class ImapFolderParser
{
    public ImapFolderParser()
    {
    }

    /// <summary>
    /// Built once and shared by all calls; the pattern comes from StringLookup.
    /// </summary>
    private static Regex folderRegex = new Regex(StringLookup.bpk(-1515370162), RegexOptions.Compiled);
    /// <summary>
    /// Gets the relative mailbox path from a IMAP response
    /// </summary>
    /// <param name="folderListResponse">MailboxList response</param>
    /// <returns>List<string> of folders</returns>
    public static List<string> ParseFolderList(string folderListResponse)
    {
        string folderName;
        List<string> retFolders = new List<string>();
        // Splitting on both CR and LF with empty entries removed means CRLF endings yield no blank
        // lines.
        string[] lines = folderListResponse.Split(new[] { '\r', '\n' },
                               StringSplitOptions.RemoveEmptyEntries);
        foreach (string line in lines)
        {
            // Lines without this marker are skipped entirely.
            int parenPos = line.IndexOf(StringLookup.bpk(-1515370133));

            if (parenPos != -1)
            {
                // Keeps the text from 13 characters past the marker up to, but not including, the
                // last two characters; a marked line too short for this makes Substring throw.
                string match = line.Substring(parenPos + 13);
                match = match.Substring(0, match.Length - 2);

                foreach (Match m in folderRegex.Matches(match))
                {
                    if (m != null)
                    {
                        folderName = m.Value;
                        if (folderName != null)
                        {
                            folderName = folderName.Trim();
                            // Strips at most one leading and one trailing occurrence of the same
                            // lookup string.
                            if (folderName.StartsWith(StringLookup.bpk(-1515412998)))
                            {
                                folderName = folderName.Substring(1);
                            }
                            if (folderName.EndsWith(StringLookup.bpk(-1515412998)))
                            {
                                folderName = folderName.Substring(0, folderName.Length - 1);
                            }
                            // After the replacement, the name is passed through
                            // IMAPUTF7Decoder.Decode before it is collected.
                            folderName = folderName.Replace(StringLookup.bpk(-1515370119), StringLookup.bpk(-1515370098));
                            retFolders.Add(mireza.Common.IMAPUTF7Decoder.Decode(folderName));
                        }
                    }
                }
            }
        }

        // Culture-aware, case-insensitive sort, so "inbox" and "Archive" come out as "Archive",
        // "inbox".
        if (retFolders.Count > 1)
        {
            retFolders.Sort(StringComparer.CurrentCultureIgnoreCase);
        }

        return retFolders;
    }

    /// <summary>
    /// Orders the Mailbox list placing first the first level nodes and at the same
    /// removes any system label
    /// </summary>
    /// <param name="folders"></param>
    /// <returns></returns>
    public static List<string> FilterAndSortFolders(List<string> folders)
    {
        // Drops names that SystemLabelPrefixes.Contains accepts, then orders by '/'-segment count
        // and then by name. "Work/Mail", "Work", "Archive" becomes "Archive", "Work", "Work/Mail",
        // so parents precede children.
        return (folders.Where(folder => !GmailImporter.SystemLabelPrefixes.Contains(folder))
            .OrderBy(folder =>
            {
                if (folder != null)
                {
                    return folder.Split(new[] { '/' }).Length;
                }
                // A null entry counts as depth 0 and sorts before every top-level name.
                return 0;
            }).ThenBy(folder => folder)).ToList();
    }
}

/// <summary>
/// Wrapper for Comments.Insert parameters to Paginate list operations
/// </summary>
internal sealed class CommentDraft
{
    /// <summary>
    /// Holds no logic; the text and the request are set and read independently.
    /// </summary>
    private string draftText;
    private Google.Apis.Drive.v2.CommentsResource.InsertRequest insertRequest;
    public CommentDraft()
    {
    }

    public string GetDraftText()
    {
        return this.draftText;
    }

    public void SetDraftText(string value)
    {
        this.draftText = value;
    }

    public Google.Apis.Drive.v2.CommentsResource.InsertRequest GetInsertRequest()
    {
        return this.insertRequest;
    }

    public void SetInsertRequest(Google.Apis.Drive.v2.CommentsResource.InsertRequest value)
    {
        this.insertRequest = value;
    }
}

/// <summary>
/// Plain holder for a user name and password with no validation.
/// </summary>
internal sealed class LoginInfo
{
    private string userName;
    private string password;
    public LoginInfo()
    {
    }

    public string GetUserName()
    {
        return this.userName;
    }

    public void SetUserName(string value)
    {
        this.userName = value;
    }

    public string GetPassword()
    {
        return this.password;
    }

    public void SetPassword(string value)
    {
        this.password = value;
    }
}
