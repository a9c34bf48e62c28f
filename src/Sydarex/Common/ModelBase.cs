/*
 * Shared base for models: raises PropertyChanged for subclasses through OnPropertyChanged and sets
 * up the dispose pattern, with subclasses overriding Dispose(bool) to free resources.
 */
using System;
using System.ComponentModel;

namespace Sydarex.Common
{
	internal class ModelBase :
		IDisposable,
		INotifyPropertyChanged
	{
		private PropertyChangedEventHandler property_changed;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				property_changed += value;
			}
			remove
			{
				property_changed -= value;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		protected void OnPropertyChanged(String name)
		{
			// With no subscribers the delegate is null, so nothing is raised.
			if (property_changed != null)
			{
				property_changed(this, new PropertyChangedEventArgs(name));
			}
		}

		#region IDisposable

		~ModelBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// Implemented explicitly, so callers must cast to IDisposable; suppressing finalization
		/// keeps Dispose(false) from running again later.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
