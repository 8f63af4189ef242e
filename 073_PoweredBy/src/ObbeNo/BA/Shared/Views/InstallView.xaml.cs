/*
 * Builds the install page on its view model, then streams the view model's license file into the
 * rich text box as RTF.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PoweredBy.BA.Shared.ViewModels;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for InstallView.xaml
    /// </summary>
    public partial class InstallView : UserControl
    {
        public InstallView(InstallViewModel installViewModel)
        {
            this.DataContext = installViewModel;
            this.InitializeComponent();
            try
            {
                using (FileStream fileStream = new FileStream(installViewModel.LicenseFile, FileMode.Open, FileAccess.Read))
                    licenseBox.Selection.Load(fileStream, DataFormats.Rtf);
            }
            catch (Exception ex)
            {
                // A missing or unreadable license file is logged through the bootstrapper engine
                // at error level instead of stopping the view from being built.
                installViewModel.Engine.Log(LogLevel.Error, string.Format("Unable to load license database details: {0}", (object)ex));
            }
        }
    }
}
