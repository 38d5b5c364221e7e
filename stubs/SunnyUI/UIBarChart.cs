// Stand-in for SunnyUI (Sunny.UI): the bar chart and its options, drawing one bar per data point of
// its first series, with only the members that DORVOTIA calls. Not SunnyUI's own code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Sunny.UI
{
    public class UIBarChart : UserControl
    {
        private static readonly Color DefaultBarColor = Color.FromArgb(80, 160, 255);

        // The bars drawn last, by series index.
        private readonly Dictionary<int, List<Bar>> Bars = new Dictionary<int, List<Bar>>();

        public UIBarChart()
        {
            Option = new UIBarOption();
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
            LegendFont = new Font("SimSun", 9F);
            SubFont = new Font("SimSun", 9F);
        }

        public UIBarOption Option { get; set; }

        public Font LegendFont { get; set; }

        public Font SubFont { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Bars.Clear();
            Graphics graphics = e.Graphics;
            int titleHeight = string.IsNullOrEmpty(Option.Title.Text) ? 0 : 24;
            TextRenderer.DrawText(graphics, Option.Title.Text, Font, new Rectangle(0, 0, Width, titleHeight), ForeColor);
            if (Option.Series.Count == 0 || Option.Series[0].Data.Count == 0)
            {
                return;
            }

            UIBarSeries series = Option.Series[0];
            Rectangle plot = new Rectangle(60, titleHeight + 60, Width - 80, Height - titleHeight - 100);
            if (plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }

            double max = Math.Max(0d, series.Data.Max());
            double min = Math.Min(0d, series.Data.Min());
            if (max - min <= 0d)
            {
                max = min + 1d;
            }

            float zeroY = plot.Bottom - (float)((0d - min) / (max - min) * plot.Height);
            using (Pen axisPen = new Pen(Color.Gray))
            {
                for (int tick = 0; tick <= 4; tick++)
                {
                    double value = min + (max - min) * tick / 4d;
                    float y = plot.Bottom - plot.Height * tick / 4f;
                    graphics.DrawLine(axisPen, plot.Left - 4, y, plot.Right, y);
                    TextRenderer.DrawText(graphics, value.ToString("0.##", CultureInfo.CurrentCulture), SubFont,
                        new Rectangle(0, (int)y - 8, plot.Left - 6, 16), ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                }

                graphics.DrawLine(axisPen, plot.Left, plot.Top, plot.Left, plot.Bottom);
            }

            List<Bar> bars = new List<Bar>();
            float slot = plot.Width / (float)series.Data.Count;
            float barWidth = series.MaxWidth > 0 ? Math.Min(slot * 0.6f, series.MaxWidth) : slot * 0.6f;
            for (int i = 0; i < series.Data.Count; i++)
            {
                double value = series.Data[i];
                float valueY = plot.Bottom - (float)((value - min) / (max - min) * plot.Height);
                float x = plot.Left + slot * i + (slot - barWidth) / 2f;
                Bar bar = new Bar
                {
                    Rect = new RectangleF(x, Math.Min(valueY, zeroY), barWidth, Math.Abs(zeroY - valueY)),
                    Top = value >= 0d,
                    Color = series.Colors[i].IsEmpty ? DefaultBarColor : series.Colors[i]
                };
                bars.Add(bar);
                using (Brush brush = new SolidBrush(bar.Color))
                {
                    graphics.FillRectangle(brush, bar.Rect);
                }

                string category = i < Option.XAxis.Data.Count ? Option.XAxis.Data[i] : string.Empty;
                TextRenderer.DrawText(graphics, category, SubFont,
                    new Rectangle((int)(plot.Left + slot * i), plot.Bottom + 4, (int)slot, 18), ForeColor, TextFormatFlags.HorizontalCenter);
                if (Option.ShowValue)
                {
                    TextRenderer.DrawText(graphics, value.ToString(CultureInfo.CurrentCulture), SubFont,
                        new Rectangle((int)(plot.Left + slot * i), (int)bar.Rect.Top - 18, (int)slot, 18), ForeColor, TextFormatFlags.HorizontalCenter);
                }
            }

            Bars[0] = bars;
        }

        private sealed class Bar
        {
            public RectangleF Rect { get; set; }

            /// <summary>True when the bar rises above the zero line.</summary>
            public bool Top { get; set; }

            public Color Color { get; set; }
        }
    }

    public class UIBarOption
    {
        public UIBarOption()
        {
            Series = new List<UIBarSeries>();
            XAxis = new UIAxis();
            Title = new UITitle();
            Legend = new List<string>();
            XAxisScaleLines = new List<double>();
            YAxisScaleLines = new List<double>();
        }

        public List<UIBarSeries> Series { get; private set; }

        public UIAxis XAxis { get; private set; }

        public UITitle Title { get; private set; }

        /// <summary>
        /// This stub keeps the legend entries, LegendFont, the two scale-line lists and
        /// FixedSeriesCount, but its OnPaint never reads them, so none of them shows; SunnyUI draws
        /// a legend and scale lines from its options.
        /// </summary>
        public List<string> Legend { get; private set; }

        public List<double> XAxisScaleLines { get; private set; }

        public List<double> YAxisScaleLines { get; private set; }

        public int FixedSeriesCount { get; set; }

        /// <summary>Draws each value above its bar.</summary>
        public bool ShowValue { get; set; }

        public void AddSeries(UIBarSeries series)
        {
            Series.Add(series);
        }
    }

    public class UIAxis
    {
        public UIAxis()
        {
            Data = new List<string>();
        }

        /// <summary>The category of each bar.</summary>
        public List<string> Data { get; private set; }
    }

    public class UITitle
    {
        public string Text { get; set; }
    }

    public class UIBarSeries
    {
        /// <param name="maxWidth">Widest bar in pixels, 0 for no limit.</param>
        public UIBarSeries(int maxWidth = 0)
        {
            MaxWidth = maxWidth;
            Data = new List<double>();
            Colors = new List<Color>();
        }

        public string Name { get; set; }

        public int MaxWidth { get; private set; }

        public List<double> Data { get; private set; }

        public List<Color> Colors { get; private set; }

        public void AddData(string name, double value)
        {
            AddData(name, value, Color.Empty);
        }

        public void AddData(string name, double value, Color color)
        {
            Data.Add(value);
            Colors.Add(color);
        }

        public void Clear()
        {
            Data.Clear();
            Colors.Clear();
        }
    }
}
