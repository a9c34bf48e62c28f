/*
 * Base view model that installs itself as its view's DataContext when a view is given.
 */
namespace Sydarex.Common
{
	internal abstract class ViewModelBase<T> : ModelBase
		where T : IView
	{
		private readonly T view;

		public T View
		{
			get
			{
				return view;
			}
		}

		protected ViewModelBase(T view)
		{
			if (view != null)
			{
				view.DataContext = this;
			}

			this.view = view;
		}
	}
}
