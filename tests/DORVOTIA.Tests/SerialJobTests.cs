/*
 * Drives whole serial jobs end to end. Each test starts a Device with command-line style options,
 * connects through the program's own connect window, then clicks controls on the main window. It
 * then checks grids, labels, the RecordStore and the packets in Device.Received. OnWindow holds
 * the setup shared by most tests, and ReadAll clicks a read button and waits for the receive-over
 * message, so the assertions after it see the full record list.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DORVOTIA.Communication;
using Sunny.UI;
using Xunit;

namespace DORVOTIA.Tests
{
    /// <summary>The jobs that run over the serial line, through the program's own windows and the device stand-in.</summary>
    public class SerialJobTests
    {
        /// <summary>
        /// Header texts of the eight columns in Chinese, the language the connect sets first.
        /// </summary>
        private static readonly string[] ChineseHead = { "组号", "列表号", "时间", "内阻", "电压", "温度", "比较器", "评估" };

        [Theory]
        [InlineData(1, typeof(Form1), new[] { "DeviceNameValue", "DeviceVersionValue" })]
        [InlineData(2, typeof(MainSunnyForm), new[] { "LabelDeviceNameValue", "LabelDeviceVersionValue" })]
        [InlineData(3, typeof(Form1), new[] { "DeviceNameValue", "DeviceVersionValue" })]
        public void ConnectOpensTheWindowOfTheModeWithTheDeviceInfo(int mode, Type window, string[] nameAndVersion)
        {
            OnWindow("--mode " + mode, (device, session, form) =>
            {
                Assert.IsType(window, form);
                // Connecting first sets the device to Chinese, then requests its info.
                Assert.StartsWith("{\"PkgID\":9,\"Language\":\"CH\"}", device.Received[0]);
                Assert.StartsWith("{\"PkgID\":0,\"Time\":", device.Received[1]);
                // Only mode 3 shows the unsupported-mode notice, and it still opens Form1.
                string notice = string.Format(CultureInfo.CurrentCulture, LanguageManager.GetString("Message_UnsupportedMode"), mode);
                Assert.Equal(mode == 3, Ui.Messages.Contains(notice));
                // The last three labels are used, remaining and total counts: 25 plus 475 make
                // 500.
                Assert.Equal(
                    new[] { "DORVOTIA IR Tester", "V2.1.0", "25", "475", "500" },
                    nameAndVersion.Concat(new[] { "LabelUsedValue", "LabelRemainValue", "LabelTotalValue" }).Select(name => Ui.Field<Control>(form, name).Text));
            });
        }

        [Fact]
        public void ConnectWithoutAPortPickedShowsANotice()
        {
            using (new Device())
            {
                Ui.Run(() =>
                {
                    var session = new DeviceSession();
                    // The false argument leaves no port picked, so the connect must stop at a
                    // notice and leave the session closed.
                    App.ClickConnect(session, false);
                    Ui.WaitFor(() => Ui.Messages.Contains(LanguageManager.GetString("Error_NoSelectPort")));
                    Assert.False(session.IsOpen);
                });
            }
        }

        [Fact]
        public void ConnectToAPortThatNeverAnswersTimesOut()
        {
            using (var device = new Device("--silent"))
            {
                Ui.Run(() =>
                {
                    var session = new DeviceSession();
                    ConnectForm connectForm = App.ClickConnect(session);

                    // The silent device never answers; the timeout notice may take up to the 8000
                    // ms allowed, the dialog stays open, its status shows the info timeout, and
                    // the last packet sent is the info request.
                    Ui.WaitFor(() => Ui.Messages.Contains(LanguageManager.GetString("Message_conAndTimeout")), 8000);
                    Assert.False(session.IsOpen);
                    Assert.Equal(DialogResult.None, connectForm.DialogResult);
                    Assert.Equal(LanguageManager.GetString("Message_DeviceInfotimeOut"), Ui.Field<Label>(connectForm, "lblStatus").Text);
                    Assert.StartsWith("{\"PkgID\":0,", device.Received.Last());
                });
            }
        }

        [Fact]
        public void ConnectEndsAtACommunicationErrorWithOneMessage()
        {
            using (new Device("--bad-frame 1"))
            {
                Ui.Run(() =>
                {
                    var session = new DeviceSession();
                    ConnectForm connectForm = App.ClickConnect(session);

                    // After the first message the test goes on for a further 5500 ms and still
                    // expects only that one; the dialog stays open and its status shows the
                    // communication error.
                    Ui.WaitFor(() => Ui.Messages.Count > 0);
                    Ui.Pump(5500);
                    Assert.Single(Ui.Messages);
                    Assert.False(session.IsOpen);
                    Assert.Equal(DialogResult.None, connectForm.DialogResult);
                    Assert.Equal(LanguageManager.GetString("Message_CommErr"), Ui.Field<Label>(connectForm, "lblStatus").Text);
                });
            }
        }

        [Fact]
        public void Form1ReadsAllRecordsTenAPageAndPages()
        {
            OnWindow("--mode 1", (device, session, form) =>
            {
                DataGridView grid = Ui.Field<DataGridView>(form, "dataGridView1");
                Label page = Ui.Field<Label>(form, "PageValue");

                // The device holds 25 records; at ten to a page that makes three pages, and the
                // first page fills all ten grid rows.
                ReadAll(form, "ButtonAllData");
                Assert.Contains("{\"PkgID\":2}", device.Received);
                Assert.Equal(ChineseHead, grid.Columns.Cast<DataGridViewColumn>().Select(column => column.HeaderText));
                Assert.Equal(10, grid.Rows.Count);
                Assert.Equal("1/3", page.Text);
                // Values are shown with their units, as the device sent them.
                Assert.Equal(new[] { "A", "1", "2026-12-01 09:00:00", "16.48mΩ", "3.675V", "26.3℃", "OK", "PASS" }, RowTexts(grid, 0));

                Ui.Click(form, "ButtonNext");
                Assert.Equal("2/3", page.Text);
                Assert.Equal("11", RowTexts(grid, 0)[1]);
                Ui.Click(form, "ButtonEnd");
                Assert.Equal("3/3", page.Text);
                // The last page holds records 21 to 25 in rows 0 to 4; row 5 exists but is empty.
                Assert.Equal("25", RowTexts(grid, 4)[1]);
                Assert.Equal(string.Empty, RowTexts(grid, 5)[1]);
                Ui.Click(form, "ButtonPre");
                Assert.Equal("2/3", page.Text);
                Ui.Click(form, "ButtonHome");
                Assert.Equal("1/3", page.Text);
                Assert.Equal("1", RowTexts(grid, 0)[1]);
            });
        }

        [Fact]
        public void ReadAllKeepsTheRecordsThatFollowAMalformedFrame()
        {
            OnWindow("--mode 1 --bad-frame 3", (device, session, form) =>
            {
                ReadAll(form, "ButtonAllData");
                // One frame is malformed, yet all 25 records are stored, and two messages appear
                // in all.
                Assert.Equal(2, Ui.Messages.Count);
                Assert.Equal(25, session.RecordStore.Count);
            });
        }

        [Fact]
        public void ReadAllWithoutATableHeadTakesTheColumnsFromTheRecord()
        {
            OnWindow("--mode 1 --no-head", (device, session, form) =>
            {
                DataGridView grid = Ui.Field<DataGridView>(form, "dataGridView1");

                ReadAll(form, "ButtonAllData");
                // With no head from the device, the columns take the record's own keys 1 to 8 and
                // the head is marked as inferred; values still land in their columns.
                Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7", "8" }, grid.Columns.Cast<DataGridViewColumn>().Select(column => column.HeaderText));
                Assert.True(session.RecordStore.IsTableHeadInferred);
                Assert.Equal(10, grid.Rows.Count);
                Assert.Equal("16.48mΩ", RowTexts(grid, 0)[3]);
            });
        }

        [Fact]
        public void RefreshClearsTheTableAndAsksForTheDeviceInfo()
        {
            OnWindow("--mode 1", (device, session, form) =>
            {
                DataGridView grid = Ui.Field<DataGridView>(form, "dataGridView1");
                ReadAll(form, "ButtonAllData");

                // Refresh empties the table at once; the wait then needs a second info request and
                // the eight columns back, and the grid must still have no rows, so no records are
                // re-read.
                Ui.Click(form, "ButtonRefresh");
                Assert.Equal(0, grid.Rows.Count);
                Assert.False(session.RecordStore.HasRecords);
                Ui.WaitFor(() => device.Received.Count(packet => packet.StartsWith("{\"PkgID\":0,")) == 2 && grid.Columns.Count == 8);
                Assert.Equal(0, grid.Rows.Count);
            });
        }

        [Fact]
        public void ClearAsksThenClearsTheDeviceAndResetsTheView()
        {
            OnWindow("--mode 2", (device, session, form) =>
            {
                DataGridView grid = Ui.Field<DataGridView>(form, "dgvRecords");
                ReadAll(form, "btnReadAll");
                Assert.Equal("A", RowTexts(grid, 0)[0]);

                // The first clear is declined after its confirmation appears and the second is
                // accepted; the device must get exactly one clear packet, and the used count must
                // drop to 0.
                Ui.Answer = DialogResult.No;
                Ui.Click(form, "btnClear");
                Ui.WaitFor(() => Ui.Messages.Contains(LanguageManager.GetString("Clear_AllRecord_Confirm_Message")));
                Ui.Answer = DialogResult.Yes;
                Ui.Click(form, "btnClear");

                Ui.WaitFor(() => Ui.Messages.Contains(LanguageManager.GetString("Message_ClearOk")));
                Assert.Single(device.Received, packet => packet == "{\"PkgID\":5}");
                Assert.Equal(0, grid.Rows.Count);
                Assert.False(session.RecordStore.HasRecords);
                Ui.WaitFor(() => Ui.Field<Control>(form, "LabelUsedValue").Text == "0");
            });
        }

        [Theory]
        [InlineData(1, "LanguageLabel", "ButtonAllData", "Get Data")]
        [InlineData(2, "btnLangSwitch", "btnReadAll", "Read All")]
        public void LanguageSwitchChangesTheTextsTellsTheDeviceAndIsSaved(int mode, string switchControl, string textControl, string englishText)
        {
            OnWindow("--mode " + mode, (device, session, form) =>
            {
                Control text = Ui.Field<Control>(form, textControl);
                string chineseText = text.Text;

                // The text changes at once and the setting is saved; the device then gets EN and a
                // second info request.
                Ui.Click(form, switchControl);
                Assert.Equal(englishText, text.Text);
                Assert.Equal("en-US", Properties.Settings.Default.Language);
                Ui.WaitFor(() => device.Received.Count(packet => packet.StartsWith("{\"PkgID\":0,")) == 2);
                Assert.Contains("{\"PkgID\":9,\"Language\":\"EN\"}", device.Received);

                Ui.Click(form, switchControl);
                Assert.Equal(chineseText, text.Text);
                Assert.Equal("zh-CN", Properties.Settings.Default.Language);
                // Switching back must end with CH as the last packet sent.
                Ui.WaitFor(() => device.Received.Last() == "{\"PkgID\":9,\"Language\":\"CH\"}");
            });
        }

        [Fact]
        public void MainSunnyFormFiltersByGroupAndChartsTheChosenMetric()
        {
            OnWindow("--mode 2 --chart-param V", (device, session, form) =>
            {
                DataGridView grid = Ui.Field<DataGridView>(form, "dgvRecords");
                RawValueBarChart chart = Ui.Field<RawValueBarChart>(form, "barChartData");
                // The chart option V selects the voltage metric from the start.
                Assert.True(Ui.Field<RadioButton>(form, "rbMetricVoltage").Checked);

                ReadAll(form, "btnReadAll");
                // Chart labels are the raw texts of the shown page, ten on the first page; the
                // tenth bar is red.
                Assert.Equal("3.675V", ChartLabels(chart)[0]);
                Assert.Equal(10, ChartLabels(chart).Length);
                Assert.Equal(System.Drawing.Color.Red, chart.Option.Series[0].Colors[9]);

                ((Button)Ui.Field<Control>(form, "pagerRecords").Controls.Find("b16", true)[0]).PerformClick();
                // The pager button moves to page two, whose first row is record 11, and the chart
                // follows it.
                Assert.Equal("11", RowTexts(grid, 0)[1]);
                Assert.Equal("3.786V", ChartLabels(chart)[0]);

                UIComboBox groups = Ui.Field<UIComboBox>(form, "cbGroupFilter");
                // Picking group B leaves eight B rows with the remaining rows blank, and the chart
                // shows eight bars.
                groups.SelectedIndex = groups.Items.Cast<object>().Select(item => item.ToString()).ToList().IndexOf("B");
                Assert.Equal(8, Enumerable.Range(0, grid.Rows.Count).Count(row => RowTexts(grid, row)[0] == "B"));
                Assert.Equal(new[] { "B" }, Enumerable.Range(0, grid.Rows.Count).Select(row => RowTexts(grid, row)[0]).Where(group => group != string.Empty).Distinct());
                Assert.Equal(8, ChartLabels(chart).Length);

                // Changing the metric redraws the chart from resistance texts, with no new read.
                Ui.Field<RadioButton>(form, "rbMetricResistance").Checked = true;
                Assert.Equal("26.32mΩ", ChartLabels(chart)[0]);
            });
        }

        [Fact]
        public void HeartbeatReachesTheDeviceEveryFiveSeconds()
        {
            OnWindow("--mode 1", (device, session, form) =>
            {
                // No heartbeat is sent right after connecting; one must arrive within 6000 ms.
                Assert.DoesNotContain("{\"PkgID\":8}", device.Received);
                Ui.WaitFor(() => device.HasReceived("{\"PkgID\":8}"), 6000);
            });
        }

        [Fact]
        public void AnotherBaudRateClosesThePortAndAsksToReconnect()
        {
            OnWindow("--mode 1 --baud 9600", (device, session, form) =>
            {
                // A device on another baud rate gets the window and port closed before the job
                // runs, with a notice.
                Assert.True(form.IsDisposed);
                Assert.False(session.IsOpen);
                Assert.Contains(LanguageManager.GetString("Message_BaudRateChange"), Ui.Messages);
            });
        }

        [Theory]
        [InlineData(1, "ButtonDisCon")]
        [InlineData(2, "btnDisconnect")]
        public void DisconnectClosesThePortAndTheWindow(int mode, string button)
        {
            OnWindow("--mode " + mode, (device, session, form) =>
            {
                Assert.True(session.IsOpen);
                Ui.Click(form, button);
                Assert.False(session.IsOpen);
                Assert.True(form.IsDisposed);
                // Reads the private ApplicationExit event field; the closed window must not stay
                // subscribed, since a handler on that static event would keep the form reachable.
                var exitHandlers = (EventHandler)typeof(Application).GetField("ApplicationExit", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Assert.True(exitHandlers == null || exitHandlers.GetInvocationList().All(handler => handler.Target != form));
            });
        }

        /// <summary>Connects to a new device stand-in through the program's windows and runs the job on the main window.</summary>
        private static void OnWindow(string deviceOptions, Action<Device, DeviceSession, Form> job)
        {
            // The job gets the open session and main window from App.ConnectAndOpen, and the
            // device is disposed when the using block ends.
            using (var device = new Device(deviceOptions))
            {
                Ui.Run(() =>
                {
                    DeviceSession session;
                    Form form = App.ConnectAndOpen(out session);
                    job(device, session, form);
                });
            }
        }

        private static void ReadAll(Form form, string button)
        {
            Ui.Click(form, button);
            // Waiting for the receive-over message lets the caller see every record.
            Ui.WaitFor(() => Ui.Messages.Contains(LanguageManager.GetString("Message_ReceiveOver")));
        }

        private static string[] RowTexts(DataGridView grid, int row)
        {
            // Convert.ToString turns a null cell value into an empty string, which the empty-row
            // checks rely on.
            return grid.Rows[row].Cells.Cast<DataGridViewCell>().Select(cell => Convert.ToString(cell.Value)).ToArray();
        }

        private static string[] ChartLabels(RawValueBarChart chart)
        {
            // Reads the chart's private label list, the raw value texts it draws.
            return Ui.Field<System.Collections.Generic.List<string>>(chart, "rawValueLabels").ToArray();
        }
    }
}
