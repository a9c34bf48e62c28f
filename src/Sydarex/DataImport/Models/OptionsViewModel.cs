/*
 * Binds two application settings and an IsDefault flag to the options view. The setters write
 * straight into Settings.Default and raise PropertyChanged only when the value actually changes.
 */
using Sydarex.Common;
using Sydarex.DataImport.Views;
using Sydarex.Properties;

namespace Sydarex.DataImport.Models
{
	internal class OptionsViewModel : ViewModelBase<IOptionsView>
	{
		public bool IgnoreDescriptorFiles
		{
			get { return Settings.Default.IgnoreDescriptorFiles; }
			set
			{
				if (Settings.Default.IgnoreDescriptorFiles != value)
				{
					Settings.Default.IgnoreDescriptorFiles = value;
					OnPropertyChanged("IgnoreDescriptorFiles");
				}
			}
		}

		public int PriceExtensionLevel
		{
			get { return Settings.Default.PriceExtensionLevel; }
			set
			{
				if (Settings.Default.PriceExtensionLevel != value)
				{
					Settings.Default.PriceExtensionLevel = value;
					OnPropertyChanged("PriceExtensionLevel");
				}
			}
		}

		#region IsDefault
		private bool is_default;
		public bool IsDefault
		{
			get { return is_default; }
			set
			{
				if (is_default != value)
				{
					is_default = value;
					OnPropertyChanged("IsDefault");
				}
			}
		}
		#endregion

		public OptionsViewModel(IOptionsView view)
			: base(view)
		{
		}

		/// <summary>
		/// Saves only when IsDefault is set; otherwise edits stay in Settings.Default in memory and
		/// are not written to storage.
		/// </summary>
		public void Save()
		{
			if (IsDefault)
			{
				Settings.Default.Save();
			}
		}
	}
}
