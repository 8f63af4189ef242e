/*
 * Gives a property grid a fixed drop-down list of the .xps file names found directly in the Pool
 * folder under the Windows directory.
 */
using mireza.Common;
using System;
using System.ComponentModel;
using System.IO;

internal sealed class WindowsFileNameConverter : System.ComponentModel.StringConverter
{
    public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

    /// <summary>
    /// Exclusive means a value can only be picked from the listed names.
    /// </summary>
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        string[] folderList;
        try
        {
            string[] poolFiles = Directory.GetFiles(StringUtil.GetWindowsDirectory() + @"\Pool", @"*.xps", SearchOption.TopDirectoryOnly);
            folderList = new string[poolFiles.Length];
            for (int FileIndex = 0; FileIndex < poolFiles.Length; FileIndex++)
            {
                // Only the file name is kept, without its directory.
                folderList[FileIndex] = Path.GetFileName(poolFiles[FileIndex]);
            }
        }
        catch (Exception) // Access denied or other errors
        { folderList = new string[1] { "" }; }
        return new StandardValuesCollection(folderList);
    }
}
