/*
 * WPF control that draws a dotted background grid for a date-based chart and hosts layer visuals
 * above it, mapping calendar days to x through UnitWidth and vertical units through UnitHeight.
 * Its single visual child is a container that holds the grid drawing and then the layer visuals,
 * clipped to the padded area and shifted by Padding. All drawing happens in ArrangeOverride, and
 * only when the padded rectangle differs from the cached viewport. Changes to properties marked
 * AffectsRender, and changes to the items, clear that cache to force a redraw. Setting Items
 * builds ActualItems, a deferred per-day sequence that fills days without a record with empty
 * placeholders. Left-button dragging captures the mouse and records the data point under the
 * pointer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Sydarex.Common;
using Sydarex.DataImport.Models;
using Sydarex.Models;

namespace Sydarex.Presentation.Chart
{
    internal class TimelineControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// Counts calendar days, fractions included, from VisibleDateStart and scales them by
        /// UnitWidth: with UnitWidth 96, a date three days after VisibleDateStart gives x = 288,
        /// and earlier dates give negative x.
        /// </summary>
        public double DateToX(DateTime d)
        {
            return (d - VisibleDateStart).TotalDays * UnitWidth;
        }

        /// <summary>
        /// Turns an offset in days from DateStart into an item count on the scale of the current
        /// ChartType. XGrid multiplies the result by UnitWidth to find the grid phase.
        /// </summary>
        private double OffsetToItems(double d)
        {
            DateTime date;

            switch (ChartType)
            {
                // Both five-day cases measure from DateStart to DateStart plus d days; FiveDay
                // passes no holiday list, while FiveTradingDay passes Holidays.
                case ChartType.FiveDay:
                    date = DateStart.AddDays(d);
                    return DateTimeUtils.GetFiveDaysWeekWorkdays(DateStart, date, null);
                case ChartType.FiveTradingDay:
                    date = DateStart.AddDays(d);
                    return DateTimeUtils.GetFiveDaysWeekWorkdays(DateStart, date, Holidays);
                // Calendar days are already items here, so the offset comes back unchanged, on the
                // same scale as DateToX.
                case ChartType.SevenDay:
                    return d;
                case ChartType.Monthly:
                case ChartType.Quarterly:
                case ChartType.SixTradingDay:
                case ChartType.Yearly:
                default:
                    throw new ArgumentException("ChartType");
            }
        }

        /// <summary>
        /// A Replace action carries both lists, so the new layers are attached by the first loop
        /// before the old ones are detached by the second.
        /// </summary>
        private void OnLayersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                {
                    var layer = item as LayerBase;
                    if (layer != null)
                    {
                        // Owner is set before the visual enters the tree, so the layer can reach
                        // this control from the moment it is shown.
                        layer.Owner = this;
                        layer_visuals.Children.Add(layer.Visual);
                    }
                }

            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                {
                    var layer = item as LayerBase;
                    if (layer != null)
                    {
                        // The visual is removed before Owner is cleared, so a layer never stays on
                        // screen without an owner.
                        layer_visuals.Children.Remove(layer.Visual);
                        layer.Owner = null;
                    }
                }
        }

        /// <summary>
        /// Must run after viewport is updated, because the visible span depends on viewport.Width.
        /// </summary>
        private void RecalcVisibleDates()
        {
            // DateStart keeps its default, DateTime.MinValue, until it is set; the strict bounds
            // keep AddDays away from the ends of the DateTime range, where it would throw.
            if (DateTime.MinValue < DateStart && DateStart < DateTime.MaxValue)
            {
                VisibleDateStart = DateStart.AddDays(Offset.X);
                // Offset.X 10, viewport width 480 and UnitWidth 96 give a five-day window, from
                // DateStart plus 10 days to DateStart plus 15 days.
                VisibleDateEnd = DateStart.AddDays(Offset.X + viewport.Width / UnitWidth);
            }
            else
            {
                // Without a usable DateStart, the visible window is simply the configured range.
                VisibleDateStart = DateStart;
                VisibleDateEnd = DateEnd;
            }
        }
        
        /// <summary>
        /// Redraws grid_visual from scratch: background first, then vertical lines from XGrid, then
        /// horizontal lines from YGrid.
        /// </summary>
        private void RenderGrid()
        {
            var grid_thickness = Math.Abs(GridThickness);
            // Dash lengths are multiples of the pen thickness, so zero-length dashes with round
            // caps, spaced two thicknesses apart, draw the lines as dots.
            var grid_pen = new Pen(GridStroke, grid_thickness)
            {
                DashCap = PenLineCap.Round,
                DashStyle = new DashStyle(new double[] { 0, 2 }, 1),
            };
            // Freezing makes the pen immutable, so WPF does not track it for changes while the
            // drawing holds it.
            grid_pen.Freeze();

            // The line centre is kept half a thickness inside the far edge: width 100 and
            // thickness 1 give right = 99.5, so the whole stroke stays inside the clip.
            double right = grid_thickness / 2 + Math.Max(0, viewport.Width - grid_thickness);
            // With ShowGrid off, lines shrink to ticks four thicknesses long at the right and
            // bottom edges, for example from 95.5 to 99.5 with thickness 1.
            double left = ShowGrid ? (grid_thickness * 0.5) : right - grid_pen.Thickness * 4;
            double bottom = grid_thickness / 2 + Math.Max(0, viewport.Height - grid_thickness);
            double top = ShowGrid ? (grid_thickness * 0.5) : bottom - grid_pen.Thickness * 4;
            using (var dc = grid_visual.RenderOpen())
            {
                dc.DrawDeviceRectangle(GridBackground, null, viewport);

                // XGrid is an iterator, so OffsetToItems throws during the first MoveNext inside
                // this foreach; that is why the try wraps the loop.
                try
                {
                    foreach (var cell in XGrid())
                    {
                        var x = cell.Item2;
                        dc.DrawDeviceLine(grid_pen, new Point(x, top), new Point(x, bottom));
                    }
                }
                catch (ArgumentException)
                {
                    // OffsetToItems has no scale for this chart type: no vertical lines.
                }

                // YGrid does not depend on ChartType, so horizontal lines are drawn even when the
                // vertical ones were skipped.
                foreach (var y in YGrid())
                {
                    dc.DrawDeviceLine(grid_pen, new Point(left, y), new Point(right, y));
                }
            }
        }

        /// <summary>
        /// One empty placeholder per calendar day, from DateStart to DateEnd inclusive; the
        /// sequence is empty when DateEnd is earlier than DateStart. Because this is an iterator,
        /// both dates are read when the sequence is enumerated, not when it is created.
        /// </summary>
        private IEnumerable<DataRecordModelBase> TimelineItems()
        {
            for (DateTime i = DateStart; i <= DateEnd; i = i.AddDays(1))
            {
                yield return new EmptyDataRecord(i);
            }
        }
        
        /// <summary>
        /// Yields the date and x of each vertical grid line. Nothing is yielded while DateStart is
        /// unset.
        /// </summary>
        private IEnumerable<Tuple<DateTime, double>> XGrid()
        {
            if (DateTime.MinValue < DateStart && DateStart < DateTime.MaxValue)
            {
                var grid_thickness = Math.Abs(GridThickness);

                // FiveDay and FiveTradingDay count workdays here while DateToX counts calendar
                // days, so under those chart types the grid columns and the item positions use
                // different scales. Monthly, Quarterly, SixTradingDay and Yearly make
                // OffsetToItems throw, so RenderGrid draws no vertical lines for them.
                double offset_x = OffsetToItems(Offset.X) * UnitWidth;
                // Lines closer than a third of a cell plus one thickness to the previous line, or
                // to either edge, are dropped: with a 96 cell and thickness 1, that spacing is 33.
                double min_space = GridCellWidth / 3 + grid_thickness;
                // This is offset_x modulo the cell width, always in [0, GridCellWidth), even for
                // negative offsets: offset_x 250 with a 96 cell gives x0 = 250 - 192 = 58.
                double x0 = offset_x - Math.Floor(offset_x / GridCellWidth) * GridCellWidth;
                double x1 = viewport.Width - grid_thickness / 2;
                double x_prev = grid_thickness / 2;

                // The date at the first column x0, in days from DateStart: offset_x 250, x0 58 and
                // UnitWidth 96 give DateStart minus about 3.21 days.
                DateTime d = DateStart.AddDays((-offset_x - x0) / UnitWidth);
                for (double x = x0; x < x1 - min_space; x += GridCellWidth)
                {
                    // The first column at x0 58 clears 0.5 + 33, so it is kept; a column at x0 20
                    // would sit too close to the left edge and be skipped.
                    if (x_prev + min_space < x)
                    {
                        yield return Tuple.Create(d, x);
                        x_prev = x;
                    }

                    // The date advances by one cell's worth of days even for skipped columns, so
                    // it stays matched to x.
                    d = d.AddDays(GridCellWidth / UnitWidth);
                }
            }
        }

        /// <summary>
        /// Horizontal line positions, counted down from the top. They are anchored to the bottom
        /// edge, because vertical data values grow upward from there.
        /// </summary>
        private IEnumerable<double> YGrid()
        {
            var grid_thickness = Math.Abs(GridThickness);

            double offset_y = Offset.Y * UnitHeight;
            double min_space = GridCellHeight / 3 + grid_thickness;
            // The first line sits at (height + offset_y) modulo the cell height: height 300,
            // offset 0 and cell 96 give 12. That line is skipped as too close to the top, leaving
            // 108 and 204, which are 192 and 96 above the bottom edge.
            double y0 = viewport.Height + offset_y - Math.Floor((viewport.Height + offset_y) / GridCellHeight) * GridCellHeight;
            double y1 = viewport.Height - grid_thickness / 2;
            double y_prev = grid_thickness / 2;

            for (double y = y0; y < y1 - min_space; y += GridCellHeight)
            {
                if (y_prev + min_space < y)
                {
                    yield return y;
                    y_prev = y;
                }
            }
        }

        /// <summary>
        /// Padding larger than the available size clamps the drawing area to zero, not a negative
        /// size.
        /// </summary>
        protected override Size ArrangeOverride(Size s)
        {
            var height = Math.Max(0, s.Height - Padding.Top - Padding.Bottom);
            var width = Math.Max(0, s.Width - Padding.Left - Padding.Right);
            var vp = new Rect(Padding.Left, Padding.Top, width, height);
            // Rendering happens only when the padded rectangle changes. Item changes and changes of
            // properties that affect rendering reset viewport to Rect.Empty so that the next arrange
            // counts as a change and everything is redrawn.
            if (viewport != vp)
            {
                viewport = vp;
                RecalcVisibleDates();
                // Layers and grid draw in coordinates local to the padded area: the clip starts at
                // 0,0, and the translation moves everything by the padding.
                container_visual.Clip = new RectangleGeometry(new Rect(0, 0, viewport.Width, viewport.Height));
                container_visual.Transform = new TranslateTransform(viewport.Left, viewport.Top);
                // Each layer redraws for the new height before the grid is rendered.
                foreach (var l in Layers)
                    l.UpdateVisual(viewport.Height);
                RenderGrid();
            }
            // The control takes all the space it is given, whatever MeasureOverride reported.
            return s;
        }

        /// <summary>
        /// The only visual child is container_visual, consistent with VisualChildrenCount returning
        /// 1; any other index throws.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            switch (index)
            {
                case 0:
                    return container_visual;
                default:
                    throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// The control asks for no space during measure and draws into whatever rectangle arrange
        /// hands it.
        /// </summary>
        protected override Size MeasureOverride(Size s)
        {
            return new Size();
        }

        /// <summary>
        /// Starts a drag unless one is already running. Capturing the mouse keeps move and
        /// button-up events coming while the pointer is outside the control.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!is_dragging)
            {
                e.Handled = true;
                is_dragging = true;
                this.Focus();
                this.CaptureMouse();
                var p = e.GetPosition(this);
                // The pointer is stored in data units, with y flipped to count up from the bottom:
                // Offset (10, 0), pointer (192, 100), unit sizes 96 and height 300 give (12, about
                // 2.08).
                dragging_offset = new Point(Offset.X + p.X / UnitWidth, Offset.Y + (viewport.Height - p.Y) / UnitHeight);
            }
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Ends the drag only if this control still holds the capture, so a button-up after capture
        /// was lost does nothing here.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured && is_dragging)
            {
                e.Handled = true;
                is_dragging = false;
                this.ReleaseMouseCapture();
            }
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// The base handler runs first, and then the drag state is checked.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (is_dragging)
            {
                // If the button was released without a button-up reaching this control, the drag
                // is ended here and the capture released.
                if (e.MouseDevice.LeftButton != MouseButtonState.Pressed)
                {
                    if (e.MouseDevice.Captured == this)
                        this.ReleaseMouseCapture();
                    is_dragging = false;
                }
                else
                {
                    e.GetPosition(this);
                }
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Assigned only in OnItemsPropertyChanged, and only when the new Items is not null.
        /// </summary>
        public IEnumerable<DataRecordModelBase> ActualItems { get; private set; }

        /// <summary>
        /// Grid lines per 96 device-independent units: a density of 4 gives 24-unit cells, and zero
        /// or negative density falls back to 96.
        /// </summary>
        public double GridCellHeight
        {
            get { return GridDensity.Y > 0 ? (96.0 / GridDensity.Y) : 96; }
        }

        public double GridCellWidth
        {
            get { return GridDensity.X > 0 ? (96.0 / GridDensity.X) : 96; }
        }

        public ObservableCollection<LayerBase> Layers
        {
            get { return layers; }
        }

        /// <summary>
        /// Pixels per unit of Offset.Y. A zero or negative density falls back to 96.
        /// </summary>
        public double UnitHeight
        {
            get { return DataDensity.Y > 0 ? (96.0 / DataDensity.Y) : 96; }
        }

        /// <summary>
        /// Pixels per calendar day: DataDensity.X 2 gives 48, and zero or negative density falls
        /// back to 96.
        /// </summary>
        public double UnitWidth
        {
            get { return DataDensity.X > 0 ? (96.0 / DataDensity.X) : 96; }
        }

        public DateTime VisibleDateEnd { get; private set; }

        public DateTime VisibleDateStart { get; private set; }

        /// <summary>
        /// Builds the fixed visual tree and subscribes to the layer collection.
        /// </summary>
        public TimelineControl()
        {
            container_visual = new ContainerVisual();
            grid_visual = new DrawingVisual();
            layer_visuals = new ContainerVisual();
            layers = new LayerCollection();

            // The grid is added before the layer container, so the layers draw over it.
            container_visual.Children.Add(grid_visual);
            container_visual.Children.Add(layer_visuals);
            base.AddVisualChild(container_visual);
            Layers.CollectionChanged += OnLayersCollectionChanged;
        }

        /// <summary>
        /// Properties registered with AffectsRender invalidate the cached viewport through
        /// OnPropertyChanged, so they redraw on the next arrange.
        /// </summary>
        static readonly DependencyProperty chart_type_property = DependencyProperty.Register("ChartType", typeof(ChartType), typeof(TimelineControl), new FrameworkPropertyMetadata(ChartType.SevenDay, FrameworkPropertyMetadataOptions.AffectsRender));
        static readonly DependencyProperty data_density_property = DependencyProperty.Register("DataDensity", typeof(Point), typeof(TimelineControl), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// DateEnd, DateStart, PriceMax, PriceMin and ShowGrid lack AffectsRender, so changing them
        /// leaves viewport as it is.
        /// </summary>
        static readonly DependencyProperty date_end_property = DependencyProperty.Register("DateEnd", typeof(DateTime), typeof(TimelineControl), new FrameworkPropertyMetadata());
        static readonly DependencyProperty date_start_property = DependencyProperty.Register("DateStart", typeof(DateTime), typeof(TimelineControl), new FrameworkPropertyMetadata());
        static readonly DependencyProperty grid_background_property = DependencyProperty.Register("GridBackground", typeof(Brush), typeof(TimelineControl), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));
        static readonly DependencyProperty grid_density_property = DependencyProperty.Register("GridDensity", typeof(Point), typeof(TimelineControl), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender));
        static readonly DependencyProperty grid_stroke_property = DependencyProperty.Register("GridStroke", typeof(Brush), typeof(TimelineControl), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
        static readonly DependencyProperty grid_thickness_property = DependencyProperty.Register("GridThickness", typeof(double), typeof(TimelineControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        static readonly DependencyProperty holidays_property = DependencyProperty.Register("Holidays", typeof(IEnumerable<DateTime>), typeof(TimelineControl), new FrameworkPropertyMetadata(OnHolidaysPropertyChanged));
        static readonly DependencyProperty items_property = DependencyProperty.Register("Items", typeof(IEnumerable<DataRecordModelBase>), typeof(TimelineControl), new FrameworkPropertyMetadata(OnItemsPropertyChanged));
        static readonly DependencyProperty offset_property = DependencyProperty.Register("Offset", typeof(Point), typeof(TimelineControl), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender));
        static readonly DependencyProperty price_max_property = DependencyProperty.Register("PriceMax", typeof(int), typeof(TimelineControl), new FrameworkPropertyMetadata());
        static readonly DependencyProperty price_min_property = DependencyProperty.Register("PriceMin", typeof(int), typeof(TimelineControl), new FrameworkPropertyMetadata());
        static readonly DependencyProperty show_grid_property = DependencyProperty.Register("ShowGrid", typeof(bool), typeof(TimelineControl), new FrameworkPropertyMetadata());
        private readonly ContainerVisual container_visual;
        private readonly DrawingVisual grid_visual;
        /// <summary>
        /// True from a left button press until button-up, or until a move finds the button
        /// released.
        /// </summary>
        bool is_dragging = false;
        private readonly ContainerVisual layer_visuals;
        private readonly ObservableCollection<LayerBase> layers;
        /// <summary>
        /// The padded rectangle last drawn for. Setting it to Rect.Empty makes the next
        /// ArrangeOverride see a change and redraw.
        /// </summary>
        Rect viewport;
        /// <summary>
        /// The data-unit point under the pointer when the drag started.
        /// </summary>
        Point dragging_offset = new Point(0, 0);

        public ChartType ChartType
        {
            get { return (ChartType)GetValue(chart_type_property); }
            set { SetValue(chart_type_property, value); }
        }

        public Point DataDensity
        {
            get { return (Point)GetValue(data_density_property); }
            set { SetValue(data_density_property, value); }
        }

        public DateTime DateEnd
        {
            get { return (DateTime)GetValue(date_end_property); }
            set { SetValue(date_end_property, value); }
        }

        public DateTime DateStart
        {
            get { return (DateTime)GetValue(date_start_property); }
            set { SetValue(date_start_property, value); }
        }

        public Brush GridBackground
        {
            get { return GetValue(grid_background_property) as Brush; }
            set { SetValue(grid_background_property, value); }
        }

        public Point GridDensity
        {
            get { return (Point)GetValue(grid_density_property); }
            set { SetValue(grid_density_property, value); }
        }

        public Brush GridStroke
        {
            get { return GetValue(grid_stroke_property) as Brush; }
            set { SetValue(grid_stroke_property, value); }
        }

        public double GridThickness
        {
            get { return (double)GetValue(grid_thickness_property); }
            set { SetValue(grid_thickness_property, value); }
        }

        public IEnumerable<DateTime> Holidays
        {
            get { return GetValue(holidays_property) as IEnumerable<DateTime>; }
            set { SetValue(holidays_property, value); }
        }

        public IEnumerable<DataRecordModelBase> Items
        {
            get { return GetValue(items_property) as IEnumerable<DataRecordModelBase>; }
            set { SetValue(items_property, value); }
        }

        public Point Offset
        {
            get { return (Point)GetValue(offset_property); }
            set { SetValue(offset_property, value); }
        }

        public int PriceMax
        {
            get { return (int)GetValue(price_max_property); }
            set { SetValue(price_max_property, value); }
        }

        public int PriceMin
        {
            get { return (int)GetValue(price_min_property); }
            set { SetValue(price_min_property, value); }
        }

        public bool ShowGrid
        {
            get { return (bool)GetValue(show_grid_property); }
            set { SetValue(show_grid_property, value); }
        }

        /// <summary>
        /// Dependency property callbacks are static, so the change is forwarded to the owning
        /// instance.
        /// </summary>
        private static void OnHolidaysPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineControl c = d as TimelineControl;
            if (c != null)
                c.OnHolidaysPropertyChanged(e);
        }

        private void OnHolidaysPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A property that affects rendering (offset, densities, chart type, grid look) redraws
            // at the next arrange even when the size stays the same.
            var m = e.Property.GetMetadata(this) as FrameworkPropertyMetadata;
            // The metadata can be null for properties not registered with
            // FrameworkPropertyMetadata; those never trigger a redraw here.
            if (m != null && m.AffectsRender)
                viewport = Rect.Empty;
        }

        /// <summary>
        /// InvalidateVisual also invalidates arrange, so ArrangeOverride runs again and, finding
        /// viewport empty, redraws.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            viewport = Rect.Empty;
            this.InvalidateVisual();
        }

        private static void OnItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineControl c = d as TimelineControl;
            if (c != null)
                c.OnItemsPropertyChanged(e);
        }

        /// <summary>
        /// Moves the change subscription from the old collection to the new one, rebuilds
        /// ActualItems and forces a redraw. When Items is set to null, ActualItems and viewport
        /// stay as they were.
        /// </summary>
        private void OnItemsPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var nci_new = e.NewValue as INotifyCollectionChanged;
            var nci_old = e.OldValue as INotifyCollectionChanged;
            var records = e.NewValue as IEnumerable<DataRecordModelBase>;

            // Unsubscribing from the old collection stops its changes from redrawing this control.
            if (nci_old != null)
                nci_old.CollectionChanged -= OnItemsCollectionChanged;
            if (nci_new != null)
                nci_new.CollectionChanged += OnItemsCollectionChanged;
            if (records != null)
            {
                // A left join of each day with the records whose Date equals it exactly, time of
                // day included. For a Monday-to-Wednesday range with records on Monday and
                // Wednesday, it yields the Monday record, an empty Tuesday and the Wednesday
                // record. Records outside the range are dropped, and a day with several records
                // yields each of them.
                ActualItems = from day in TimelineItems()
                              join r in records on day.Date equals r.Date into day_records
                              from record in day_records.DefaultIfEmpty()
                              orderby day.Date
                              select record ?? day;
                viewport = Rect.Empty;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Clear removes the layers one by one, so each removal reaches OnLayersCollectionChanged
        /// with its old item (a Reset carries none).
        /// </summary>
        class LayerCollection : ObservableCollection<LayerBase>
        {
            protected override void ClearItems()
            {
                // Each RemoveAt raises a Remove notification that carries the removed layer, so
                // its visual and owner are detached.
                while (Count > 0)
                    RemoveAt(Count - 1);
            }
        }

        /// <summary>
        /// Placeholder for a day without data: only Date is set, and every value is null.
        /// </summary>
        class EmptyDataRecord : DataRecordModelBase
        {
            DateTime date;

            public override int? Close
            {
                get { return null; }
            }

            public override int? ContractOpenInterest
            {
                get { return null; }
            }

            public override int? ContractVolume
            {
                get { return null; }
            }

            public override DateTime Date
            {
                get { return date; }
            }

            public override int? High
            {
                get { return null; }
            }

            public override int? Low
            {
                get { return null; }
            }

            public override int? Open
            {
                get { return null; }
            }

            public override int? TotalOpenInterest
            {
                get { return null; }
            }

            public override int? TotalVolume
            {
                get { return null; }
            }

            public EmptyDataRecord(DateTime d)
            {
                date = d;
            }
        }
    }
}
