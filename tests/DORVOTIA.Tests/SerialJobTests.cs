using System.Linq;
using System.Windows.Forms;
using DORVOTIA.Communication;
using Xunit;

namespace DORVOTIA.Tests
{
    public class SerialJobTests
    {
        [Fact]
        public void Form1ShowsDeviceInfo()
        {
            using (var device = new Device("--mode 1"))
            {
                Ui.Run(() =>
                {
                    DeviceSession session;
                    Form form = App.ConnectAndOpen(out session);
                    Assert.IsType<Form1>(form);
                    Assert.Equal("DORVOTIA IR Tester", Ui.Field<Label>(form, "DeviceNameValue").Text);
                    Assert.Equal("25", Ui.Field<Label>(form, "LabelUsedValue").Text);
                });
            }
        }
    }
}
