/*
 * Chart layer whose update opens its visual for rendering and draws nothing.
 */
namespace Sydarex.Presentation.Chart
{
	internal class CandlestickChartLayer : LayerBase
	{
		public override void UpdateVisual(double height)
		{
			using (Visual.RenderOpen())
			{
			}
		}
	}
}
