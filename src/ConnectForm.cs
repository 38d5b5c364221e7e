/*
 * Lets the user pick a serial port and baud rate, opens the shared DeviceSession on it, and closes
 * with OK once the device answers the handshake. The port scan runs on a worker thread. It merges
 * SerialPort.GetPortNames with WMI Plug and Play captions into "COMn - description" entries sorted
 * by port number. Connect opens the session, sends a language code, then starts two timers: one
 * requests the device config after 200 ms, the other closes the session if no reply comes within 5
 * s. Session events are queued onto the UI thread, where a packet with PkgID 1 records the mode,
 * applies the handshake, starts the heartbeat and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using DORVOTIA.Communication;
using DORVOTIA.Protocol;
using Newtonsoft.Json.Linq;

namespace DORVOTIA
{
    /// <summary>连接设备窗口：枚举 COM 口、选择波特率、打开串口并握手。</summary>
    internal sealed class ConnectForm : Form
    {
        /// <summary>
        /// Captures the "COMn" inside parentheses of a PnP caption such as "USB Serial Device
        /// (COM3)"; group 1 is "COM3". Used both to extract the port name and to strip it from the
        /// description.
        /// </summary>
        private static readonly Regex ComPortRegex = new Regex(
            @"\((COM\d+)\)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Passed in by the caller and not disposed here; the form only subscribes to its events
        /// and closes it when an attempt fails.
        /// </summary>
        private readonly DeviceSession session;

        private System.Windows.Forms.ComboBox cbPort;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblBaudRate;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ComboBox cbBaudRate;
        private System.Windows.Forms.Timer requestInfoTimer;
        private System.Windows.Forms.Timer connectTimeoutTimer;
        /// <summary>
        /// Language code recorded whenever the language is applied; BtnConnect_Click sends "CH" for
        /// "zh-CN" and "EN" for any other code.
        /// </summary>
        private string defaultLanguage;
        /// <summary>
        /// Re-entrancy guard, so a Refresh click during the scan started by Load returns at once
        /// instead of running a second scan.
        /// </summary>
        private bool isScanningPorts;

        public ConnectForm(DeviceSession session)
        {
            // InitializeComponent must run before WireEvents, which subscribes to Click on the
            // buttons it creates.
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            InitializeComponent();
            InitializeLanguage();
            WireEvents();
        }

        /// <summary>
        /// Mode reported by the device, read by the caller after OK: reset to 0 at each connect
        /// attempt, then taken from the packet's "Mode" field, or 1 when the field is absent.
        /// </summary>
        public int SelectedMode { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the session first, so packets or errors raised later on the
                // caller's session no longer reach this form.
                UnwireEvents();
                if (requestInfoTimer != null) { requestInfoTimer.Dispose(); requestInfoTimer = null; }
                if (connectTimeoutTimer != null) { connectTimeoutTimer.Dispose(); connectTimeoutTimer = null; }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The baud list holds five fixed rates and preselects DeviceSession.DefaultBaudRate by its
        /// string form; if that value is not in the list, nothing is selected and
        /// GetSelectedBaudRate falls back to the default.
        /// </summary>
        private void InitializeComponent()
        {
            cbPort = new ComboBox();
            btnRefresh = new Button();
            btnConnect = new Button();
            btnCancel = new Button();
            lblPort = new Label();
            lblStatus = new Label();
            lblBaudRate = new Label();
            cbBaudRate = new ComboBox();
            SuspendLayout();

            lblPort.AutoSize = true;
            lblPort.Location = new System.Drawing.Point(24, 27);
            lblPort.Name = "lblPort";
            lblPort.Size = new System.Drawing.Size(41, 12);
            lblPort.Text = "串口:";

            cbPort.DropDownStyle = ComboBoxStyle.DropDownList;
            cbPort.FormattingEnabled = true;
            cbPort.Location = new System.Drawing.Point(80, 23);
            cbPort.Name = "cbPort";
            cbPort.Size = new System.Drawing.Size(168, 20);

            btnRefresh.Location = new System.Drawing.Point(260, 21);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new System.Drawing.Size(75, 24);
            btnRefresh.Text = "刷新";
            btnRefresh.UseVisualStyleBackColor = true;

            lblBaudRate.AutoSize = true;
            lblBaudRate.Location = new System.Drawing.Point(24, 62);
            lblBaudRate.Name = "lblBaudRate";
            lblBaudRate.Size = new System.Drawing.Size(53, 12);
            lblBaudRate.Text = "波特率:";

            cbBaudRate.DropDownStyle = ComboBoxStyle.DropDownList;
            cbBaudRate.FormattingEnabled = true;
            cbBaudRate.Location = new System.Drawing.Point(80, 58);
            cbBaudRate.Name = "cbBaudRate";
            cbBaudRate.Size = new System.Drawing.Size(168, 20);
            cbBaudRate.Items.AddRange(new object[]
            {
                "9600",
                "19200",
                "38400",
                "57600",
                "115200"
            });
            cbBaudRate.SelectedItem = DeviceSession.DefaultBaudRate.ToString();

            lblStatus.AutoSize = true;
            lblStatus.Location = new System.Drawing.Point(24, 96);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(89, 12);
            lblStatus.Text = LanguageManager.GetString("Error_NoSelectPort");

            btnConnect.Location = new System.Drawing.Point(94, 134);
            btnConnect.Name = "btnConnect";
            btnConnect.Size = new System.Drawing.Size(86, 28);
            btnConnect.Text = "连接";
            btnConnect.UseVisualStyleBackColor = true;

            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(201, 134);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(86, 28);
            btnCancel.Text = "取消";
            btnCancel.UseVisualStyleBackColor = true;

            AcceptButton = btnConnect;
            CancelButton = btnCancel;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(360, 184);
            Controls.Add(btnCancel);
            Controls.Add(btnConnect);
            Controls.Add(lblStatus);
            Controls.Add(cbBaudRate);
            Controls.Add(lblBaudRate);
            Controls.Add(btnRefresh);
            Controls.Add(cbPort);
            Controls.Add(lblPort);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConnectForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "窗口";
            ResumeLayout(false);
            PerformLayout();
        }

        private void InitializeLanguage()
        {
            ApplyCurrentLanguage();
        }

        /// <summary>
        /// Called at construction and each time the form becomes visible, so a reused dialog picks
        /// up a language change made while it was hidden.
        /// </summary>
        private void ApplyCurrentLanguage()
        {
            defaultLanguage = LanguageManager.CurrentLanguageCode;
            LanguageManager.ApplyLanguageToForm(this);
        }

        private void WireEvents()
        {
            Load += ConnectForm_Load;
            VisibleChanged += ConnectForm_VisibleChanged;
            btnRefresh.Click += BtnRefresh_Click;
            btnConnect.Click += BtnConnect_Click;

            session.PacketReceived += Session_PacketReceived;
            session.CommunicationError += Session_CommunicationError;
        }

        private void UnwireEvents()
        {
            Load -= ConnectForm_Load;
            VisibleChanged -= ConnectForm_VisibleChanged;
            btnRefresh.Click -= BtnRefresh_Click;
            btnConnect.Click -= BtnConnect_Click;

            session.PacketReceived -= Session_PacketReceived;
            session.CommunicationError -= Session_CommunicationError;
        }

        /// <summary>
        /// Exceptions from the scan are caught inside RefreshPortListAsync, so nothing escapes this
        /// async void handler.
        /// </summary>
        private async void ConnectForm_Load(object sender, EventArgs e)
        {
            LanguageManager.ApplyLanguageToForm(this);
            await RefreshPortListAsync();
        }

        private void ConnectForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                ApplyCurrentLanguage();
            }
        }

        /// <summary>
        /// DataSource is cleared before DisplayMember and ValueMember are set, so the new binding
        /// uses them. ValueMember PortName makes SelectedValue the bare "COMn" that
        /// BtnConnect_Click reads.
        /// </summary>
        private async Task RefreshPortListAsync()
        {
            if (isScanningPorts)
            {
                return;
            }

            isScanningPorts = true;
            btnRefresh.Enabled = false;
            btnConnect.Enabled = false;
            cbPort.Enabled = false;
            SetStatus(LanguageManager.GetString("ConnectForm_ScanningPorts"));

            try
            {
                var ports = await GetPortInfosAsync();
                // The form may have closed during the await; controls are left untouched then, and
                // the finally block still clears the flag.
                if (IsDisposed || Disposing) return;

                cbPort.DataSource = null;
                cbPort.DisplayMember = nameof(PortInfo.DisplayName);
                cbPort.ValueMember = nameof(PortInfo.PortName);
                cbPort.DataSource = ports;
                UpdatePortDropDownWidth(ports);

                if (ports.Count > 0)
                {
                    cbPort.SelectedIndex = 0;
                    SetStatus(LanguageManager.GetString("Error_NoSelectPort"));
                }
                else
                {
                    SetStatus(LanguageManager.GetString("Error_NoPort"));
                }
            }
            catch (Exception ex)
            {
                if (!IsDisposed && !Disposing)
                {
                    SetStatus(LanguageManager.GetString("Message_GetPortErr"));
                    MessageBox.Show(
                        ex.Message,
                        LanguageManager.GetString("Message_GetPortErr"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
            finally
            {
                isScanningPorts = false;
                if (!IsDisposed && !Disposing)
                {
                    btnRefresh.Enabled = true;
                    cbPort.Enabled = true;
                    // Connect is enabled only when at least one port is listed.
                    btnConnect.Enabled = cbPort.Items.Count > 0;
                }
            }
        }

        private async void BtnRefresh_Click(object sender, EventArgs e)
        {
            await RefreshPortListAsync();
        }

        /// <summary>
        /// Only starts an attempt. The outcome arrives later through Session_PacketReceived,
        /// Session_CommunicationError or the timeout tick, each of which re-enables or closes the
        /// form.
        /// </summary>
        private void BtnConnect_Click(object sender, EventArgs e)
        {
            var portName = cbPort.SelectedValue as string;
            if (string.IsNullOrWhiteSpace(portName))
            {
                MessageBox.Show(
                    LanguageManager.GetString("Error_NoSelectPort"),
                    LanguageManager.GetString("Message_Notice"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            try
            {
                SetBusy(true, LanguageManager.GetString("Message_connecting"));
                // Cleared so a mode from an earlier attempt does not carry over.
                SelectedMode = 0;
                session.Open(portName, GetSelectedBaudRate());
                session.SendLanguage(defaultLanguage == "zh-CN" ? "CH" : "EN");
                // Both timers start together: the request goes out at 200 ms and the timeout fires
                // at 5000 ms, so the device has about 4.8 s to answer after the request.
                StartRequestInfoTimer();
                StartConnectTimeoutTimer();
            }
            catch (Exception ex)
            {
                SetBusy(false, LanguageManager.GetString("Message_connectErr"));
                MessageBox.Show(
                    ex.Message,
                    LanguageManager.GetString("Message_connectErr"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>延时 200ms 后请求设备配置。</summary>
        private void StartRequestInfoTimer()
        {
            // Disposing the previous timer keeps an earlier attempt's timer and handler from
            // firing alongside the new one.
            requestInfoTimer?.Dispose();
            requestInfoTimer = new System.Windows.Forms.Timer { Interval = 200 };
            requestInfoTimer.Tick += (s, e) =>
            {
                // Stopping on the first tick makes this a one-shot delay.
                requestInfoTimer.Stop();
                session.RequestDeviceConfig();
                SetStatus(LanguageManager.GetString("Message_waitToResponse"));
            };
            requestInfoTimer.Start();
        }

        private void StartConnectTimeoutTimer()
        {
            connectTimeoutTimer?.Dispose();
            connectTimeoutTimer = new System.Windows.Forms.Timer { Interval = 5000 };
            connectTimeoutTimer.Tick += (s, e) =>
            {
                connectTimeoutTimer.Stop();
                // After a timeout the session is closed and the controls are re-enabled so the
                // user can retry.
                session.Close();
                SetBusy(false, LanguageManager.GetString("Message_DeviceInfotimeOut"));
                MessageBox.Show(
                    LanguageManager.GetString("Message_conAndTimeout"),
                    LanguageManager.GetString("Message_ConnectTimeOut"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            };
            connectTimeoutTimer.Start();
        }

        private void StopConnectTimers()
        {
            // Only stops the timers; they are disposed on the next attempt or in Dispose.
            if (requestInfoTimer != null) requestInfoTimer.Stop();
            if (connectTimeoutTimer != null) connectTimeoutTimer.Stop();
        }

        private void Session_PacketReceived(object sender, DevicePacketEventArgs e)
        {
            // Session events may be raised off the UI thread, so all handling is queued onto it.
            PostToUi(() =>
            {
                var msg = e.Packet;
                // A missing PkgID casts to null and fails the test. Packets arriving after the
                // session was closed, for example by the timeout, are ignored.
                if ((int?)msg["PkgID"] != 1 || !session.IsOpen)
                {
                    return;
                }

                var modeToken = msg["Mode"];
                // For example {"PkgID":1} gives 1, and {"PkgID":1,"Mode":2} gives 2.
                SelectedMode = modeToken != null ? (int)modeToken : 1;
                var info = msg.ToObject<DeviceInfoPacket>();
                session.ApplyHandshake(SelectedMode, info?.ChartParam);
                // The timers are stopped before the heartbeat starts, so a late timeout tick
                // cannot close the session that just completed its handshake.
                StopConnectTimers();
                session.StartHeartbeat();
                DialogResult = DialogResult.OK;
                Close();
            });
        }

        /// <summary>
        /// Any communication error ends the attempt: timers stopped, session closed and controls
        /// re-enabled.
        /// </summary>
        private void Session_CommunicationError(object sender, DeviceSessionErrorEventArgs e)
        {
            PostToUi(() =>
            {
                StopConnectTimers();
                session.Close();
                SetBusy(false, LanguageManager.GetString("Message_CommErr"));
                MessageBox.Show(
                    e.Exception.Message,
                    LanguageManager.GetString("Message_CommErr"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            });
        }

        /// <summary>
        /// With busy false, Connect is re-enabled whether or not any port is listed.
        /// </summary>
        private void SetBusy(bool busy, string status)
        {
            cbPort.Enabled = !busy;
            cbBaudRate.Enabled = !busy;
            btnRefresh.Enabled = !busy;
            btnConnect.Enabled = !busy;
            SetStatus(status);
        }

        /// <summary>
        /// Returns DefaultBaudRate when nothing is selected or the item is not an integer.
        /// </summary>
        private int GetSelectedBaudRate()
        {
            if (cbBaudRate.SelectedItem != null &&
                int.TryParse(cbBaudRate.SelectedItem.ToString(), out var selected))
            {
                return selected;
            }

            return DeviceSession.DefaultBaudRate;
        }

        /// <summary>
        /// Widens only the drop-down list to fit the longest name plus 24 px, clamped to 320–640.
        /// For example, a 400 px name gives 424; if every name is under 296 px, the width is 320.
        /// </summary>
        private void UpdatePortDropDownWidth(IEnumerable<PortInfo> ports)
        {
            var desiredWidth = cbPort.Width;
            foreach (var port in ports)
            {
                desiredWidth = Math.Max(
                    desiredWidth,
                    TextRenderer.MeasureText(port.DisplayName, cbPort.Font).Width + 24);
            }

            cbPort.DropDownWidth = Math.Min(Math.Max(desiredWidth, 320), 640);
        }

        /// <summary>
        /// Runs on the thread pool because the WMI query can be slow. Only names from GetPortNames
        /// are listed, deduplicated case-insensitively; PnP data only adds descriptions.
        /// </summary>
        private static async Task<List<PortInfo>> GetPortInfosAsync()
        {
            return await Task.Run(() =>
            {
                var portNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var portName in SerialPort.GetPortNames())
                {
                    AddPortName(portNames, portName);
                }

                var descriptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                PopulatePortDescriptionsFromPnp(portNames, descriptions);

                var ports = new List<PortInfo>();
                foreach (var portName in portNames)
                {
                    descriptions.TryGetValue(portName, out var description);
                    ports.Add(new PortInfo
                    {
                        PortName = portName,
                        DisplayName = BuildDisplayName(portName, description)
                    });
                }

                // Numeric order puts COM10 after COM9 rather than after COM1; names without a
                // number after "COM" sort last at int.MaxValue.
                ports.Sort((left, right) => GetPortNumber(left.PortName).CompareTo(GetPortNumber(right.PortName)));
                return ports;
            });
        }

        private static void PopulatePortDescriptionsFromPnp(
            HashSet<string> portNames,
            Dictionary<string, string> descriptions)
        {
            // WMI failures of these three kinds are swallowed, and the list falls back to bare
            // port names.
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT Caption FROM Win32_PnPEntity WHERE Caption LIKE '%(COM%'"))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        var caption = Convert.ToString(item["Caption"]);
                        var match = ComPortRegex.Match(caption ?? string.Empty);
                        if (!match.Success)
                        {
                            continue;
                        }

                        var portName = NormalizePortName(match.Groups[1].Value);
                        // PnP entries for ports that GetPortNames did not report are dropped.
                        if (portNames.Contains(portName))
                        {
                            AddDescription(descriptions, portName, caption);
                        }
                    }
                }
            }
            catch (ManagementException)
            {
            }
            catch (NotImplementedException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static void AddPortName(HashSet<string> portNames, string portName)
        {
            portName = NormalizePortName(portName);
            if (!string.IsNullOrWhiteSpace(portName))
            {
                portNames.Add(portName);
            }
        }

        private static void AddDescription(
            Dictionary<string, string> descriptions,
            string portName,
            string description)
        {
            portName = NormalizePortName(portName);
            description = CleanPortDescription(description);
            // When several captions map to the same port, the first one kept wins.
            if (string.IsNullOrWhiteSpace(portName) ||
                string.IsNullOrWhiteSpace(description) ||
                descriptions.ContainsKey(portName))
            {
                return;
            }

            descriptions[portName] = description;
        }

        private static string BuildDisplayName(string portName, string description)
        {
            return string.IsNullOrWhiteSpace(description)
                ? portName
                : $"{portName} - {description}";
        }

        private static string CleanPortDescription(string description)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                return null;
            }

            // "USB Serial Device (COM3)" becomes "USB Serial Device", shown as "COM3 - USB Serial
            // Device". A caption of only "(COM3)" cleans to null, so only the port name is shown.
            var cleaned = ComPortRegex.Replace(description, string.Empty).Trim();
            return string.IsNullOrWhiteSpace(cleaned) ? null : cleaned;
        }

        private static string NormalizePortName(string portName)
        {
            // Uppercasing lets "com3" from one source match "COM3" from the other.
            return string.IsNullOrWhiteSpace(portName) ? null : portName.Trim().ToUpperInvariant();
        }

        private static int GetPortNumber(string portName)
        {
            // Replace is case-sensitive, but names reaching here are already uppercased by
            // NormalizePortName.
            return int.TryParse((portName ?? string.Empty).Replace("COM", string.Empty), out var number)
                ? number
                : int.MaxValue;
        }

        private void SetStatus(string text)
        {
            lblStatus.Text = text;
        }

        private void PostToUi(Action action)
        {
            // BeginInvoke needs a window handle, so actions are dropped before the handle exists
            // or after disposal.
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }

            BeginInvoke((MethodInvoker)(() =>
            {
                // Checked again on the UI thread because the form may close between posting and
                // running.
                if (!IsDisposed) action();
            }));
        }

        /// <summary>
        /// Binding item for cbPort: PortName is the value, DisplayName the shown text.
        /// </summary>
        private sealed class PortInfo
        {
            public string PortName { get; set; }
            public string DisplayName { get; set; }
        }
    }
}
