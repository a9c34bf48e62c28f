/*
 * Lets callers reach a view's command bindings and get or set its data context.
 */
namespace Sydarex.Common
{
    using System.Windows.Input;

    interface IView
    {
        CommandBindingCollection CommandBindings { get; }

        object DataContext { get; set; }
    }
}
