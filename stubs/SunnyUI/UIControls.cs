// Stand-in for SunnyUI (Sunny.UI): the plain controls, each a Windows Forms control with only the
// members that DORVOTIA calls. Not SunnyUI's own code.
using System.Drawing;
using System.Windows.Forms;

namespace Sunny.UI
{
    public enum UIDropDownStyle
    {
        DropDown,
        DropDownList
    }

    /// <summary>A panel that draws its Text, aligned by TextAlignment, unless ShowText is false.</summary>
    public class UIPanel : Panel
    {
        private bool showText = true;

        public UIPanel()
        {
            TextAlignment = ContentAlignment.MiddleCenter;
            ResizeRedraw = true;
        }

        public ContentAlignment TextAlignment { get; set; }

        public bool ShowText
        {
            get { return showText; }
            set { showText = value; Invalidate(); }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        /// <summary>Where the Text is drawn.</summary>
        protected virtual Rectangle TextRectangle
        {
            get { return ClientRectangle; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ShowText && !string.IsNullOrEmpty(Text))
            {
                TextRenderer.DrawText(e.Graphics, Text, Font, TextRectangle, ForeColor, ToTextFormat(TextAlignment));
            }
        }

        private static TextFormatFlags ToTextFormat(ContentAlignment alignment)
        {
            int value = (int)alignment;
            TextFormatFlags flags = (value & 0x007) != 0 ? TextFormatFlags.Top
                : (value & 0x070) != 0 ? TextFormatFlags.VerticalCenter : TextFormatFlags.Bottom;
            if ((value & 0x444) != 0)
            {
                return flags | TextFormatFlags.Right;
            }

            return (value & 0x222) != 0 ? flags | TextFormatFlags.HorizontalCenter : flags | TextFormatFlags.Left;
        }
    }

    /// <summary>A panel whose Text is a title drawn in the band above its top padding.</summary>
    public class UITitlePanel : UIPanel
    {
        protected override Rectangle TextRectangle
        {
            get { return new Rectangle(0, 0, Width, Padding.Top); }
        }
    }

    public class UILabel : Label
    {
    }

    /// <summary>A flat button that draws its Text centred, white on blue (grey when disabled).</summary>
    public class UIButton : Button
    {
        public Font TipsFont { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Brush brush = new SolidBrush(Enabled ? Color.FromArgb(80, 160, 255) : Color.FromArgb(173, 178, 181)))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }

            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
        }
    }

    public class UISymbolButton : UIButton
    {
        /// <summary>Code of the icon of the button.</summary>
        public int Symbol { get; set; }
    }

    public class UITextBox : TextBox
    {
    }

    public class UIComboBox : ComboBox
    {
        public new UIDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? UIDropDownStyle.DropDownList : UIDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == UIDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        public ContentAlignment TextAlignment { get; set; }

        public string Watermark { get; set; }
    }

    public class UIRadioButton : RadioButton
    {
        public int GroupIndex { get; set; }
    }

    public class UIDataGridView : DataGridView
    {
        public UIDataGridView()
        {
            AllowUserToAddRows = false;
        }

        /// <summary>Index of the selected row, -1 for none.</summary>
        public int SelectedIndex
        {
            get { return SelectedRows.Count > 0 ? SelectedRows[0].Index : -1; }
            set
            {
                ClearSelection();
                if (value >= 0 && value < Rows.Count)
                {
                    Rows[value].Selected = true;
                }
            }
        }

        /// <summary>Back colour of every other row.</summary>
        public Color StripeOddColor
        {
            get { return AlternatingRowsDefaultCellStyle.BackColor; }
            set { AlternatingRowsDefaultCellStyle.BackColor = value; }
        }
    }

    public class UISplitContainer : SplitContainer
    {
    }
}
