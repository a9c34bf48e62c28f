/*
 * Wraps a Computrac or CSI data file model as a selectable list item. It copies the model's file
 * path, name and symbol, and builds a one-line description from its period and dates. The source
 * model is kept in Data.
 */
namespace Sydarex.DataImport.Models
{
    using System.ComponentModel;

    using Sydarex.Common;

    internal class DataListItemModel : ModelBase
    {
        public object Data { get; private set; }

        public string Description { get; private set;}

        public string FilePath { get; private set; }

        public string Name { get; private set; }

        public string Symbol { get; private set; }

        bool is_selected;

        public DataListItemModel(Computrac.DataFileModel model)
        {
            Data = model;

            // Both dates use the yyyyMMdd pattern, so the range reads as two eight-digit stamps
            // joined by a hyphen after the period.
            Description = string.Format("{0} {1:yyyyMMdd}-{2:yyyyMMdd}", model.Period, model.StartDate, model.EndDate);
            FilePath = model.FilePath;
            Name = model.Name;
            Symbol = model.Symbol;
        }

        public DataListItemModel(CSI.DataFileModel model)
        {
            Data = model;

            // The year is zero-padded to four digits and the month to two, so delivery month 6
            // appears as 06.
            Description = string.Format("{0} {1:0000}{2:00}", model.Period, model.DeliveryYear, model.DeliveryMonth);
            FilePath = model.FilePath;
            Name = model.Name;
            Symbol = model.Symbol;
        }

        public bool IsSelected
        {
            get
            {
                return is_selected;
            }
            set
            {
                // Only a real change calls OnPropertyChanged, so setting the same value again
                // raises nothing.
                if (value != is_selected)
                {
                    is_selected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
