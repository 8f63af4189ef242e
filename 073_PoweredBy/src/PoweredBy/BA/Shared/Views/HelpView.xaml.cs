using System.Windows.Controls;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView
    {
        /// <summary>
        /// Static content only; all of the view is defined in XAML.
        /// </summary>
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
