/*
 * Lists places for sent items, with explicit values 0 to 2 and display text; SentItemsOnly is 0
 * and so the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum NotesSentItemsDestination
    {
        [Description("Sent Items")] SentItemsOnly = 0,
        [Description("Folder Within Sent Items")] SentItemsFolder = 1,
        [Description("Original Folder")] OriginalFolder = 2
    }
}
