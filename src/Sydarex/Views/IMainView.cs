/*
 * Extends IView with Show and Close for opening and dismissing the main window.
 */
namespace Sydarex.Views
{
    using Sydarex.Common;

    internal interface IMainView : IView
    {
        void Close();

        void Show();
    }
}
