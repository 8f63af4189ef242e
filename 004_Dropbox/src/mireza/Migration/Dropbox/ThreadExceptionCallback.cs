using System;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// General delegate for executing an exception Callback 
    /// </summary>
    public delegate void ThreadExceptionCallback(Exception ex);
}
