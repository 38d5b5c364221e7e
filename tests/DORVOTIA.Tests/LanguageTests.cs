/*
 * Switches the app's language and checks three kinds of text against it: the connect window's
 * caption and named controls, the report labels, and the raw resource set of that language.
 * Because every string resource must be present in that set, a key missing from either language
 * fails here.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using DORVOTIA.Communication;
using DORVOTIA.Services;
using Xunit;

namespace DORVOTIA.Tests
{
    /// <summary>The language job's resources: every text in both languages, as the windows and the report take them.</summary>
    public class LanguageTests
    {
        [Theory]
        [InlineData("en-US", new[] { "Connect Device", "Connect", "Refresh", "Cancel", "Port:" }, "Battery Internal Resistance Test Report")]
        [InlineData("zh-CN", new[] { "连接设备", "连接", "刷新", "取消", "串口:" }, "电池内阻测试报告")]
        public void TextsComeFromTheResourcesOfTheLanguage(string language, string[] connectFormTexts, string reportTitle)
        {
            Ui.Run(() =>
            {
                LanguageManager.SetLanguage(language);
                using (var connectForm = new ConnectForm(new DeviceSession()))
                {
                    // The window is built after the switch, so its texts show whether the new
                    // language is taken at construction; the caption comes first, then the four
                    // controls in the order of the expected array.
                    Assert.Equal(connectFormTexts, new[] { connectForm.Text }
                        .Concat(new[] { "btnConnect", "btnRefresh", "btnCancel", "lblPort" }.Select(name => Ui.Field<System.Windows.Forms.Control>(connectForm, name).Text)));
                }

                ReportLabels labels = ReportLabels.Current();
                Assert.Equal(reportTitle, labels.Title);
                Assert.DoesNotContain(typeof(ReportLabels).GetProperties(), property => ((string)property.GetValue(labels, null)).StartsWith("["));
                // With tryParents false, a key found only through a parent culture counts as
                // missing.
                ResourceSet own = Resources.Resources.ResourceManager.GetResourceSet(
                    language == "zh-CN" ? new CultureInfo(language) : CultureInfo.InvariantCulture, true, false);
                Assert.All(typeof(Resources.Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(property => property.PropertyType == typeof(string)),
                    property => Assert.NotNull(own.GetString(property.Name)));
            });
        }
    }
}
