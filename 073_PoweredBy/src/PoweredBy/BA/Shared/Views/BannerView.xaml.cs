/*
 * Code-behind for a banner that every ten seconds scrolls its list box to the next entry of a
 * fixed set of ListBoxItem elements, and passes clicked hyperlinks by absolute URI to a process
 * starter.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Threading;
using mireza.Common;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for BannerView.xaml
    /// </summary>
    public partial class BannerView
    {
        private readonly List<ListBoxItem> _items;
        private readonly Timer? _timer;
        private int _index;

        public BannerView()
        {
            InitializeComponent();

            _items = new List<ListBoxItem>
            {
                content1,
            };

            if (_items.Count > 0)
            {
                // The first tick comes after 10000 ms, then one every 10000 ms. With an empty list
                // no timer is created.
                _timer = new Timer(TimerCallback, null, 10000, 10000);
            }
        }
        
        private void TimerCallback(object? data)
        {
             // The timer calls back on a pool thread, so the scroll is marshalled to the UI
             // thread.
             Dispatcher.Invoke(() =>
             {
                 var next = _index == _items.Count - 1 ? 0 : _index++;
                 listBoxContainer.ScrollIntoView(_items[next]);
             });
        }
        
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessUtils.StartSimpleProcess(e.Uri.AbsoluteUri);
        }
    }
}
