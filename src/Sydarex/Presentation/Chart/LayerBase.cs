/*
 * Abstract chart layer that owns one DrawingVisual; subclasses redraw it in UpdateVisual, reading
 * their data from the assigned Owner.
 */
using System.Windows;
using System.Windows.Media;

namespace Sydarex.Presentation.Chart
{
internal abstract class LayerBase : FrameworkContentElement
{
    public DrawingVisual Visual
    {
        get { return visual; }
    }

    public abstract void UpdateVisual(
        double
        height);

    public TimelineControl Owner;
    private readonly DrawingVisual visual = new DrawingVisual();
}
}
