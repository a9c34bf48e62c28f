/*
 * Draws the closing prices of the Owner's visible records as a step line. Each record gets a
 * horizontal segment one unit wide at its date, joined by a vertical line to the previous segment,
 * and a missing close breaks the line.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Sydarex.Common;

namespace Sydarex.Presentation.Chart
{
internal class StepChartLayer : LayerBase
{
    public override void UpdateVisual(
        double
        height)
    {
        if (Owner != null && Owner.ActualItems != null && height > 0)
        {
            var br = new SolidColorBrush(Colors.Red);
            var p = new Pen(br, 1);
            p.EndLineCap = PenLineCap.Square;
            p.StartLineCap = PenLineCap.Square;

            // Frozen brushes and pens can no longer change and render more cheaply.
            br.Freeze();
            p.Freeze();

            var off = Owner.Offset;
            // The visible window includes its start date and excludes its end.
            var vs =
                Owner.ActualItems.
                Where(item => Owner.VisibleDateStart.Date <= item.Date &&
                        item.Date < Owner.VisibleDateEnd);

            using (var dc = Visual.RenderOpen())
            {
                Point? pt1 = null;

                foreach (var v in vs)
                {
                    if (v.Close == null)
                    {
                        pt1 = null;

                        continue;
                    }

                    double x0 = Owner.DateToX(v.Date);
                    // Screen y grows downward, so the scaled price is subtracted from height to
                    // put higher prices higher on the chart.
                    double y = height - (v.Close.Value - Owner.PriceMin - off.Y) * Owner.UnitHeight;
                    var pt0 = new Point(x0, y);
                    var pt2 = new Point(x0 + Owner.UnitWidth, y);

                    if (pt1 != null)
                        dc.DrawDeviceLine(p, pt1.Value, pt0);

                    dc.DrawDeviceLine(p, pt0, pt2);

                    pt1 = pt2;
                }
            }
        }
    }
}
}
