/*
 * Base class raising PropertyChanged for a named property so bound views refresh; no-op without
 * subscribers.
 */
using System.ComponentModel;

namespace PoweredBy.BA.Helpers
{
	public class NotifyPropertyChanged : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged is not null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
