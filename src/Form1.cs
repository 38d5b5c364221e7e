/*
 * Drives a device-record window over a serial link, in one of two modes. Standalone, it owns a
 * RecordStore and a SerialPortTransport around serialPort1: bytes from the port's receive event
 * are cut into JSON packets, marshalled to the UI thread and handed to MainPresenter. With a
 * shared DeviceSession, it reuses the session's store and transport and gets packets from session
 * events instead. The presenter calls back through the IMainView members to fill the grid, labels
 * and page counter. The page-counter label's "current/total" text is the paging state that the
 * navigation handlers read and rewrite.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.IO.Ports;
using DORVOTIA.Communication;
using DORVOTIA.Presentation;
using DORVOTIA.Protocol;
using DORVOTIA.Services;

namespace DORVOTIA
{
    public partial class Form1 : Form, IMainView
    {
        /// <summary>
        /// Holds the table head and the received records. Grid paging, export and header
        /// localisation all read it, and the presenter is given the same instance.
        /// </summary>
        private readonly RecordStore recordStore;
        /// <summary>
        /// Null in standalone mode. Almost every send, receive and close path branches on this
        /// field, so it decides which mode the form runs in.
        /// </summary>
        private readonly DeviceSession sharedSession;
        /// <summary>
        /// In shared mode this is the session's transport, not a wrapper around serialPort1, so
        /// IsOpen and Write act on the session's connection.
        /// </summary>
        private SerialPortTransport serialTransport;
        private MainPresenter presenter;
        /// <summary>
        /// Rows per grid page; the fill, paging and padding logic all use it, and the presenter is
        /// given the same value.
        /// </summary>
        private const int PageSize = 10;
        /// <summary>
        /// Starts at the session default and takes the presenter's value in
        /// ClosePortForBaudRateChange when the device reports a baud change.
        /// </summary>
        private int BaudRate = DeviceSession.DefaultBaudRate; //波特率
        /// <summary>
        /// Keeps bytes across DataReceived events and yields only complete JSON packets. It is
        /// used, reset and disposed only when there is no shared session.
        /// </summary>
        private readonly JsonStreamExtractor jsonExtractor = new JsonStreamExtractor(4096, 200);
        /// <summary>
        /// Field initialiser is true; the shared-session constructor sets it to false, and
        /// SwitchToSunnyMode then refuses to switch.
        /// </summary>
        private readonly bool allowSunnySwitch = true;

        //添加设备管理的监听
        private const int WM_DEVICECHANGE = 0x219;
        /// <summary>
        /// Win32 device-change codes: removal-complete events are acted on, and only broadcasts
        /// whose header type equals DBT_DEVTYP_PORT carry a port name that can be read.
        /// </summary>
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_PORT = 0x00000003;
        private string currentPortName = null;//记录当前的COM名称
        /// <summary>
        /// Mirrors LanguageManager's current code ("en-US" or "zh-CN"); the toggle, the port label
        /// and the settings saved at exit read it.
        /// </summary>
        private string defaultLanguage;

        /// <summary>
        /// Managed layout of the Win32 port broadcast: a header of size, device type and reserved
        /// field, then an inline name of up to 255 characters read as a TCHAR string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_PORT
        {
            public int dbcp_size;
            public int dbcp_devicetype;
            public int dbcp_reserved;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcp_name;
        }

        /// <summary>
        /// Standalone constructor: builds its own store and a transport over the designer's
        /// serialPort1, then the presenter, and applies the saved language before the form is
        /// shown.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            recordStore = new RecordStore();
            serialTransport = new SerialPortTransport(serialPort1);
            presenter = new MainPresenter(this, recordStore, PageSize);
            presenter.BaudRate = BaudRate;
            InitializeLanguage();
            this.VisibleChanged += Form1_VisibleChanged;
            Application.ApplicationExit += OnApplicationExit;
        }

        /// <summary>
        /// Shared-session constructor. The session must be assigned before InitializeComponent
        /// because later steps in this constructor read it.
        /// </summary>
        internal Form1(DeviceSession session)
        {
            sharedSession = session ?? throw new ArgumentNullException(nameof(session));
            // Allowed here because readonly fields may be assigned in a constructor; it overrides
            // the field initialiser for this mode.
            allowSunnySwitch = false;
            InitializeComponent();
            recordStore = sharedSession.RecordStore;
            serialTransport = sharedSession.Transport;
            presenter = new MainPresenter(this, recordStore, PageSize);
            presenter.BaudRate = sharedSession.BaudRate;
            // Must run before ConfigureSharedConnectionUi, which reads defaultLanguage to pick the
            // disconnect button text.
            InitializeLanguage();
            this.VisibleChanged += Form1_VisibleChanged;
            ConfigureSharedConnectionUi();
            sharedSession.PacketReceived += SharedSession_PacketReceived;
            sharedSession.CommunicationError += SharedSession_CommunicationError;
            this.FormClosed += Form1_FormClosed;
            Application.ApplicationExit += OnApplicationExit;
            // Replays what the session already received before this form existed, so the device
            // info and table configuration appear without a new request; these calls go straight
            // to the presenter, not through PostToUi.
            if (sharedSession.DeviceInfo != null)
            {
                SafeHandlePacket(sharedSession.DeviceInfo);
            }
            if (sharedSession.CachedDeviceConfig != null)
            {
                SafeHandlePacket(sharedSession.CachedDeviceConfig);
            }
        }

        /// <summary>
        /// Applies language texts once the form loads; for an already-open shared session, records
        /// its port name and enables the connected controls.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            LanguageManager.ApplyLanguageToForm(this);
            if (sharedSession != null && sharedSession.IsOpen)
            {
                currentPortName = sharedSession.PortName;
                SetConnectedStateForSharedSession();
                UpdatePortInfoLabel();
            }
        }

        private void InitializeLanguage()
        {
            defaultLanguage = LanguageManager.CurrentLanguageCode;
            ApplyLanguage(LanguageManager.IsEnglish);
        }

        /// <summary>
        /// Re-reads the global language each time the form becomes visible again, for example after
        /// SwitchToSunnyMode hid it, because another form may have changed the language meanwhile.
        /// </summary>
        private void Form1_VisibleChanged(object sender, EventArgs e)
        {
            // Skipped when hiding and in the designer, where LanguageManager and the store should
            // not be touched.
            if (!Visible || DesignMode)
            {
                return;
            }
            defaultLanguage = LanguageManager.CurrentLanguageCode;
            ApplyLanguage(LanguageManager.IsEnglish);
        }

        /// <summary>
        /// Runs once at application exit; persists the last chosen language code into user
        /// settings.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {
            DisposeReceiveTimeoutTimer();
            Properties.Settings.Default.Language = defaultLanguage;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Unhooks the application-exit and session handlers so a session that lives on no longer
        /// calls into this closed form.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.ApplicationExit -= OnApplicationExit;
            if (sharedSession != null)
            {
                sharedSession.PacketReceived -= SharedSession_PacketReceived;
                sharedSession.CommunicationError -= SharedSession_CommunicationError;
            }
        }

        /// <summary>
        /// Session events may arrive off the UI thread, so the packet is queued to the UI thread
        /// before the presenter sees it.
        /// </summary>
        private void SharedSession_PacketReceived(object sender, DevicePacketEventArgs e)
        {
            PostToUi(() => SafeHandlePacket(e.Packet));
        }

        private void SharedSession_CommunicationError(object sender, DeviceSessionErrorEventArgs e)
        {
            PostToUi(() => MessageBox.Show(e.Exception.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error));
        }

        //串口按钮
        private void ButtonDisCon_Click(object sender, EventArgs e)
        {
            try
            {
                // In shared mode the button means "disconnect and return": the session is disposed
                // and this form closes rather than resetting itself.
                if (sharedSession != null)
                {
                    DisconnectAndReturn();
                    return;
                }
                ClosePort();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //关闭串口
        private void ClosePort()
        {
            // Can be called from any thread; off the UI thread the teardown is queued with
            // BeginInvoke because it touches controls.
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)ClosePortFromUi);
                return;
            }
            ClosePortFromUi();
        }

        /// <summary>
        /// Full teardown on the UI thread: stops the heartbeat, closes the port and returns the
        /// grid, store, buttons and labels to their disconnected state.
        /// </summary>
        private void ClosePortFromUi()
        {
            currentPortName = null;
            HeartTimer.Enabled = false;
            // A shared session is disposed and the form closed here, so none of the standalone
            // reset below runs.
            if (sharedSession != null)
            {
                sharedSession.Dispose();
                Close();
                return;
            }
            if (serialTransport.IsOpen)
            {
                serialTransport.Close();
            }
            // Drops any half-received packet so bytes from the old connection cannot prefix the
            // first packet of the next one.
            ResetReceiveBuffer();
            dataGridView1.Rows.Clear();
            dataGridView1.Columns.Clear();
            // Resets the paging state that the navigation handlers parse from this label.
            PageValue.Text = "1/1";
            recordStore.ResetAll();
            ButtonExport.Enabled = false;
            ButtonAllData.Enabled = false;
            ButtonRefresh.Enabled = false;
            ButtonClear.Enabled = false;
            ButtonDisCon.Enabled = false;
            LabelUsedValue.Text = "";
            LabelRemainValue.Text = "";
            LabelTotalValue.Text = "";
            DeviceName.Text = LanguageManager.GetString("panel1_DeviceName_Text");
            DeviceVersion.Text = LanguageManager.GetString("panel1_DeviceVersion_Text");

        }

        //监听插拔
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so normal message processing is unaffected; only
            // device-change messages are inspected afterwards.
            base.WndProc(ref m);

            if (m.Msg == WM_DEVICECHANGE)
            {
                // WParam carries the device event code; only DBT_DEVICEREMOVECOMPLETE leads
                // further.
                int eventType = (int)m.WParam;
                // 有串口断开
                if (eventType != DBT_DEVICEARRIVAL && eventType == DBT_DEVICEREMOVECOMPLETE)
                {
                    // 判断当前连接的串口断开了
                    if (!"-1".Equals(serialTransport.PortName) && !string.IsNullOrEmpty(currentPortName))
                    {
                        // Nothing happens unless a port name was recorded and the transport's
                        // PortName is not the "-1" value the designer assigns to serialPort1.
                        string removedPort = GetRemovedComPortName(m.LParam);
                        // Port names are compared case-insensitively, so "com3" in the broadcast
                        // matches a recorded "COM3"; removal of any other port is ignored.
                        if (!string.IsNullOrEmpty(removedPort)
                            && string.Equals(removedPort, currentPortName, StringComparison.OrdinalIgnoreCase))
                        {
                            MessageBox.Show(LanguageManager.GetString("Message_Disconnect"));
                            ClosePortFromUi();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised by SerialPort on a worker thread, so any UI work below goes through PostToUi.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // In shared mode the session does the reading, and consuming bytes here would take
            // them from it.
            if (sharedSession != null)
            {
                return;
            }
            try
            {
                //不建议用readExisting，因为无法完全判断读取的数据是否为json的一整帧
                byte[] bytes = serialTransport.ReadAvailable();
                // An empty read yields no packet, so nothing is logged or parsed.
                if (bytes.Length == 0)
                {
                    return;
                }
                // Logs the raw chunk as space-separated hex, for example "7B 22 41" for the bytes
                // of {"A.
                Console.WriteLine("原始数据：" + BitConverter.ToString(bytes).Replace("-", " "));
                //数据的处理 解析
                checkData(bytes);
            }
            catch (Exception ex)
            {
                Console.WriteLine("接收异常" + ex.Message);
                // The error is shown on the UI thread because a MessageBox raised from the serial
                // thread would have no owner form.
                PostToUi(() => MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// A chunk may complete none, one or several packets; each complete packet is posted
        /// separately, in order.
        /// </summary>
        private void checkData(byte[] buffer)
        {
            foreach (byte[] packet in jsonExtractor.Append(buffer))
            {
                // The foreach variable is fresh on each pass, so every queued lambda keeps its own
                // packet.
                PostToUi(() => dealData(packet));
            }
        }

        private void ResetReceiveBuffer()
        {
            if (sharedSession == null)
            {
                jsonExtractor.Reset();
            }
        }

        /// <summary>
        /// Disposes the extractor only in standalone mode; it is called from OnApplicationExit.
        /// </summary>
        private void DisposeReceiveTimeoutTimer()
        {
            if (sharedSession == null)
            {
                jsonExtractor.Dispose();
            }
        }

        /// <summary>
        /// Queues work onto the UI thread; it is dropped if the window handle does not exist yet or
        /// the form is already disposed.
        /// </summary>
        private void PostToUi(Action action)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            BeginInvoke((MethodInvoker)delegate
            {
                // Checked again inside the delegate because the form can be disposed between
                // queuing and running.
                if (!IsDisposed)
                {
                    action();
                }
            });
        }

        /// <summary>
        /// Decodes a packet as UTF-8 JSON; packets that do not start with '{' are dropped, and
        /// parse errors are only logged.
        /// </summary>
        private void dealData(byte[] bytes)
        {
            string data = System.Text.Encoding.UTF8.GetString(bytes);
            Console.WriteLine("数据：" + data);
            try
            {
                // An empty packet makes data[0] throw; the catch below logs it like any other
                // parse failure.
                if (!data[0].Equals('{'))
                {
                    return;
                }
                JObject jObject = JObject.Parse(data);
                SafeHandlePacket(jObject);
            }
            catch(Exception ex)
            {
                Console.WriteLine("解析异常" + ex.Message);
            }
        }

        /// <summary>
        /// Every packet, whether standalone or from the session, reaches the presenter through
        /// here; a failure is logged with its full exception and shown, and the form keeps running.
        /// </summary>
        private void SafeHandlePacket(JObject packet)
        {
            try
            {
                presenter.HandlePacket(packet);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Form1处理报文异常" + ex);
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fills the device name, version and record counters from a device-info packet.
        /// </summary>
        public void ShowDeviceInfo(JObject deviceInfo)
        {
            DeviceNameValue.Text = (string)deviceInfo["DevName"];
            DeviceVersionValue.Text = (string)deviceInfo["DevVer"];
            LabelTotalValue.Text = (string)deviceInfo["TotalRec"];
            LabelUsedValue.Text = (string)deviceInfo["Used"];
            // Remaining is derived, not sent: TotalRec "500" and Used "120" give "380". Newtonsoft
            // converts numeric strings to int; a missing or non-numeric field throws to the
            // caller.
            LabelRemainValue.Text = ((int)deviceInfo["TotalRec"] - (int)deviceInfo["Used"]).ToString();
        }

        /// <summary>
        /// Empties rows and columns and resets the page label; the store is left as it is.
        /// </summary>
        public void ResetRecordView()
        {
            dataGridView1.Rows.Clear();
            dataGridView1.Columns.Clear();
            PageValue.Text = "1/1";
        }

        public void SetExportEnabled(bool enabled)
        {
            ButtonExport.Enabled = enabled;
        }

        /// <summary>
        /// The item key becomes the column's Name, which ApplyGridHeaders uses later to find it;
        /// the header text is the display name.
        /// </summary>
        public void AddTableColumn(string item, string name, int index)
        {
            dataGridView1.Columns.Add(item, name);
            // Sorting is turned off so the visible rows stay in store order, which the paging
            // arithmetic relies on.
            dataGridView1.Columns[index].SortMode = DataGridViewColumnSortMode.NotSortable;
            // Widens the header from the designer's 10 pixels once real columns exist.
            dataGridView1.ColumnHeadersHeight = 35;
        }

        public bool HasRecordColumns
        {
            get { return dataGridView1.Columns.Count > 0; }
        }

        /// <summary>
        /// Writes one record into a row of the first page while records are still streaming in.
        /// </summary>
        public void AddRecordToFirstPage(JObject record, JObject[] tableHead, int rowIndex)
        {
            // Adds rows up to rowIndex, never beyond PageSize: rowIndex 3 on an empty grid adds 4
            // rows, while rowIndex 12 stops at 10 rows and is then ignored below.
            while (dataGridView1.Rows.Count <= rowIndex && dataGridView1.Rows.Count < PageSize)
            {
                dataGridView1.Rows.Add();
            }
            if (rowIndex < 0 || rowIndex >= dataGridView1.Rows.Count)
            {
                return;
            }
            // Uses whichever is shorter, the head or the grid's columns, so a head longer than the
            // grid cannot index past the last cell.
            int columnCount = Math.Min(tableHead.Length, dataGridView1.Columns.Count);
            for (int i = 0; i < columnCount; i++)
            {
                var item = (string)tableHead[i]["item"];
                dataGridView1.Rows[rowIndex].Cells[i].Value = record[item];
            }
        }

        public void SetPageValue(int currentPage, int totalPages)
        {
            PageValue.Text = currentPage + "/" + totalPages;
        }

        /// <summary>
        /// Re-enables the navigation and action buttons that ButtonAllData_Click disabled while
        /// records were being received.
        /// </summary>
        public void SetReceiveFinishedState()
        {
            ButtonAllData.Enabled = true;
            ButtonHome.Enabled = true;
            ButtonNext.Enabled = true;
            ButtonPre.Enabled = true;
            ButtonEnd.Enabled = true;
            ButtonExport.Enabled = true;
            ButtonClear.Enabled = true;
            ButtonRefresh.Enabled = true;
        }

        public void NotifyReceiveFinished()
        {
            MessageBox.Show(LanguageManager.GetString("Message_ReceiveOver"));
        }

        public void NotifyClearFinished()
        {
            MessageBox.Show(LanguageManager.GetString("Message_ClearOk"));
        }

        public void NotifyBaudRateChanged()
        {
            MessageBox.Show(LanguageManager.GetString("Message_BaudRateChange"));
        }

        /// <summary>
        /// Copies the presenter's new rate into BaudRate, then tears the connection down in the
        /// same way as a user disconnect.
        /// </summary>
        public void ClosePortForBaudRateChange()
        {
            BaudRate = presenter.BaudRate;
            ClosePortFromUi();
        }

        /// <summary>
        /// In shared mode the session's config request is used instead of this form's own
        /// device-info command.
        /// </summary>
        public void RequestDeviceInfo()
        {
            if (sharedSession != null)
            {
                sharedSession.RequestDeviceConfig();
                return;
            }
            SendDeviceData();
        }

        /// <summary>
        /// Closes this form's connection, shows a MainSunnyForm and hides this one; it returns
        /// false without doing anything in shared mode.
        /// </summary>
        public bool SwitchToSunnyMode()
        {
            if (!allowSunnySwitch)
            {
                return false;
            }
            ClosePortFromUi();
            MainSunnyForm mainSunnyForm = new MainSunnyForm();
            mainSunnyForm.Show();
            this.Hide();
            return true;
        }

        /// <summary>
        /// Sends a heartbeat on each tick (every 5000 ms as set in the designer), only in
        /// standalone mode while the port is open.
        /// </summary>
        private void HeartTimer_Tick(object sender, EventArgs e)
        {
            if (sharedSession != null)
            {
                return;
            }
            // The timer switches itself off once the port is found closed, so no further ticks try
            // to write.
            if (!serialTransport.IsOpen)
            {
                HeartTimer.Enabled = false;
                return;
            }
            try
            {
                byte[] data = DeviceProtocolService.BuildHeartBeat();
                serialTransport.Write(data);
            }
            catch (Exception ex)
            {
                // Ticks keep firing while a modal MessageBox is open; disabling the timer first
                // stops one write failure from stacking several dialogs, and it resumes once the
                // box is dismissed.
                HeartTimer.Enabled = false;
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                HeartTimer.Enabled = true;
            }
        }

        /// <summary>
        /// 发送获取设备信息的命令
        /// </summary>
        private void SendDeviceData()
        {
            try
            {
                if (sharedSession != null)
                {
                    sharedSession.RequestDeviceConfig();
                    return;
                }
                // Builds the device-info request with the fixed argument "1.0.0" and writes it to
                // this form's port.
                byte[] data = DeviceProtocolService.BuildGetDeviceInfo("1.0.0");
                serialTransport.Write(data);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes raw bytes to whichever transport is active and logs them as hex without
        /// separators; failures are shown, not thrown.
        /// </summary>
        private void sendMessage(byte[] data)
        {
            try
            {
                if (sharedSession != null)
                {
                    sharedSession.Transport.Write(data);
                }
                else
                {
                    serialTransport.Write(data);
                }
                Console.WriteLine("发送：" + BitConverter.ToString(data).Replace("-", ""));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reloads from scratch: clears grid and store, including the table head, then asks for
        /// device info so columns and counters are built again.
        /// </summary>
        private void ButtonRefresh_Click(object sender, EventArgs e)
        {
            if (!serialTransport.IsOpen)
            {
                MessageBox.Show(LanguageManager.GetString("Message_NoCon"));
                return;
            }
            try
            {
                dataGridView1.Rows.Clear();
                dataGridView1.Columns.Clear();
                // ResetAll also drops the table head, unlike ResetRecords in ButtonAllData_Click,
                // so the columns are rebuilt from the next reply.
                recordStore.ResetAll();
                ButtonExport.Enabled = false;
                SendDeviceData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Requests every stored record. The columns and table head are kept and only the rows and
        /// records are cleared, so incoming records land in the existing columns.
        /// </summary>
        private void ButtonAllData_Click(object sender, EventArgs e)
        {
            if (!IsConnected()) return;
            try
            {
                dataGridView1.Rows.Clear();
                recordStore.ResetRecords();
                ButtonExport.Enabled = false;
                if (sharedSession != null)
                {
                    sharedSession.RequestAllRecords();
                }
                else
                {
                    byte[] data = DeviceProtocolService.BuildGetAllRecords();
                    serialTransport.Write(data);
                }
                //禁用按钮
                ButtonAllData.Enabled = false;
                // These stay disabled until SetReceiveFinishedState re-enables them once receiving
                // ends.
                ButtonClear.Enabled = false;
                ButtonHome.Enabled = false;
                ButtonNext.Enabled = false;
                ButtonPre.Enabled = false;
                ButtonEnd.Enabled = false;
                ButtonRefresh.Enabled = false;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only sends the clear command; the grid and store are left unchanged here.
        /// </summary>
        private void ButtonClear_Click(object sender, EventArgs e)
        {
            if (!IsConnected()) return;
            try
            {
                if (sharedSession != null)
                {
                    sharedSession.ClearAllRecords();
                }
                else
                {
                    byte[] data = DeviceProtocolService.BuildClearAllRecords();
                    serialTransport.Write(data);
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// 根据当前页数显示数据
        /// </summary>
        /// <param name="pageNo"></param>
        private void setRecordData(int pageNo)
        {
            // Needs a head, grid columns and records; otherwise the grid is left as it is.
            if (!recordStore.HasTableHead || dataGridView1.Columns.Count == 0 || !recordStore.HasRecords) return;
            if (pageNo < 1) pageNo = 1;
            // A page that starts past the last record is ignored: with 25 records, page 4 starts
            // at offset 30 and returns, while page 3 starts at offset 20 and is drawn.
            if ((pageNo - 1) * PageSize >= recordStore.Count)
            {
                return;
            }
            // The grid is padded to PageSize rows so every page shows the same number of rows.
            var pageRecords = PaginationService.GetPage(recordStore.Records, pageNo, PageSize);
            while (dataGridView1.Rows.Count < PageSize) dataGridView1.Rows.Add();
            for (int i = 0; i < PageSize; i++)
            {
                if (i >= pageRecords.Count)
                {
                    // Rows past the end of a short page are blanked: with 25 records page 3 fills
                    // rows 0–4 and clears rows 5–9.
                    dataGridView1.Rows[i].SetValues(new object[dataGridView1.Columns.Count]);
                    continue;
                }
                var jsonData = pageRecords[i];
                // Cells are filled by position in the table head, whose order matches the column
                // order created by AddTableColumn.
                for (int j = 0; j < recordStore.TableHead.Length; j++)
                {
                    var item = (string)recordStore.TableHead[j]["item"];
                    dataGridView1.Rows[i].Cells[j].Value = jsonData[item];
                }
            }
        }

        /// <summary>
        /// Jumps to page 1 and keeps the total part of the page label.
        /// </summary>
        private void ButtonHome_Click(object sender, EventArgs e)
        {
            if (recordStore.HasRecords)
            {
                setRecordData(1);
                // The label text is the only place the total page count is held, so it is split
                // out and written back.
                string totalPage = PageValue.Text.Split('/')[1];
                PageValue.Text = "1/" + totalPage;
            }
        }

        private void ButtonPre_Click(object sender, EventArgs e)
        {
            // Goes back only when the parsed current page is above 1; for "3/5" it draws page 2
            // and sets "2/5".
            if (int.TryParse(PageValue.Text.Split('/')[0], out int currentPage) && currentPage > 1 && recordStore.HasRecords)
            {
                setRecordData(currentPage - 1);
                PageValue.Text = (currentPage - 1) + "/" + PageValue.Text.Split('/')[1];
            }
        }

        private void ButtonNext_Click(object sender, EventArgs e)
        {
            // Goes forward only while current < total; "5/5" does nothing and "2/5" becomes "3/5".
            if (int.TryParse(PageValue.Text.Split('/')[0], out int currentPage)
                && int.TryParse(PageValue.Text.Split('/')[1], out int totalPages)
                && currentPage < totalPages
                && recordStore.HasRecords)
            {
                setRecordData(currentPage + 1);
                PageValue.Text = (currentPage + 1) + "/" + PageValue.Text.Split('/')[1];
            }
        }

        private void ButtonEnd_Click(object sender, EventArgs e)
        {
            // Draws the last page by the total in the label; for "2/5" it draws page 5 and sets
            // "5/5".
            if (int.TryParse(PageValue.Text.Split('/')[1], out int totalPages) && recordStore.HasRecords)
            {
                setRecordData(totalPages);
                PageValue.Text = PageValue.Text.Split('/')[1] + "/" + PageValue.Text.Split('/')[1];
            }
        }
        //导出
        private void ButtonExport_Click(object sender, EventArgs e)
        {
            // Export runs only while connected and with both records and a table head; the
            // grouping and report services need both.
            if (!IsConnected())
            {
                MessageBox.Show(LanguageManager.GetString("Message_NoCon"));
                return;
            }
            if (!recordStore.HasRecords)
            {
                MessageBox.Show(LanguageManager.GetString("Message_NoData"));
                return;
            }
            if (!recordStore.HasTableHead)
            {
                MessageBox.Show(LanguageManager.GetString("Message_NoData"));
                return;
            }

            // With no groups in the data there is nothing to report on, so the configuration
            // dialog is never opened.
            IList<string> groups = HistoryDashboardService.GetGroups(recordStore.Records, recordStore.TableHead);
            if (groups.Count == 0)
            {
                MessageBox.Show(LanguageManager.GetString("Report_NoDataMessage"));
                return;
            }

            ReportConfiguration configuration;
            // The dialog is disposed when the block ends; its Configuration is read before that,
            // and Cancel ends the export.
            using (ReportConfigForm configForm = new ReportConfigForm(groups))
            {
                if (configForm.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                configuration = configForm.Configuration;
            }

            // Aggregates over the whole store for the selected group; the rows written with the
            // report are filtered separately in ExportReportToExcel.
            ReportDataModel report = ReportService.Aggregate(recordStore.Records, recordStore.TableHead, configuration.Group);
            ExportReportToExcel(configuration, report);
        }

        /// <summary>
        /// Asks for a target file, then writes the group's records together with the aggregated
        /// report, and offers to open the file.
        /// </summary>
        private void ExportReportToExcel(ReportConfiguration configuration, ReportDataModel report)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Title = LanguageManager.GetString("ReportConfigForm_Title");
                saveFileDialog.Filter = LanguageManager.GetString("Export_ExcelFilter");
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.DefaultExt = "xlsx";
                saveFileDialog.AddExtension = true;
                saveFileDialog.RestoreDirectory = true;
                // The default name is a localised prefix, "_" and the current time formatted as
                // yyyyMMdd_HHmmss.
                saveFileDialog.FileName = LanguageManager.GetString("Report_DefaultFileName") + "_"
                    + DateTime.Now.ToString("yyyyMMdd_HHmmss");

                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string savePath = saveFileDialog.FileName;
                // Any other extension is replaced, so "report.xls" is saved as "report.xlsx".
                if (!string.Equals(Path.GetExtension(savePath), ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    savePath = Path.ChangeExtension(savePath, ".xlsx");
                }

                try
                {
                    // Only records belonging to the configured group are written as detail rows.
                    IList<JObject> filteredRecords = HistoryDashboardService.FilterByGroup(
                        recordStore.Records, recordStore.TableHead, configuration.Group);
                    ExcelExportService.ExportReport(
                        savePath,
                        recordStore.TableHead,
                        filteredRecords,
                        configuration,
                        report,
                        ReportLabels.Current(),
                        LanguageManager.GetString("Report_WorksheetName"));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        ex.Message,
                        LanguageManager.GetString("Report_GenerateErrorMessage"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }

                // Shown only when the export did not throw, since the catch above returns.
                MessageBox.Show(LanguageManager.GetString("Report_GenerateSuccessMessage"));
                DialogResult dialogResult = MessageBox.Show(
                    LanguageManager.GetString("Message_OpenNow"),
                    LanguageManager.GetString("Message_Notice"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);
                if (dialogResult == DialogResult.Yes)
                {
                    try
                    {
                        // Opens the saved workbook with the application associated to .xlsx; a
                        // missing association is reported rather than thrown.
                        Process.Start(savePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Exports every record with the table head as a plain sheet, with no report; the argument
        /// only seeds the dialog's file name.
        /// </summary>
        public void ExportToExcel(string FileName)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Title = LanguageManager.GetString("Label_Export");
                saveFileDialog.Filter = LanguageManager.GetString("Export_ExcelFilter");
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.DefaultExt = "xlsx";
                saveFileDialog.AddExtension = true;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.FileName = FileName;
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string savePath = saveFileDialog.FileName;
                if (!string.Equals(Path.GetExtension(savePath), ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    savePath = Path.ChangeExtension(savePath, ".xlsx");
                }
                // The parameter is reused as the final path after the extension is forced to
                // .xlsx.
                FileName = savePath;

                try
                {
                    // Any export failure shows a generic message, and the offer to open the file
                    // is skipped.
                    ExcelExportService.Export(
                        FileName,
                        recordStore.TableHead,
                        recordStore.Records,
                        LanguageManager.GetString("Excel_WorksheetName"));
                }
                catch (Exception)
                {
                    MessageBox.Show(LanguageManager.GetString("Message_ExportError"));
                    return;
                }

                DialogResult dialogResult = MessageBox.Show(
                    LanguageManager.GetString("Message_OpenNow"),
                    LanguageManager.GetString("Message_Notice"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);
                if (dialogResult == DialogResult.Yes)
                {
                    try
                    {
                        Process.Start(savePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles between "en-US" and "zh-CN"; any code other than "en-US" switches to English.
        /// </summary>
        private void LanguageLabel_Click(object sender, EventArgs e)
        {
            if (defaultLanguage == "en-US")
            {
                defaultLanguage = "zh-CN";
            }
            else
            {
                defaultLanguage = "en-US";
            }
            ApplyLanguage(defaultLanguage == "en-US");
            // The device is told only while connected, with "CH" for Chinese and "EN" for English,
            // and its info is fetched again.
            if (IsConnected())
            {
                SendLanguage(defaultLanguage == "zh-CN" ? "CH" : "EN");
                RequestDeviceInfoAfterLanguageSwitch();
            }
        }

        /// <summary>
        /// Requests device info 200 ms after the language command instead of directly behind it.
        /// </summary>
        private void RequestDeviceInfoAfterLanguageSwitch()
        {
            // A one-shot timer on the UI thread; the tick stops and disposes it before doing
            // anything else, so it fires once.
            Timer timerGet = new Timer() { Interval = 200, Enabled = false };
            timerGet.Tick += (s, ev) =>
            {
                timerGet.Stop();
                timerGet.Dispose();
                if (IsConnected())
                {
                    RequestDeviceInfo();
                }
            };
            timerGet.Start();
        }

        /// <summary>
        /// Sends the device language code through the session when there is one, otherwise builds
        /// and writes the command itself.
        /// </summary>
        private void SendLanguage(string language) {
            try
            {
                if (sharedSession != null)
                {
                    sharedSession.SendLanguage(language);
                    return;
                }
                byte[] data = DeviceProtocolService.BuildSetLanguage(language);
                serialTransport.Write(data);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Connection state comes from whichever link is active: the own transport or the shared
        /// session.
        /// </summary>
        private bool IsConnected()
        {
            if (sharedSession == null)
            {
                return serialTransport.IsOpen;
            }
            return sharedSession.IsOpen;
        }

        /// <summary>
        /// Enables the controls for an already-open shared session; the heartbeat stays off, and
        /// HeartTimer_Tick returns early in this mode anyway.
        /// </summary>
        private void SetConnectedStateForSharedSession()
        {
            ButtonDisCon.Enabled = true;
            ButtonAllData.Enabled = true;
            ButtonRefresh.Enabled = true;
            ButtonClear.Enabled = true;
            HeartTimer.Enabled = false;
            UpdatePortInfoLabel();
        }

        private void ConfigureSharedConnectionUi()
        {
            if (sharedSession == null)
            {
                return;
            }
            ButtonDisCon.Text = defaultLanguage == "en-US" ? "Disconnect" : "断开并返回";
            UpdatePortInfoLabel();
        }

        /// <summary>
        /// Shared-mode disconnect: clears the recorded port, disposes the session and closes the
        /// form; Form1_FormClosed then unhooks the session events.
        /// </summary>
        private void DisconnectAndReturn()
        {
            currentPortName = null;
            HeartTimer.Enabled = false;
            sharedSession.Dispose();
            Close();
        }

        /// <summary>
        /// Only used in shared mode; shows for example "Connected:COM3 - 115200", or "已连接:COM3 -
        /// 115200" in Chinese.
        /// </summary>
        private void UpdatePortInfoLabel()
        {
            if (lblPortInfo == null || sharedSession == null)
            {
                return;
            }
            bool isEnglish = defaultLanguage == "en-US";
            if (sharedSession.IsOpen)
            {
                lblPortInfo.Text = (isEnglish ? "Connected:" : "已连接:")
                    + sharedSession.PortName + " - " + sharedSession.BaudRate;
            }
            else
            {
                lblPortInfo.Text = isEnglish ? "Disconnected" : "未连接";
            }
        }

        /// <summary>
        /// Switches the global language and re-texts the form. The steps after the form-wide pass
        /// restore texts that it does not produce.
        /// </summary>
        private void ApplyLanguage(bool isEnglish)
        {
            LanguageManager.SetLanguage(isEnglish ? "en-US" : "zh-CN");
            // Read back from LanguageManager, so defaultLanguage holds whatever code the manager
            // actually set.
            defaultLanguage = LanguageManager.CurrentLanguageCode;
            LanguageManager.ApplyLanguageToForm(this);
            // Set after the form-wide pass so the shared-mode button text and port label take
            // effect.
            if (sharedSession != null)
            {
                ButtonDisCon.Text = isEnglish ? "Disconnect" : "断开并返回";
                UpdatePortInfoLabel();
            }
            // Grid headers come from the table head, not from resources, so they are restored
            // last.
            ApplyGridHeaders();
        }

        /// <summary>
        /// Sets each column header to the head's "name", or to its "item" key when the name is
        /// blank; columns are found by item key.
        /// </summary>
        private void ApplyGridHeaders()
        {
            if (!recordStore.HasTableHead || dataGridView1.Columns.Count == 0)
            {
                return;
            }
            int columnCount = Math.Min(recordStore.TableHead.Length, dataGridView1.Columns.Count);
            for (int i = 0; i < columnCount; i++)
            {
                string itemKey = (string)recordStore.TableHead[i]["item"];
                string nameKey = (string)recordStore.TableHead[i]["name"];
                if (dataGridView1.Columns.Contains(itemKey))
                {
                    // A head entry whose item has no matching column is skipped.
                    dataGridView1.Columns[itemKey].HeaderText = string.IsNullOrWhiteSpace(nameKey) ? itemKey : nameKey;
                }
            }
        }

        /// <summary>
        /// Returns the port name from a device broadcast, or null when there is no pointer or the
        /// broadcast is not for a port.
        /// </summary>
        private string GetRemovedComPortName(IntPtr lParam)
        {
            if (lParam == IntPtr.Zero)
            {
                return null;
            }
            // Reads the broadcast as a port structure; dbcp_devicetype is in the common header, so
            // checking it after reading is valid for any broadcast type.
            DEV_BROADCAST_PORT broadcastPort = (DEV_BROADCAST_PORT)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_PORT));
            return broadcastPort.dbcp_devicetype == DBT_DEVTYP_PORT ? broadcastPort.dbcp_name : null;
        }
    }
}
