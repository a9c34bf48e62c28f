/*
 * Declares an empty view interface that only extends IView.
 */
namespace Sydarex.DataImport.Views
{
	using Sydarex.Common;

	internal interface IOptionsView : IView
	{
	}
}
