// Stand-in for SunnyUI (Sunny.UI): the form, the message box and the global styles, built on
// Windows Forms with only the members that DORVOTIA calls. Not SunnyUI's own code.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Sunny.UI
{
    /// <summary>A form whose top TitleHeight pixels are a title band that shows its Text.</summary>
    public class UIForm : Form
    {
        private int titleHeight = 35;

        public UIForm()
        {
            TitleFont = new Font("SimSun", 12F);
            DoubleBuffered = true;
        }

        /// <summary>When not empty, closing the form asks this question first.</summary>
        public string CloseAskString { get; set; }

        public Rectangle ZoomScaleRect { get; set; }

        public Font TitleFont { get; set; }

        public int TitleHeight
        {
            get { return titleHeight; }
            set { titleHeight = value; Invalidate(); }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (UIStyles.GlobalFont && !string.IsNullOrWhiteSpace(UIStyles.GlobalFontName))
            {
                Font = new Font(UIStyles.GlobalFontName, Font.Size, Font.Style);
            }

            base.OnLoad(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate(new Rectangle(0, 0, Width, TitleHeight));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle titleRect = new Rectangle(0, 0, ClientSize.Width, TitleHeight);
            using (Brush brush = new SolidBrush(Color.FromArgb(80, 160, 255)))
            {
                e.Graphics.FillRectangle(brush, titleRect);
            }

            TextRenderer.DrawText(e.Graphics, Text, TitleFont, titleRect, Color.White,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!string.IsNullOrEmpty(CloseAskString) && !UIMessageBox.ShowAsk(CloseAskString))
            {
                e.Cancel = true;
            }

            base.OnFormClosing(e);
        }
    }

    /// <summary>Message boxes of the Windows Forms kind.</summary>
    public static class UIMessageBox
    {
        /// <summary>Asks a yes/no question; true for yes.</summary>
        public static bool ShowAsk(string message)
        {
            return MessageBox.Show(message, string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static void ShowWarning(string message, bool unusedOption = false, int unusedValue = 0)
        {
            MessageBox.Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowSuccess(string message)
        {
            MessageBox.Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>Global settings of the controls.</summary>
    public static class UIStyles
    {
        public static bool MultiLanguageSupport { get; set; }

        public static CultureInfo CultureInfo { get; set; }

        /// <summary>When true, forms take GlobalFontName as their font family on load.</summary>
        public static bool GlobalFont { get; set; }

        public static string GlobalFontName { get; set; }
    }
}
