/*
 * Holds one Finish routed UI command, created once and owned by this class, for wizard views to
 * bind to.
 */
using System.Windows.Input;

namespace Sydarex.Common
{
internal static class WizardCommands
{
    public static RoutedUICommand Finish
    {
        get { return finish; }
    }

    private static readonly
        RoutedUICommand finish = new RoutedUICommand("Finish", "Finish", typeof (
                    WizardCommands));
}
}
