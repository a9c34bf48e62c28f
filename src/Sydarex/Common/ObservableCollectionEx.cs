using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Sydarex.Common
{
	/// <summary><see cref="ObservableCollection{T}"/> with <see langword="virtual"/> event because it is <see langword="virtual"/> in base class too.</summary>
	public class ObservableCollectionEx<T> : ObservableCollection<T>
	{
		/// <summary><see langword="virtual"/> CollectionChanged event for using multithreading having spun at Control.Dispatcher.Thread</summary>
		public override event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Each handler is called on its own thread: targets that are DispatcherObjects on another
		/// thread are invoked synchronously through their dispatcher, and the rest are called
		/// directly.
		/// </summary>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// While handlers run, changing the collection from inside them throws.
			using (BlockReentrancy())
			{
				var eh = CollectionChanged;
				if (eh != null)
				{
					foreach (var nccea in eh.GetInvocationList())
					{
						var ncceh = (NotifyCollectionChangedEventHandler) nccea;
						var dobject = nccea.Target as DispatcherObject;
						//check to see if the target is a DispatcherObject and if it needs to be invoked
						if (dobject != null && dobject.CheckAccess() == false)
						{
							//marshall the delegate onto the dispatcher thread
							dobject.Dispatcher.Invoke(DispatcherPriority.DataBind, nccea, this, e);
						}
						else
						{
							//since we are already on the same thread just invoke normally
							ncceh(this, e);
						}
					}
				}
			}
		}

		public ObservableCollectionEx()
			: base()
		{
		}

		public ObservableCollectionEx(System.Collections.Generic.IEnumerable<T> collection)
			: base(collection)
		{
		}
	}
}
