using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace CloudConfig
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must run before the first window is created;
            // SetCompatibleTextRenderingDefault throws afterwards.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new CloudConfigForm());
        }

       
    }
}
