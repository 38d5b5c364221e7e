/*
 * Keeps the application's display language as either Chinese or English, loading the stored choice
 * on first use and applying it to thread cultures, to the Sunny.UI global style settings and to
 * forms. SetLanguage normalizes a code, applies it through ApplyCulture and saves it to user
 * settings. GetString looks up resources with the current culture and returns the key in brackets
 * when nothing is found. ApplyLanguageToForm relies on that bracket marker to decide which titles
 * and texts to replace, then walks controls and tool strip items to swap the font family.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Sunny.UI;

namespace DORVOTIA
{
    public static class LanguageManager
    {
        private const string ChineseLanguageCode = "zh-CN";
        private const string EnglishLanguageCode = "en-US";

        /// <summary>
        /// Preferred font family; ApplyGlobalFont and GetAvailableTargetFontFamily both fall back
        /// to "SimSun" when it is not installed.
        /// </summary>
        public static readonly string TargetFontFamily = "Microsoft YaHei";
        /// <summary>
        /// Guards the code and culture fields together, so a reader never sees one updated without
        /// the other.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static readonly ResourceManager _resourceManager = new ResourceManager("DORVOTIA.Resources.Resources", typeof(LanguageManager).Assembly);
        private static CultureInfo _currentCulture;
        private static string _currentLanguageCode;

        static LanguageManager()
        {
            // A blank stored value starts in Chinese, and SetLanguage then writes the normalized
            // code back to the settings.
            var languageCode = Properties.Settings.Default.Language;
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                languageCode = ChineseLanguageCode;
            }

            SetLanguage(languageCode);
        }

        public static string CurrentLanguageCode
        {
            get { lock (SyncRoot) { return _currentLanguageCode; } }
        }

        public static CultureInfo CurrentCulture
        {
            get { lock (SyncRoot) { return _currentCulture; } }
        }

        /// <summary>
        /// Normalization only ever yields the two codes, so false here means Chinese.
        /// </summary>
        public static bool IsEnglish => string.Equals(CurrentLanguageCode, EnglishLanguageCode, StringComparison.OrdinalIgnoreCase);

        public static void Initialize()
        {
            // Reapplies the current culture to the calling thread and to UIStyles; touching the
            // class also runs the static constructor first.
            ApplyCulture(CurrentLanguageCode);
        }

        public static string GetString(string name)
        {
            try
            {
                var culture = CurrentCulture;
                // Both an absent key and a missing resource set produce "[name]", for example
                // "[Form1_Title]"; callers compare against that exact text, so a resource whose
                // value is itself the bracketed key counts as missing.
                return _resourceManager.GetString(name, culture) ?? $"[{name}]";
            }
            catch (MissingManifestResourceException)
            {
                return $"[{name}]";
            }
        }

        public static void SetLanguage(string languageCode)
        {
            var normalized = NormalizeLanguageCode(languageCode);
            ApplyCulture(normalized);

            try
            {
                // Writes only when the stored value differs, ignoring case, so repeated calls with
                // the same language leave the settings file untouched.
                if (!string.Equals(Properties.Settings.Default.Language, normalized, StringComparison.OrdinalIgnoreCase))
                {
                    Properties.Settings.Default.Language = normalized;
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception)
            {
                // Settings persistence is helpful, but language switching should still work without it.
            }
        }

        private static void ApplyCulture(string languageCode)
        {
            // Normalizing again lets ApplyCulture accept any raw code, not only one that
            // SetLanguage has already cleaned.
            var normalized = NormalizeLanguageCode(languageCode);
            var culture = new CultureInfo(normalized);

            lock (SyncRoot)
            {
                _currentLanguageCode = normalized;
                _currentCulture = culture;
            }

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // The Default properties also cover threads that have not set their own culture, not
            // just the calling thread.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            UIStyles.MultiLanguageSupport = true;
            UIStyles.CultureInfo = culture;
            ApplyGlobalFont();
        }

        private static void ApplyGlobalFont()
        {
            UIStyles.GlobalFont = true;
            UIStyles.GlobalFontName = TargetFontFamily;

            if (!IsFontInstalled(TargetFontFamily))
            {
                UIStyles.GlobalFontName = "SimSun";
            }
        }

        private static bool IsFontInstalled(string fontName)
        {
            if (string.IsNullOrWhiteSpace(fontName))
            {
                return false;
            }

            try
            {
                // Any failure while enumerating installed families is treated as "not installed",
                // which selects the fallback font.
                return System.Drawing.FontFamily.Families.Any(family =>
                    string.Equals(family.Name, fontName, StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return false;
            }
        }

        private static string NormalizeLanguageCode(string languageCode)
        {
            // Any code starting with "zh" maps to "zh-CN", so "zh-TW" becomes "zh-CN", while
            // "fr-FR", null or blank all become "en-US".
            if (string.IsNullOrWhiteSpace(languageCode) || !languageCode.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                return EnglishLanguageCode;
            }

            return ChineseLanguageCode;
        }

        private static string GetLanguageCode(CultureInfo culture)
        {
            // Same mapping as NormalizeLanguageCode, taken from a culture's name; a null culture
            // gives English.
            if (culture == null || !culture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                return EnglishLanguageCode;
            }

            return ChineseLanguageCode;
        }

        public static void ApplyLanguageToForm(Form form)
        {
            if (form == null)
                return;

            // 获取并设置主窗体Title
            var titleKey = ResolveFormTitle(form);
            if (!string.IsNullOrWhiteSpace(titleKey))
            {
                form.Text = titleKey;
            }

            // 递归更新控件Title和文本
            UpdateControlText(form);
            // Fonts are changed after the text pass. UpdateControlText also visits the form
            // itself, so a "_FormName_Text" resource would overwrite the title set above.
            UpdateControlFont(form);
        }

        private static void UpdateControlFont(Control control)
        {
            if (control == null)
            {
                return;
            }

            try
            {
                var font = control.Font;
                if (font != null)
                {
                    var targetFontFamily = GetAvailableTargetFontFamily();
                    // Only the family changes: a 9 pt bold font keeps its size, style, unit,
                    // charset and vertical flag.
                    control.Font = new Font(targetFontFamily, font.Size, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
                }
            }
            catch
            {
                // No-op: skip controls that fail to set font.
            }

            // Tool strip items are not in Controls, so their fonts are updated through a separate
            // walk of the item tree.
            if (control is MenuStrip menuStrip)
            {
                UpdateToolStripItemFonts(menuStrip.Items);
            }
            else if (control is StatusStrip statusStrip)
            {
                UpdateToolStripItemFonts(statusStrip.Items);
            }

            foreach (Control child in control.Controls)
            {
                UpdateControlFont(child);
            }
        }

        private static void UpdateToolStripItemFonts(ToolStripItemCollection items)
        {
            if (items == null)
            {
                return;
            }

            foreach (ToolStripItem item in items)
            {
                try
                {
                    var font = item.Font;
                    if (font != null)
                    {
                        var targetFontFamily = GetAvailableTargetFontFamily();
                        item.Font = new Font(targetFontFamily, font.Size, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
                    }
                }
                catch
                {
                    // No-op: skip items that fail to set font.
                }

                // Descends into every drop-down item's children, at any depth.
                if (item is ToolStripDropDownItem dropDownItem)
                {
                    UpdateToolStripItemFonts(dropDownItem.DropDownItems);
                }
            }
        }

        private static string GetAvailableTargetFontFamily()
        {
            if (!IsFontInstalled(TargetFontFamily))
            {
                return "SimSun";
            }

            return TargetFontFamily;
        }

        private static string ResolveFormTitle(Form form)
        {
            // 优先查找FormName + "_Title"
            var key = $"{form.Name}_Title";
            var title = GetString(key);
            if (title != $"[{key}]")
                return title;

            // fallback: Form1_Title
            title = GetString("Form1_Title");
            if (title != "[Form1_Title]")
                return title;

            // 如果都找不到，返回原Text
            return form.Text;
        }

        private static void UpdateControlText(Control control)
        {
            // TextBox/ComboBox/DataGridView通常不需要设置Text
            if (control is TextBox || control is ComboBox || control is DataGridView)
                return;

            // 格式：ParentName_ControlName_Text
            var key = $"{control.Parent?.Name}_{control.Name}_Text";
            var text = GetString(key);
            if (text != $"[{key}]")
                control.Text = text;

            // 菜单项支持
            if (control is MenuStrip menu)
            {
                UpdateMenuItemsText(menu.Items);
            }
            else if (control is StatusStrip status)
            {
                UpdateMenuItemsText(status.Items);
            }

            // 递归处理子控件（容器控件）
            foreach (Control child in control.Controls)
            {
                UpdateControlText(child);
            }
        }

        private static void UpdateMenuItemsText(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                // Top-level items have no OwnerItem, so their keys begin with an underscore, for
                // example "_fileMenu_Text", while a nested item uses "fileMenu_openItem_Text".
                var key = $"{item.OwnerItem?.Name}_{item.Name}_Text";
                var text = GetString(key);
                if (text != $"[{key}]")
                    item.Text = text;
                // Only ToolStripMenuItem drop-downs are followed here, whereas the font walk
                // follows any ToolStripDropDownItem.
                if (item is ToolStripMenuItem menuItem && menuItem.HasDropDownItems)
                {
                    UpdateMenuItemsText(menuItem.DropDownItems);
                }
            }
        }
    }
}
