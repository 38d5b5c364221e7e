/*
 * Extends the SunnyUI bar chart so each bar of the first series also gets a caller-supplied text
 * label. The text is drawn rotated beside the bar after the base chart has painted. The bar
 * geometry comes from the base class's non-public "Bars" field through reflection. That field is
 * read as an enumerable of key/value pairs keyed by series index, where each bar exposes Rect, Top
 * and Color. Labels and bars are matched by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Sunny.UI;

namespace DORVOTIA
{
    internal sealed class RawValueBarChart : UIBarChart
    {
        /// <summary>
        /// Stays null if the base class has no such field, and then the labels are simply not
        /// drawn.
        /// </summary>
        private static readonly FieldInfo BarsField =
            typeof(UIBarChart).GetField("Bars", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly List<string> rawValueLabels = new List<string>();

        /// <summary>
        /// Replaces the whole label list, and a null argument clears it. Nothing is repainted here,
        /// so new labels appear on the chart's next paint.
        /// </summary>
        public void SetRawValueLabels(IEnumerable<string> labels)
        {
            rawValueLabels.Clear();
            if (labels != null)
            {
                rawValueLabels.AddRange(labels);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Drawn after the base paint so the labels sit on top of the bars and axes.
            DrawRawValueLabels(e.Graphics);
        }

        private void DrawRawValueLabels(Graphics graphics)
        {
            if (BarsField == null || rawValueLabels.Count == 0)
            {
                return;
            }

            IList bars = GetFirstSeriesBars(BarsField.GetValue(this));
            if (bars == null)
            {
                return;
            }

            // The rendering hint and transforms set below are undone on exit, so later painting on
            // the same Graphics is not affected.
            GraphicsState graphicsState = graphics.Save();
            try
            {
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                using (Font font = new Font(Font.FontFamily, 8.5f, FontStyle.Regular, GraphicsUnit.Point))
                using (StringFormat format = new StringFormat())
                {
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    format.FormatFlags = StringFormatFlags.NoWrap;

                    // The shorter list decides the count. With 5 labels and 3 bars, only the first
                    // 3 labels are drawn, and null or empty labels are skipped.
                    int count = Math.Min(rawValueLabels.Count, bars.Count);
                    for (int i = 0; i < count; i++)
                    {
                        string text = rawValueLabels[i];
                        object bar = bars[i];
                        if (string.IsNullOrEmpty(text) || bar == null)
                        {
                            continue;
                        }

                        Type barType = bar.GetType();
                        RectangleF rect = (RectangleF)barType.GetProperty("Rect").GetValue(bar, null);
                        bool top = (bool)barType.GetProperty("Top").GetValue(bar, null);
                        Color color = (Color)barType.GetProperty("Color").GetValue(bar, null);

                        float x = rect.Left + rect.Width / 2f;
                        // The anchor is the bar's horizontal centre, 5 pixels above the top of an
                        // upward bar or 5 pixels below the bottom of a downward one.
                        float y = top ? rect.Top - 5f : rect.Bottom + 5f;

                        GraphicsState rotateState = graphics.Save();
                        try
                        {
                            // Translating before rotating makes the rotation pivot on the anchor.
                            // With Near alignment the text starts at the anchor and runs 60
                            // degrees counter-clockwise from horizontal, centred vertically on
                            // that line.
                            graphics.TranslateTransform(x, y);
                            graphics.RotateTransform(-60f);
                            using (Brush brush = new SolidBrush(color))
                            {
                                graphics.DrawString(text, font, brush, PointF.Empty, format);
                            }
                        }
                        finally
                        {
                            graphics.Restore(rotateState);
                        }
                    }
                }
            }
            finally
            {
                graphics.Restore(graphicsState);
            }
        }

        /// <summary>
        /// Returns the Value list of the first entry whose Key is the integer 0. It returns null if
        /// the field is not enumerable or no such entry exists.
        /// </summary>
        private static IList GetFirstSeriesBars(object bars)
        {
            IEnumerable barItems = bars as IEnumerable;
            if (barItems == null)
            {
                return null;
            }

            foreach (object item in barItems)
            {
                Type itemType = item.GetType();
                object key = itemType.GetProperty("Key").GetValue(item, null);
                if (key is int && (int)key == 0)
                {
                    return itemType.GetProperty("Value").GetValue(item, null) as IList;
                }
            }

            return null;
        }
    }
}
