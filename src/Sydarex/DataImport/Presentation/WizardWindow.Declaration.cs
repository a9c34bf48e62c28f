#pragma warning disable 1591

namespace Sydarex.DataImport.Presentation
{
	public partial class WizardWindow
	{
	}
}
