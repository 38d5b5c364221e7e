/*
 * Modal dialog that collects report settings: a group picked from a caller-supplied list plus
 * three free-text fields. Controls are laid out in code first, and their captions come from
 * LanguageManager afterwards. Generate requires a selected group, stores the trimmed inputs in
 * Configuration and closes with OK. Cancel closes with Cancel and leaves Configuration null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DORVOTIA.Services;
using Sunny.UI;

namespace DORVOTIA
{
    internal sealed class ReportConfigForm : UIForm
    {
        private readonly UIComboBox cbGroup = new UIComboBox();
        private readonly UITextBox txtTestObject = new UITextBox();
        private readonly UITextBox txtTestLocation = new UITextBox();
        private readonly UITextBox txtReporter = new UITextBox();
        private readonly UILabel lblGroup = new UILabel();
        private readonly UILabel lblTestObject = new UILabel();
        private readonly UILabel lblTestLocation = new UILabel();
        private readonly UILabel lblReporter = new UILabel();
        private readonly UIButton btnGenerate = new UIButton();
        private readonly UIButton btnCancel = new UIButton();

        public ReportConfigForm(IEnumerable<string> groups)
        {
            InitializeComponent();

            // A null list gives an empty combo box. Otherwise the first group is preselected.
            foreach (string group in groups ?? new string[0])
            {
                cbGroup.Items.Add(group);
            }

            if (cbGroup.Items.Count > 0)
            {
                cbGroup.SelectedIndex = 0;
            }

            ApplyLanguage();
        }

        /// <summary>
        /// Null until Generate succeeds, so callers should read it only after an OK result.
        /// </summary>
        public ReportConfiguration Configuration { get; private set; }

        /// <summary>
        /// Rows are 50 pixels apart from y=50, with labels 4 pixels lower than their inputs. The
        /// buttons sit right-aligned: Cancel at x=510-90-32=388 and Generate at 388-100-12=276,
        /// both at y=50+150+40=240. The final client height is 240+34+30=304, replacing the initial
        /// 310.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            ClientSize = new Size(510, 310);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ReportConfigForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = string.Empty;

            int top = 50;
            int rowGap = 50;
            int labelLeft = 32;
            int inputLeft = 168;
            int inputTopOffset = 4;

            ConfigureLabel(lblGroup, "lblGroup", labelLeft, top + inputTopOffset);
            ConfigureInput(cbGroup, "cbGroup", inputLeft, top);
            cbGroup.DropDownStyle = UIDropDownStyle.DropDownList;

            ConfigureLabel(lblTestObject, "lblTestObject", labelLeft, top + rowGap + inputTopOffset);
            ConfigureInput(txtTestObject, "txtTestObject", inputLeft, top + rowGap);

            ConfigureLabel(lblTestLocation, "lblTestLocation", labelLeft, top + rowGap * 2 + inputTopOffset);
            ConfigureInput(txtTestLocation, "txtTestLocation", inputLeft, top + rowGap * 2);

            ConfigureLabel(lblReporter, "lblReporter", labelLeft, top + rowGap * 3 + inputTopOffset);
            ConfigureInput(txtReporter, "txtReporter", inputLeft, top + rowGap * 3);

            int buttonTop = top + rowGap * 3 + 40;
            const int buttonHeight = 34;
            int buttonBottomMargin = 30;
            int formWidth = 510;
            int rightMargin = 32;
            int buttonSpacing = 12;
            int cancelButtonWidth = 90;
            int generateButtonWidth = 100;
            int cancelButtonLeft = formWidth - cancelButtonWidth - rightMargin;
            int generateButtonLeft = cancelButtonLeft - generateButtonWidth - buttonSpacing;

            btnGenerate.Name = "btnGenerate";
            btnGenerate.Size = new Size(generateButtonWidth, buttonHeight);
            btnGenerate.Location = new Point(generateButtonLeft, buttonTop);
            btnGenerate.Click += BtnGenerate_Click;

            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(cancelButtonWidth, buttonHeight);
            btnCancel.Location = new Point(cancelButtonLeft, buttonTop);
            btnCancel.DialogResult = DialogResult.Cancel;

            int formHeight = buttonTop + buttonHeight + buttonBottomMargin;
            ClientSize = new Size(formWidth, formHeight);

            AcceptButton = btnGenerate;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblGroup, lblTestObject, lblTestLocation, lblReporter, cbGroup, txtTestObject, txtTestLocation, txtReporter, btnGenerate, btnCancel });
            ResumeLayout(false);
        }

        /// <summary>
        /// The right-aligned 126-wide labels end at x=158, leaving 10 pixels before the inputs at
        /// x=168.
        /// </summary>
        private static void ConfigureLabel(UILabel label, string name, int left, int top)
        {
            label.Location = new Point(left, top);
            label.Name = name;
            label.Size = new Size(126, 28);
            label.TextAlign = ContentAlignment.MiddleRight;
        }

        private static void ConfigureInput(Control control, string name, int left, int top)
        {
            control.Location = new Point(left, top);
            control.Name = name;
            control.Size = new Size(310, 30);
        }

        private void ApplyLanguage()
        {
            LanguageManager.ApplyLanguageToForm(this);
            lblGroup.Text = LanguageManager.GetString("ReportConfigForm_GroupLabel");
            lblTestObject.Text = LanguageManager.GetString("ReportConfigForm_TestObjectLabel");
            lblTestLocation.Text = LanguageManager.GetString("ReportConfigForm_TestLocationLabel");
            lblReporter.Text = LanguageManager.GetString("ReportConfigForm_ReporterLabel");
            btnGenerate.Text = LanguageManager.GetString("ReportConfigForm_GenerateButton");
            btnCancel.Text = LanguageManager.GetString("ReportConfigForm_CancelButton");
        }

        private void BtnGenerate_Click(object sender, EventArgs e)
        {
            // The list is drop-down-only, so the group is null only when nothing is selected, for
            // example when no groups were supplied. The warning then keeps the dialog open.
            string group = cbGroup.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(group))
            {
                UIMessageBox.ShowWarning(LanguageManager.GetString("ReportConfigForm_GroupRequiredMessage"), false, 0);
                return;
            }

            Configuration = new ReportConfiguration
            {
                Group = group,
                TestObject = txtTestObject.Text.Trim(),
                TestLocation = txtTestLocation.Text.Trim(),
                Reporter = txtReporter.Text.Trim()
            };

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
