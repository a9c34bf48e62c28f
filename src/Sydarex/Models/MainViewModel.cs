/*
 * Drives the main window. The Open command shows the import wizard and, when the wizard is
 * accepted, starts a background worker that reads the first selected data file. The worker picks a
 * Computrac or CSI reader by the type of the file model and reports each record through progress.
 * The progress handler appends the records, counts them, and widens the date and price ranges.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Sydarex.Common;
using Sydarex.DataImport.Models;
using Sydarex.DataImport.Models.Computrac;
using Sydarex.DataImport.Presentation;
using Sydarex.Properties;
using Sydarex.Views;

namespace Sydarex.Models
{
internal class MainViewModel : WorkerViewModelBase<IMainView>
{
    public MainViewModel(
        IMainView view)
        : base(view)
    {
        // Binding the commands on the view lets them resolve anywhere inside the window's element
        // tree.
        exit_command = new RoutedUICommand();
        open_command = new RoutedUICommand();

        view.CommandBindings.Add(
            new CommandBinding(exit_command, ExitCommandExecuted));
        view.CommandBindings.Add(
            new CommandBinding(open_command, OpenCommandExecuted));
    }

    private void ExitCommandExecuted(
        object sender,
        ExecutedRoutedEventArgs e)
    {
        View.Close();
    }

    /// <summary>
    /// Returns the largest of x and the OHLC fields that have values, skipping nulls: x = 100,
    /// Close 105, High 110, Low null and Open 102 give 110.
    /// </summary>
    private static int MaxOHLC(
        DataRecordModelBase m,
        int
        x)
    {
        int a = x;

        if (m.Close.HasValue && m.Close.Value > a)
            a = m.Close.Value;

        if (m.High.HasValue && m.High.Value > a)
            a = m.High.Value;

        if (m.Low.HasValue && m.Low.Value > a)
            a = m.Low.Value;

        if (m.Open.HasValue && m.Open.Value > a)
            a = m.Open.Value;

        return a;
    }

    /// <summary>
    /// Works like MaxOHLC in the other direction: with x = Int32.MaxValue and all four fields null,
    /// the result stays Int32.MaxValue.
    /// </summary>
    private static int MinOHLC(
        DataRecordModelBase m,
        int
        x)
    {
        int a = x;

        if (m.Close.HasValue && m.Close.Value < a)
            a = m.Close.Value;

        if (m.High.HasValue && m.High.Value < a)
            a = m.High.Value;

        if (m.Low.HasValue && m.Low.Value < a)
            a = m.Low.Value;

        if (m.Open.HasValue && m.Open.Value < a)
            a = m.Open.Value;

        return a;
    }

    private void OpenCommandExecuted(
        object sender,
        ExecutedRoutedEventArgs e)
    {
        var wizard = new WizardViewModel(new WizardWindow());

        if (wizard.ShowDialog(View) == true)
        {
            // The reset values are extremes so the first record wins every comparison; for
            // example, any date is earlier than DateTime.MaxValue as a start.
            Action a = () =>
            {
                DataRecords.Clear();
                DateEnd = DateTime.MinValue;
                DateStart = DateTime.MaxValue;
                PriceMax = Int32.MinValue;
                PriceMin = Int32.MaxValue;
                RecordCount = 0;
            };

            // The wizard becomes the worker argument, which OnWorkerDoWork reads back.
            RunWorker(wizard, a);
        }
    }

    private void ReadComputrac(
        BackgroundWorker w,
        DoWorkEventArgs e,
        DataFileModel
        d,
        bool
        dop)
    {
        // Denied access ends the read silently, keeping the records already reported.
        try
        {
            using (var rr = new RecordReader(d))
            {
                // Cancellation is checked before each record, so a cancel stops between records
                // and marks the result cancelled.
                for (int i = rr.RecordCount, k = 0; k < i; ++k)
                {
                    if (w.CancellationPending)
                    {
                        e.Cancel = true;

                        break;
                    }

                    var r = rr.ReadRecord(dop);

                    if (r != null)
                    {
                        // The percentage passed is 0; the record itself travels in UserState to
                        // OnWorkerProgress. The short sleep spaces out the progress messages.
                        w.ReportProgress(0, r);
                        Thread.Sleep(1);
                    }
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    private void ReadCSI(
        BackgroundWorker w,
        DoWorkEventArgs e,
        Sydarex.DataImport.Models.CSI.DataFileModel d,
        int hi_num)
    {
        // Same loop as ReadComputrac; hi_num comes from the PriceExtensionLevel option and is
        // passed to every ReadRecord call.
        try
        {
            using (var rr = new Sydarex.DataImport.Models.CSI.RecordReader(d))
            {
                for (int i = rr.RecordCount, k = 0; k < i; ++k)
                {
                    if (w.CancellationPending)
                    {
                        e.Cancel = true;

                        break;
                    }

                    var r = rr.ReadRecord(hi_num);

                    if (r != null)
                    {
                        w.ReportProgress(0, r);
                        Thread.Sleep(1);
                    }
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    protected override void OnWorkerDoWork(
        BackgroundWorker w,
        DoWorkEventArgs e)
    {
        var wizard = e.Argument as WizardViewModel;
        // Only the first selected file is read.
        var item = wizard.SelectedDataFiles.FirstOrDefault();

        if (item.Data is DataFileModel)
        {
            // Descriptor files are used unless the IgnoreDescriptorFiles option is set.
            this.ReadComputrac(
                w,
                e,
                item.Data as DataFileModel,
                !wizard.Options.IgnoreDescriptorFiles);
        }
        else if (item.Data is Sydarex.DataImport.Models.CSI.DataFileModel)
        {
            this.ReadCSI(
                w,
                e,
                item.Data as Sydarex.DataImport.Models.CSI.DataFileModel,
                wizard.Options.PriceExtensionLevel);
        }
    }

    protected override void OnWorkerProgress(
        BackgroundWorker w,
        ProgressChangedEventArgs e)
    {
        // Progress states that are not records are ignored.
        var record = e.UserState as DataRecordModelBase;

        if (record != null)
        {
            DataRecords.Add(record);

            // Each range and count update raises PropertyChanged only when the value actually
            // changes.
            DateEnd = (record.Date > DateEnd) ? record.Date : DateEnd;
            DateStart = (record.Date < DateStart) ? record.Date : DateStart;
            PriceMax = MaxOHLC(record, PriceMax);
            PriceMin = MinOHLC(record, PriceMin);

            ++RecordCount;
        }
    }

    /// <summary>
    /// Filled only from OnWorkerProgress, and cleared by the reset that the Open command passes to
    /// the worker.
    /// </summary>
    public ObservableCollection<DataRecordModelBase> DataRecords
    {
        get { return data_records; }
    }

    public DateTime DateEnd
    {
        get { return date_end; }

        private set
        {
            if (date_end != value)
            {
                date_end = value;

                OnPropertyChanged("DateEnd");
            }
        }
    }

    public DateTime DateStart
    {
        get { return date_start; }

        private set
        {
            if (date_start != value)
            {
                date_start = value;

                OnPropertyChanged("DateStart");
            }
        }
    }

    public double DiagonalScreenSize
    {
        get { return 17; }
    }

    public ICommand ExitCommand
    {
        get { return exit_command; }

        set
        {
            if (exit_command != value)
            {
                exit_command = value;

                OnPropertyChanged("ExitCommand");
            }
        }
    }

    public ICommand OpenCommand
    {
        get { return open_command; }

        set
        {
            if (open_command != value)
            {
                open_command = value;

                OnPropertyChanged("OpenCommand");
            }
        }
    }

    public int PriceMax
    {
        get { return price_max; }

        private set
        {
            if (price_max != value)
            {
                price_max = value;

                OnPropertyChanged("PriceMax");
            }
        }
    }

    public int PriceMin
    {
        get { return price_min; }

        private set
        {
            if (price_min != value)
            {
                price_min = value;

                OnPropertyChanged("PriceMin");
            }
        }
    }

    public int RecordCount
    {
        get { return record_count; }

        private set
        {
            if (record_count != value)
            {
                record_count = value;

                OnPropertyChanged("RecordCount");
            }
        }
    }

    public void Show()
    {
        View.Show();
    }

    private readonly ObservableCollection<DataRecordModelBase>
        data_records = new ObservableCollection<DataRecordModelBase>();

    private DateTime date_end;
    private DateTime date_start;
    private ICommand exit_command;
    private ICommand open_command;
    private int price_max;
    private int price_min;
    private int record_count;
}
}
