/*
 * Provides an EditState flag and change notification. OnPropertyChanged raises PropertyChanged,
 * using the calling member's name when none is passed, and does nothing when there are no
 * subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.Enums;

namespace Lib.DB.Update._2016
{
	public class ViewModelBase2016 : INotifyPropertyChanged
	{
		public EditState EditState { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
