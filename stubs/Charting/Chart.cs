// Stand-in for System.Windows.Forms.DataVisualization.Charting (Microsoft's chart control): Mono's copy
// does not work, so this is a small Chart control with the members NEXUS calls. It draws one chart area
// with time/value axes, grids, FastLine series and titles docked at the right.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Only Top and Right exist here, unlike the Microsoft chart control, which also docks titles
    /// at Bottom and Left.
    /// </summary>
    public enum Docking { Top, Right }

    public enum ChartDashStyle { Solid, Dot }

    public enum DateTimeIntervalType { Auto, Seconds, Minutes }

    public enum SeriesChartType { FastLine }

    public enum ChartValueType { Auto, DateTime }

    public enum MarkerStyle { None }

    [Flags]
    public enum LabelAutoFitStyles { None = 0, DecreaseFont = 4 }

    /// <summary>
    /// A rectangle in percent of its parent (the control for a chart area, the area for its plot).
    /// </summary>
    public class ElementPosition
    {
        public ElementPosition(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; }
        public float Y { get; }
        public float Width { get; }
        public float Height { get; }

        internal RectangleF Within(RectangleF outer)
        {
            return new RectangleF(outer.X + outer.Width * X / 100f, outer.Y + outer.Height * Y / 100f,
                outer.Width * Width / 100f, outer.Height * Height / 100f);
        }
    }

    public class LabelStyle
    {
        public string Format { get; set; } = "";
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// IsStaggered and Angle are stored but never read when drawing, unlike the Microsoft chart
        /// control, which staggers and rotates axis labels by them.
        /// </summary>
        public bool IsStaggered { get; set; }
        public int Angle { get; set; }
    }

    /// <summary>Grid lines at Interval in IntervalType units (0 and Auto: those of the axis).</summary>
    public class Grid
    {
        public bool Enabled { get; set; }
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public Color LineColor { get; set; } = Color.Black;
        public ChartDashStyle LineDashStyle { get; set; }
    }

    public class TickMark
    {
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// One axis. Minimum and Maximum of double.NaN take the limits from the data. Interval 0 picks a
    /// round step giving about five labels; Seconds and Minutes make Interval a time step on OADates.
    /// </summary>
    public class Axis
    {
        private readonly ChartArea area;
        private double minimum = double.NaN;
        private double maximum = double.NaN;

        internal Axis(ChartArea area)
        {
            this.area = area;
        }

        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public Grid MajorGrid { get; } = new Grid { Enabled = true };
        public Grid MinorGrid { get; } = new Grid();
        public TickMark MajorTickMark { get; } = new TickMark();
        public bool IsLabelAutoFit { get; set; } = true;
        public LabelAutoFitStyles LabelAutoFitStyle { get; set; }
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; area.Owner?.Changed(); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; area.Owner?.Changed(); }
        }

        /// <summary>The shown limits: the set ones, otherwise the data's, never an empty range.</summary>
        internal void Limits(IEnumerable<double> data, out double lo, out double hi)
        {
            lo = minimum;
            hi = maximum;
            if (double.IsNaN(lo) || double.IsNaN(hi))
            {
                double dmin = double.PositiveInfinity, dmax = double.NegativeInfinity;
                foreach (double v in data)
                {
                    dmin = Math.Min(dmin, v);
                    dmax = Math.Max(dmax, v);
                }
                if (dmin > dmax)
                {
                    dmin = 0;
                    dmax = 1;
                }
                if (double.IsNaN(lo)) lo = dmin;
                if (double.IsNaN(hi)) hi = dmax;
            }
            if (!(hi > lo)) hi = lo + 1;
        }

        /// <summary>The multiples of the step that lie within lo..hi (none if more than 1000).</summary>
        internal static List<double> Ticks(double lo, double hi, double interval, DateTimeIntervalType type)
        {
            double step;
            if (interval <= 0 || double.IsNaN(interval))
            {
                double raw = (hi - lo) / 5;
                double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
                double f = raw / mag;
                step = (f < 1.5 ? 1 : f < 3 ? 2 : f < 7 ? 5 : 10) * mag;
            }
            else
            {
                step = type == DateTimeIntervalType.Seconds ? interval / 86400
                    : type == DateTimeIntervalType.Minutes ? interval / 1440 : interval;
            }
            var ticks = new List<double>();
            if (!(step > 0) || (hi - lo) / step > 1000) return ticks;
            for (double k = Math.Ceiling(lo / step - 1e-9); k * step <= hi + step * 1e-9; k++)
                ticks.Add(k * step);
            return ticks;
        }

        internal List<double> Ticks(double lo, double hi, Grid grid)
        {
            if (grid == null || grid.Interval <= 0) return Ticks(lo, hi, Interval, IntervalType);
            return Ticks(lo, hi, grid.Interval,
                grid.IntervalType == DateTimeIntervalType.Auto ? IntervalType : grid.IntervalType);
        }

        internal string Label(double v, bool time)
        {
            return time ? DateTime.FromOADate(v).ToString(LabelStyle.Format) : v.ToString(LabelStyle.Format);
        }
    }

    /// <summary>
    /// The area with the axes. Position is in percent of the control, InnerPlotPosition (the plot
    /// inside the axes) in percent of the area.
    /// </summary>
    public class ChartArea
    {
        /// <summary>
        /// The plot inside an area gets this fixed rectangle unless set, and Position likewise
        /// starts as the whole control. This is unlike the Microsoft chart control, where both
        /// default to automatic layout that makes room for the axis labels and titles.
        /// </summary>
        private ElementPosition innerPlotPosition = new ElementPosition(10, 5, 85, 80);

        public ChartArea(string name)
        {
            Name = name;
            AxisX = new Axis(this);
            AxisY = new Axis(this);
        }

        internal Chart Owner;

        public string Name { get; set; }
        public Axis AxisX { get; }
        public Axis AxisY { get; }
        public ElementPosition Position { get; set; } = new ElementPosition(0, 0, 100, 100);

        public ElementPosition InnerPlotPosition
        {
            get { return innerPlotPosition; }
            set { innerPlotPosition = value; Owner?.Changed(); }
        }

        internal void Paint(Graphics g, Rectangle client, Font font, IList<Series> series)
        {
            RectangleF p = InnerPlotPosition.Within(Position.Within(client));
            if (p.Width < 1 || p.Height < 1) return;
            AxisX.Limits(series.SelectMany(s => s.Points.X), out double xlo, out double xhi);
            AxisY.Limits(series.SelectMany(s => s.Points.Y), out double ylo, out double yhi);
            Func<double, float> px = x => (float)(p.Left + (x - xlo) / (xhi - xlo) * p.Width);
            Func<double, float> py = y => (float)(p.Bottom - (y - ylo) / (yhi - ylo) * p.Height);
            bool time = series.Any(s => s.XValueType == ChartValueType.DateTime)
                || AxisX.IntervalType != DateTimeIntervalType.Auto;

            foreach (Grid grid in new[] { AxisX.MinorGrid, AxisX.MajorGrid })
            {
                if (grid.Enabled) DrawLines(g, grid, AxisX.Ticks(xlo, xhi, grid).Select(px), p, true);
            }
            foreach (Grid grid in new[] { AxisY.MinorGrid, AxisY.MajorGrid })
            {
                if (grid.Enabled) DrawLines(g, grid, AxisY.Ticks(ylo, yhi, grid).Select(py), p, false);
            }

            GraphicsState state = g.Save();
            g.SetClip(p);
            foreach (Series s in series)
            {
                if (s.Points.X.Count < 2) continue;
                var pts = new PointF[s.Points.X.Count];
                for (int i = 0; i < pts.Length; i++)
                    pts[i] = new PointF(px(s.Points.X[i]), py(s.Points.Y[i]));
                using (var pen = new Pen(s.Color, s.BorderWidth))
                    g.DrawLines(pen, pts);
            }
            g.Restore(state);
            g.DrawRectangle(Pens.Black, p.X, p.Y, p.Width, p.Height);

            // X labels centred under their ticks, skipping any that would overlap the previous one.
            float lastRight = float.NegativeInfinity;
            foreach (double v in AxisX.Ticks(xlo, xhi, null))
            {
                float x = px(v);
                if (AxisX.MajorTickMark.Enabled) g.DrawLine(Pens.Black, x, p.Bottom, x, p.Bottom + 4);
                if (!AxisX.LabelStyle.Enabled) continue;
                string text = AxisX.Label(v, time);
                SizeF size = g.MeasureString(text, font);
                if (x - size.Width / 2 < lastRight) continue;
                g.DrawString(text, font, Brushes.Black, x - size.Width / 2, p.Bottom + 5);
                lastRight = x + size.Width / 2 + 4;
            }

            // Y labels right-aligned left of the plot, skipping overlaps. Auto-fit with DecreaseFont
            // shrinks the font (down to 5 pt) until the widest label fits left of the plot.
            float lastTop = float.PositiveInfinity;
            var yTicks = AxisY.Ticks(ylo, yhi, null);
            while (AxisY.IsLabelAutoFit && (AxisY.LabelAutoFitStyle & LabelAutoFitStyles.DecreaseFont) != 0 && font.Size > 5
                && yTicks.Any(v => g.MeasureString(AxisY.Label(v, false), font).Width > p.Left - client.Left - 5))
                font = new Font(font.FontFamily, font.Size - 0.5f);
            foreach (double v in yTicks)
            {
                float y = py(v);
                if (AxisY.MajorTickMark.Enabled) g.DrawLine(Pens.Black, p.Left - 4, y, p.Left, y);
                if (!AxisY.LabelStyle.Enabled) continue;
                string text = AxisY.Label(v, false);
                SizeF size = g.MeasureString(text, font);
                if (y + size.Height / 2 > lastTop) continue;
                g.DrawString(text, font, Brushes.Black, p.Left - 5 - size.Width, y - size.Height / 2);
                lastTop = y - size.Height / 2;
            }
        }

        private static void DrawLines(Graphics g, Grid grid, IEnumerable<float> at, RectangleF p, bool vertical)
        {
            using (var pen = new Pen(grid.LineColor))
            {
                pen.DashStyle = grid.LineDashStyle == ChartDashStyle.Dot ? DashStyle.Dot : DashStyle.Solid;
                foreach (float c in at)
                {
                    if (vertical) g.DrawLine(pen, c, p.Top, c, p.Bottom);
                    else g.DrawLine(pen, p.Left, c, p.Right, c);
                }
            }
        }
    }

    /// <summary>The points of a series, as parallel X and Y values.</summary>
    public class DataPointCollection
    {
        private readonly Series series;

        internal DataPointCollection(Series series)
        {
            this.series = series;
        }

        internal List<double> X { get; } = new List<double>();
        internal List<double> Y { get; } = new List<double>();

        public void Clear()
        {
            X.Clear();
            Y.Clear();
            series.Owner?.Changed();
        }

        /// <summary>Replaces the points by the pairs (xValues[i], yValues[i]).</summary>
        public void DataBindXY(double[] xValues, double[] yValues)
        {
            X.Clear();
            Y.Clear();
            int n = Math.Min(xValues.Length, yValues.Length);
            X.AddRange(xValues.Take(n));
            Y.AddRange(yValues.Take(n));
            series.Owner?.Changed();
        }
    }

    /// <summary>A line series, drawn in the first chart area.</summary>
    public class Series
    {
        public Series(string name)
        {
            Name = name;
            Points = new DataPointCollection(this);
        }

        internal Chart Owner;

        public string Name { get; set; }
        public DataPointCollection Points { get; }
        public SeriesChartType ChartType { get; set; }
        public ChartValueType XValueType { get; set; }
        public int BorderWidth { get; set; } = 1;
        public MarkerStyle MarkerStyle { get; set; }
        /// <summary>
        /// A series is blue unless set, unlike the Microsoft chart control, which leaves Color
        /// empty and takes each series' colour from the chart palette.
        /// </summary>
        public Color Color { get; set; } = Color.Blue;
    }

    /// <summary>
    /// A chart title. Docking.Right draws it turned 90° at the right edge, DockingOffset px from it;
    /// Top draws it centred across the top. Alignment's row (top, middle, bottom) places a right title.
    /// </summary>
    public class Title
    {
        public Title(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public Docking Docking { get; set; }
        public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleCenter;
        public int DockingOffset { get; set; }
        public bool IsDockedInsideChartArea { get; set; } = true;

        internal void Paint(Graphics g, Rectangle client, Font font)
        {
            SizeF size = g.MeasureString(Text, font);
            bool right = Docking == Docking.Right;
            float length = right ? client.Height : client.Width;
            float along = length / 2;
            if (right && Alignment < ContentAlignment.MiddleLeft) along = size.Width / 2;
            if (right && Alignment >= ContentAlignment.BottomLeft) along = length - size.Width / 2;
            GraphicsState state = g.Save();
            if (right)
            {
                g.TranslateTransform(client.Right - DockingOffset - size.Height / 2, client.Top + along);
                g.RotateTransform(90);
            }
            else
            {
                g.TranslateTransform(client.Left + along, client.Top + DockingOffset + size.Height / 2);
            }
            g.DrawString(Text, font, Brushes.Black, -size.Width / 2, -size.Height / 2);
            g.Restore(state);
        }
    }

    public class ChartAreaCollection : Collection<ChartArea>
    {
        private readonly Chart chart;

        internal ChartAreaCollection(Chart chart)
        {
            this.chart = chart;
        }

        protected override void InsertItem(int index, ChartArea item)
        {
            item.Owner = chart;
            base.InsertItem(index, item);
            chart.Changed();
        }
    }

    public class SeriesCollection : Collection<Series>
    {
        private readonly Chart chart;

        internal SeriesCollection(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>The series of that name.</summary>
        public Series this[string name] => this.First(s => s.Name == name);

        protected override void InsertItem(int index, Series item)
        {
            item.Owner = chart;
            base.InsertItem(index, item);
            chart.Changed();
        }
    }

    public class TitleCollection : Collection<Title>
    {
        /// <summary>Adds a title with that text and returns it.</summary>
        public Title Add(string text)
        {
            var title = new Title(text);
            Add(title);
            return title;
        }
    }

    /// <summary>
    /// The chart control: double-buffered, repainted when data or axis limits change, not while
    /// between BeginInit and EndInit.
    /// </summary>
    public class Chart : Control, ISupportInitialize
    {
        private bool initializing;

        public Chart()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Size = new Size(300, 300);
            ChartAreas = new ChartAreaCollection(this);
            Series = new SeriesCollection(this);
        }

        public ChartAreaCollection ChartAreas { get; }
        public SeriesCollection Series { get; }
        public TitleCollection Titles { get; } = new TitleCollection();

        public void BeginInit()
        {
            initializing = true;
        }

        public void EndInit()
        {
            initializing = false;
            Invalidate();
        }

        internal void Changed()
        {
            if (!initializing) Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            for (int i = 0; i < ChartAreas.Count; i++)
                ChartAreas[i].Paint(e.Graphics, ClientRectangle, Font, i == 0 ? Series : new Series[0]);
            foreach (Title t in Titles)
                t.Paint(e.Graphics, ClientRectangle, Font);
        }
    }
}
