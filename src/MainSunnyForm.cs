/*
 * Shows a serial device's stored records in a paged grid and a bar chart, and sends it commands
 * such as read all, clear, refresh info, set language and heartbeat. The form runs in one of two
 * modes: standalone, where it owns a SerialPort whose bytes pass through a JsonStreamExtractor
 * into HandlePacket, or shared, where a DeviceSession supplies the transport, the record store and
 * packets that are already parsed. Both paths hop to the UI thread and end in SafeHandlePacket,
 * which hands each packet to a MainPresenter that holds this form as its IMainView and uses the
 * same RecordStore. To draw, the view filters the store by the selected group, cuts the result
 * into pages of PageSize, and draws the grid and chart from one page. A read-all request can wait
 * until a fresh table head arrives, and the updatingDashboardControls flag silences control events
 * while the form changes its own controls.
 */
using DORVOTIA.Communication;
using DORVOTIA.Presentation;
using DORVOTIA.Protocol;
using DORVOTIA.Services;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Windows.Forms;

namespace DORVOTIA
{
    /// <summary>
    /// Main dashboard window and the IMainView implementation that MainPresenter calls back into.
    /// </summary>
    public class MainSunnyForm : UIForm, IMainView
    {
        /// <summary>
        /// In shared mode this is the session's store, so records read here are visible to the
        /// session and to other users of it.
        /// </summary>
        private readonly RecordStore recordStore;
        /// <summary>
        /// Null means standalone mode. Most methods branch on this field to decide between the
        /// session's API and writing frames to serialTransport directly.
        /// </summary>
        private readonly DeviceSession sharedSession;
        /// <summary>
        /// Created only in standalone mode. It is owned by components, so disposing the form
        /// disposes it.
        /// </summary>
        private SerialPort serialPort1;
        private Timer heartTimer;
        /// <summary>
        /// Either a wrapper over serialPort1 or the session's transport. EnsureConnected and the
        /// port label read IsOpen and PortName from it in both modes.
        /// </summary>
        private SerialPortTransport serialTransport;
        private MainPresenter presenter;
        /// <summary>
        /// Rows per grid page and bars per chart. The grid is always padded to exactly this many
        /// rows.
        /// </summary>
        private const int PageSize = 10;
        private UIBarSeries chartSeries;
        private string currentPortName;
        /// <summary>
        /// Baud rate used in standalone mode. ClosePortForBaudRateChange overwrites it with the
        /// presenter's value.
        /// </summary>
        private int BaudRate = DeviceSession.DefaultBaudRate;
        /// <summary>
        /// Set when a read-all is waiting for a device-info reply (PkgID 7) or the fallback timer.
        /// Whichever of the two comes first clears it, so the read starts only once.
        /// </summary>
        private bool pendingReadAllAfterTableHead;
        /// <summary>
        /// True while the form itself changes the pager, group combo or metric radios. Their change
        /// handlers return early so they do not re-render from a half-updated state.
        /// </summary>
        private bool updatingDashboardControls;
        /// <summary>
        /// Once a PkgID 1 packet has chosen the chart metric, later packets no longer override the
        /// user's radio choice.
        /// </summary>
        private bool chartMetricInitializedFromDevice;
        /// <summary>
        /// One-shot 1500 ms fallback. If no PkgID 7 packet arrives in time, the pending read-all
        /// starts anyway.
        /// </summary>
        private Timer pendingReadAllTimer;
        /// <summary>
        /// Splits the raw serial byte stream into complete JSON packets. It is used only by
        /// serialPort1_DataReceived and is reset when the port is closed from the UI.
        /// </summary>
        private readonly JsonStreamExtractor jsonExtractor = new JsonStreamExtractor(4096, 200);
        /// <summary>
        /// Records from the store that match the selected group. Paging and the chart read from
        /// this list, not from the store.
        /// </summary>
        private readonly List<JObject> filteredRecords = new List<JObject>();
        private UIPanel uiPanel1;
        private UIPanel uiFilterPanel;
        private UIPanel uiPanel2;
        private UISplitContainer uiSplitContainer1;
        private UISymbolButton btnRefresh;
        private UILabel lblUsed;
        private UILabel LabelTotalValue;
        private UILabel lblTotal;
        private UILabel LabelRemainValue;
        private UILabel lblRemain;
        private UILabel LabelUsedValue;
        private UITitlePanel uiTitlePanel1;
        private UITitlePanel uiTitlePanel2;
        private UIDataGridView dgvRecords;
        private UIButton btnClear;
        private UIButton btnReadAll;
        private UIPagination pagerRecords;
        private UISymbolButton btnExport;
        private readonly IContainer components = new Container();
        /// <summary>
        /// Current UI language code. It starts empty and is compared against "en-US" throughout, so
        /// any other value is treated as Chinese.
        /// </summary>
        private string defaultLanguage = "";
        private UILabel lblDeviceName;
        private UILabel LabelDeviceVersionValue;
        private UILabel lblDeviceVersion;
        private UILabel LabelDeviceNameValue;
        private UISymbolButton btnLangSwitch;
        private UIButton btnDisconnect;
        private UILabel lblPortInfo;
        private RawValueBarChart barChartData;
        private UILabel lblGroupFilter;
        private UIComboBox cbGroupFilter;
        private UILabel lblChartMetric;
        private UIRadioButton rbMetricResistance;
        private UIRadioButton rbMetricVoltage;

        /// <summary>
        /// Standalone constructor with its own RecordStore. InitializeRuntime must run before
        /// InitializeAfterComponent because the latter wraps serialPort1 and starts or stops the
        /// timers it creates.
        /// </summary>
        public MainSunnyForm()
        {
            recordStore = new RecordStore();
            InitializeRuntime();
            InitializeComponent();
            InitializeAfterComponent();
            InitializeLanguage();
        }

        /// <summary>
        /// Shared-session constructor. The session's store and transport are reused, and no
        /// SerialPort or heartbeat handler of its own is created.
        /// </summary>
        internal MainSunnyForm(DeviceSession session)
        {
            sharedSession = session ?? throw new ArgumentNullException(nameof(session));
            recordStore = sharedSession.RecordStore;
            InitializeRuntime();
            InitializeComponent();
            InitializeAfterComponent();
            InitializeLanguage();
        }

        /// <summary>
        /// Builds the control tree: a top command panel, a filter panel, a bottom panel with the
        /// pager and device labels, and a split container with the chart on the left and the grid
        /// on the right. The form adds the docked controls in reverse order, so uiPanel1 docks at
        /// the top first, the filter panel below it, uiPanel2 at the bottom, and the split
        /// container fills what is left.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            this.uiPanel1 = new Sunny.UI.UIPanel();
            lblPortInfo = new UILabel();
            btnExport = new UISymbolButton();
            btnClear = new UIButton();
            btnReadAll = new UIButton();
            LabelTotalValue = new UILabel();
            lblTotal = new UILabel();
            LabelRemainValue = new UILabel();
            lblRemain = new UILabel();
            LabelUsedValue = new UILabel();
            lblUsed = new UILabel();
            btnRefresh = new UISymbolButton();
            btnDisconnect = new UIButton();
            this.uiPanel2 = new Sunny.UI.UIPanel();
            btnLangSwitch = new UISymbolButton();
            LabelDeviceVersionValue = new UILabel();
            lblDeviceVersion = new UILabel();
            LabelDeviceNameValue = new UILabel();
            lblDeviceName = new UILabel();
            pagerRecords = new UIPagination();
            uiSplitContainer1 = new UISplitContainer();
            uiTitlePanel1 = new UITitlePanel();
            barChartData = new RawValueBarChart();
            uiTitlePanel2 = new UITitlePanel();
            dgvRecords = new UIDataGridView();
            this.uiFilterPanel = new Sunny.UI.UIPanel();
            lblGroupFilter = new Sunny.UI.UILabel();
            cbGroupFilter = new Sunny.UI.UIComboBox();
            lblChartMetric = new Sunny.UI.UILabel();
            rbMetricResistance = new Sunny.UI.UIRadioButton();
            rbMetricVoltage = new Sunny.UI.UIRadioButton();
            this.uiPanel1.SuspendLayout();
            this.uiFilterPanel.SuspendLayout();
            this.uiPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiSplitContainer1)).BeginInit();
            this.uiSplitContainer1.Panel1.SuspendLayout();
            this.uiSplitContainer1.Panel2.SuspendLayout();
            this.uiSplitContainer1.SuspendLayout();
            this.uiTitlePanel1.SuspendLayout();
            this.uiTitlePanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRecords)).BeginInit();
            this.SuspendLayout();
            // 
            // uiPanel1
            // 
            this.uiPanel1.Controls.Add(lblPortInfo);
            this.uiPanel1.Controls.Add(btnExport);
            this.uiPanel1.Controls.Add(btnClear);
            this.uiPanel1.Controls.Add(btnReadAll);
            this.uiPanel1.Controls.Add(LabelTotalValue);
            this.uiPanel1.Controls.Add(lblTotal);
            this.uiPanel1.Controls.Add(LabelRemainValue);
            this.uiPanel1.Controls.Add(lblRemain);
            this.uiPanel1.Controls.Add(LabelUsedValue);
            this.uiPanel1.Controls.Add(lblUsed);
            this.uiPanel1.Controls.Add(btnRefresh);
            this.uiPanel1.Controls.Add(btnDisconnect);
            this.uiPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.uiPanel1.Font = new System.Drawing.Font("宋体", 12F);
            this.uiPanel1.Location = new System.Drawing.Point(0, 29);
            this.uiPanel1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.uiPanel1.MinimumSize = new System.Drawing.Size(1, 1);
            this.uiPanel1.Name = "uiPanel1";
            this.uiPanel1.Size = new System.Drawing.Size(1230, 72);
            this.uiPanel1.TabIndex = 0;
            this.uiPanel1.Text = null;
            this.uiPanel1.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblPortInfo
            // 
            lblPortInfo.Font = new Font("宋体", 12F);
            lblPortInfo.ForeColor = Color.FromArgb(48, 48, 48);
            lblPortInfo.Location = new Point(18, 8);
            lblPortInfo.Name = "lblPortInfo";
            lblPortInfo.Size = new Size(296, 23);
            lblPortInfo.TabIndex = 14;
            lblPortInfo.Text = "串口信息";
            lblPortInfo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnExport
            // 
            btnExport.Cursor = Cursors.Hand;
            btnExport.Font = new Font("宋体", 12F);
            btnExport.Location = new Point(972, 41);
            btnExport.MinimumSize = new Size(1, 1);
            btnExport.Name = "btnExport";
            btnExport.Size = new Size(241, 23);
            btnExport.Symbol = 561584;
            btnExport.TabIndex = 13;
            btnExport.Text = "导出 Excel";
            btnExport.TipsFont = new Font("宋体", 9F);
            // 
            // btnClear
            // 
            btnClear.Cursor = Cursors.Hand;
            btnClear.Font = new Font("宋体", 12F);
            btnClear.Location = new Point(972, 12);
            btnClear.MinimumSize = new Size(1, 1);
            btnClear.Name = "btnClear";
            btnClear.Size = new Size(241, 23);
            btnClear.TabIndex = 12;
            btnClear.Text = "清除数据";
            btnClear.TipsFont = new Font("宋体", 9F);
            // 
            // btnReadAll
            // 
            btnReadAll.Cursor = Cursors.Hand;
            btnReadAll.Font = new Font("宋体", 12F);
            btnReadAll.Location = new Point(698, 12);
            btnReadAll.MinimumSize = new Size(1, 1);
            btnReadAll.Name = "btnReadAll";
            btnReadAll.Size = new Size(230, 23);
            btnReadAll.TabIndex = 11;
            btnReadAll.Text = "读取全部";
            btnReadAll.TipsFont = new Font("宋体", 9F);
            // 
            // LabelTotalValue
            // 
            LabelTotalValue.Font = new Font("宋体", 12F);
            LabelTotalValue.ForeColor = Color.FromArgb(48, 48, 48);
            LabelTotalValue.Location = new Point(305, 43);
            LabelTotalValue.Name = "LabelTotalValue";
            LabelTotalValue.Size = new Size(96, 23);
            LabelTotalValue.TabIndex = 10;
            LabelTotalValue.Text = "0";
            LabelTotalValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblTotal
            // 
            lblTotal.Font = new Font("宋体", 12F);
            lblTotal.ForeColor = Color.FromArgb(48, 48, 48);
            lblTotal.Location = new Point(255, 43);
            lblTotal.Name = "lblTotal";
            lblTotal.Size = new Size(50, 23);
            lblTotal.TabIndex = 9;
            lblTotal.Text = "总共:";
            lblTotal.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // LabelRemainValue
            // 
            LabelRemainValue.Font = new Font("宋体", 12F);
            LabelRemainValue.ForeColor = Color.FromArgb(48, 48, 48);
            LabelRemainValue.Location = new Point(180, 43);
            LabelRemainValue.Name = "LabelRemainValue";
            LabelRemainValue.Size = new Size(69, 23);
            LabelRemainValue.TabIndex = 8;
            LabelRemainValue.Text = "0";
            LabelRemainValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblRemain
            // 
            lblRemain.Font = new Font("宋体", 12F);
            lblRemain.ForeColor = Color.FromArgb(48, 48, 48);
            lblRemain.Location = new Point(128, 43);
            lblRemain.Name = "lblRemain";
            lblRemain.Size = new Size(50, 23);
            lblRemain.TabIndex = 7;
            lblRemain.Text = "剩余:";
            lblRemain.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // LabelUsedValue
            // 
            LabelUsedValue.Font = new Font("宋体", 12F);
            LabelUsedValue.ForeColor = Color.FromArgb(48, 48, 48);
            LabelUsedValue.Location = new Point(63, 43);
            LabelUsedValue.Name = "LabelUsedValue";
            LabelUsedValue.Size = new Size(74, 23);
            LabelUsedValue.TabIndex = 6;
            LabelUsedValue.Text = "0";
            LabelUsedValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblUsed
            // 
            lblUsed.Font = new Font("宋体", 12F);
            lblUsed.ForeColor = Color.FromArgb(48, 48, 48);
            lblUsed.Location = new Point(13, 43);
            lblUsed.Name = "lblUsed";
            lblUsed.Size = new Size(50, 23);
            lblUsed.TabIndex = 5;
            lblUsed.Text = "已用:";
            lblUsed.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnRefresh
            // 
            btnRefresh.Cursor = Cursors.Hand;
            btnRefresh.Font = new Font("宋体", 12F);
            btnRefresh.Location = new Point(420, 42);
            btnRefresh.MinimumSize = new Size(1, 1);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new Size(219, 23);
            btnRefresh.Symbol = 61473;
            btnRefresh.TabIndex = 4;
            btnRefresh.Text = "刷新";
            btnRefresh.TipsFont = new Font("宋体", 9F);
            // 
            // btnDisconnect
            // 
            btnDisconnect.Cursor = Cursors.Hand;
            btnDisconnect.Font = new Font("宋体", 12F);
            btnDisconnect.Location = new Point(420, 12);
            btnDisconnect.MinimumSize = new Size(1, 1);
            btnDisconnect.Name = "btnDisconnect";
            btnDisconnect.Size = new Size(219, 23);
            btnDisconnect.TabIndex = 3;
            btnDisconnect.Text = "断开";
            btnDisconnect.TipsFont = new Font("宋体", 9F);
            // 
            // uiPanel2
            // 
            this.uiPanel2.Controls.Add(btnLangSwitch);
            this.uiPanel2.Controls.Add(LabelDeviceVersionValue);
            this.uiPanel2.Controls.Add(lblDeviceVersion);
            this.uiPanel2.Controls.Add(LabelDeviceNameValue);
            this.uiPanel2.Controls.Add(lblDeviceName);
            this.uiPanel2.Controls.Add(pagerRecords);
            this.uiPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.uiPanel2.Font = new System.Drawing.Font("宋体", 12F);
            this.uiPanel2.Location = new System.Drawing.Point(0, 573);
            this.uiPanel2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.uiPanel2.MinimumSize = new System.Drawing.Size(1, 1);
            this.uiPanel2.Name = "uiPanel2";
            this.uiPanel2.Size = new System.Drawing.Size(1230, 69);
            this.uiPanel2.TabIndex = 1;
            this.uiPanel2.Text = null;
            this.uiPanel2.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnLangSwitch
            // 
            btnLangSwitch.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnLangSwitch.Cursor = Cursors.Hand;
            btnLangSwitch.Font = new Font("宋体", 12F);
            btnLangSwitch.Location = new Point(1028, 40);
            btnLangSwitch.MinimumSize = new Size(1, 1);
            btnLangSwitch.Name = "btnLangSwitch";
            btnLangSwitch.Size = new Size(199, 23);
            btnLangSwitch.Symbol = 361867;
            btnLangSwitch.TabIndex = 14;
            btnLangSwitch.Text = "中 / En";
            btnLangSwitch.TipsFont = new Font("宋体", 9F);
            // 
            // LabelDeviceVersionValue
            // 
            LabelDeviceVersionValue.Font = new Font("宋体", 12F);
            LabelDeviceVersionValue.ForeColor = Color.FromArgb(48, 48, 48);
            LabelDeviceVersionValue.Location = new Point(399, 40);
            LabelDeviceVersionValue.Name = "LabelDeviceVersionValue";
            LabelDeviceVersionValue.Size = new Size(201, 23);
            LabelDeviceVersionValue.TabIndex = 15;
            LabelDeviceVersionValue.Text = "无";
            LabelDeviceVersionValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblDeviceVersion
            // 
            lblDeviceVersion.Font = new Font("宋体", 12F);
            lblDeviceVersion.ForeColor = Color.FromArgb(48, 48, 48);
            lblDeviceVersion.Location = new Point(316, 40);
            lblDeviceVersion.Name = "lblDeviceVersion";
            lblDeviceVersion.Size = new Size(100, 23);
            lblDeviceVersion.TabIndex = 16;
            lblDeviceVersion.Text = "设备版本:";
            lblDeviceVersion.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // LabelDeviceNameValue
            // 
            LabelDeviceNameValue.Font = new Font("宋体", 12F);
            LabelDeviceNameValue.ForeColor = Color.FromArgb(48, 48, 48);
            LabelDeviceNameValue.Location = new Point(98, 40);
            LabelDeviceNameValue.Name = "LabelDeviceNameValue";
            LabelDeviceNameValue.Size = new Size(201, 23);
            LabelDeviceNameValue.TabIndex = 14;
            LabelDeviceNameValue.Text = "无";
            LabelDeviceNameValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblDeviceName
            // 
            lblDeviceName.Font = new Font("宋体", 12F);
            lblDeviceName.ForeColor = Color.FromArgb(48, 48, 48);
            lblDeviceName.Location = new Point(15, 40);
            lblDeviceName.Name = "lblDeviceName";
            lblDeviceName.Size = new Size(100, 23);
            lblDeviceName.TabIndex = 14;
            lblDeviceName.Text = "设备名称:";
            lblDeviceName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pagerRecords
            // 
            pagerRecords.ButtonFillSelectedColor = System.Drawing.Color.FromArgb(64, 128, 204);
            pagerRecords.ButtonStyleInherited = false;
            pagerRecords.Dock = System.Windows.Forms.DockStyle.Top;
            pagerRecords.Font = new System.Drawing.Font("宋体", 12F);
            pagerRecords.Location = new Point(0, 0);
            pagerRecords.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            pagerRecords.MinimumSize = new Size(1, 1);
            pagerRecords.Name = "pagerRecords";
            pagerRecords.RectSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.None;
            pagerRecords.ShowText = false;
            pagerRecords.Size = new Size(1230, 35);
            pagerRecords.TabIndex = 0;
            pagerRecords.Text = null;
            pagerRecords.TextAlignment = ContentAlignment.MiddleCenter;
            // 
            // uiSplitContainer1
            // 
            uiSplitContainer1.Cursor = Cursors.Default;
            uiSplitContainer1.Dock = DockStyle.Fill;
            uiSplitContainer1.Location = new Point(0, 101);
            uiSplitContainer1.MinimumSize = new Size(20, 20);
            uiSplitContainer1.Name = "uiSplitContainer1";
            // 
            // uiSplitContainer1.Panel1
            // 
            uiSplitContainer1.Panel1.Controls.Add(uiTitlePanel1);
            // 
            // uiSplitContainer1.Panel2
            // 
            uiSplitContainer1.Panel2.Controls.Add(uiTitlePanel2);
            uiSplitContainer1.Size = new Size(1230, 472);
            uiSplitContainer1.SplitterDistance = 597;
            uiSplitContainer1.SplitterWidth = 11;
            uiSplitContainer1.TabIndex = 2;
            // 
            // uiTitlePanel1
            // 
            uiTitlePanel1.Controls.Add(barChartData);
            uiTitlePanel1.Dock = DockStyle.Fill;
            uiTitlePanel1.Font = new Font("宋体", 12F);
            uiTitlePanel1.Location = new Point(0, 0);
            uiTitlePanel1.Margin = new Padding(4, 5, 4, 5);
            uiTitlePanel1.MinimumSize = new Size(1, 1);
            uiTitlePanel1.Name = "uiTitlePanel1";
            uiTitlePanel1.Padding = new Padding(1, 35, 1, 1);
            uiTitlePanel1.ShowText = false;
            uiTitlePanel1.Size = new Size(597, 472);
            uiTitlePanel1.TabIndex = 0;
            uiTitlePanel1.Text = "历史数据趋势图";
            uiTitlePanel1.TextAlignment = ContentAlignment.MiddleCenter;
            // 
            // barChartData
            // 
            barChartData.Dock = DockStyle.Fill;
            barChartData.Font = new Font("宋体", 12F);
            barChartData.LegendFont = new Font("宋体", 9F);
            barChartData.Location = new Point(1, 35);
            barChartData.MinimumSize = new Size(1, 1);
            barChartData.Name = "barChartData";
            barChartData.Size = new Size(595, 436);
            barChartData.SubFont = new Font("宋体", 9F);
            barChartData.TabIndex = 0;
            barChartData.Text = "";
            // 
            // uiTitlePanel2
            // 
            uiTitlePanel2.Controls.Add(dgvRecords);
            uiTitlePanel2.Dock = DockStyle.Fill;
            uiTitlePanel2.Font = new Font("宋体", 12F);
            uiTitlePanel2.Location = new Point(0, 0);
            uiTitlePanel2.Margin = new Padding(4, 5, 4, 5);
            uiTitlePanel2.MinimumSize = new Size(1, 1);
            uiTitlePanel2.Name = "uiTitlePanel2";
            uiTitlePanel2.Padding = new Padding(1, 35, 1, 1);
            uiTitlePanel2.ShowText = false;
            uiTitlePanel2.Size = new Size(622, 472);
            uiTitlePanel2.TabIndex = 0;
            uiTitlePanel2.Text = "设备记录明细";
            uiTitlePanel2.TextAlignment = ContentAlignment.MiddleCenter;
            // 
            // dgvRecords
            // 
            dataGridViewCellStyle4.BackColor = Color.FromArgb(235, 243, 255);
            this.dgvRecords.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle4;
            this.dgvRecords.BackgroundColor = System.Drawing.Color.White;
            this.dgvRecords.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = Color.FromArgb(80, 160, 255);
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 12F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvRecords.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvRecords.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("宋体", 12F);
            dataGridViewCellStyle2.ForeColor = Color.FromArgb(48, 48, 48);
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvRecords.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvRecords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvRecords.EnableHeadersVisualStyles = false;
            this.dgvRecords.Font = new System.Drawing.Font("宋体", 12F);
            this.dgvRecords.GridColor = Color.FromArgb(80, 160, 255);
            this.dgvRecords.Location = new System.Drawing.Point(1, 35);
            this.dgvRecords.Name = "dgvRecords";
            this.dgvRecords.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = Color.FromArgb(235, 243, 255);
            dataGridViewCellStyle5.Font = new System.Drawing.Font("宋体", 12F);
            dataGridViewCellStyle5.ForeColor = Color.FromArgb(48, 48, 48);
            dataGridViewCellStyle5.SelectionBackColor = Color.FromArgb(80, 160, 255);
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvRecords.RowHeadersDefaultCellStyle = dataGridViewCellStyle5;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("宋体", 12F);
            this.dgvRecords.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvRecords.RowTemplate.Height = 23;
            this.dgvRecords.SelectedIndex = -1;
            this.dgvRecords.Size = new System.Drawing.Size(620, 436);
            this.dgvRecords.StripeOddColor = System.Drawing.Color.FromArgb(235, 243, 255);
            this.dgvRecords.TabIndex = 0;
            // 
            // uiFilterPanel
            // 
            this.uiFilterPanel.Controls.Add(this.lblGroupFilter);
            this.uiFilterPanel.Controls.Add(this.cbGroupFilter);
            this.uiFilterPanel.Controls.Add(this.lblChartMetric);
            this.uiFilterPanel.Controls.Add(this.rbMetricResistance);
            this.uiFilterPanel.Controls.Add(this.rbMetricVoltage);
            this.uiFilterPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.uiFilterPanel.Font = new System.Drawing.Font("宋体", 12F);
            this.uiFilterPanel.Location = new System.Drawing.Point(0, 101);
            this.uiFilterPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.uiFilterPanel.MinimumSize = new System.Drawing.Size(1, 1);
            this.uiFilterPanel.Name = "uiFilterPanel";
            this.uiFilterPanel.Size = new System.Drawing.Size(1230, 44);
            this.uiFilterPanel.TabIndex = 1;
            this.uiFilterPanel.Text = null;
            this.uiFilterPanel.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblGroupFilter
            // 
            this.lblGroupFilter.Font = new System.Drawing.Font("宋体", 12F);
            this.lblGroupFilter.ForeColor = Color.FromArgb(48, 48, 48);
            this.lblGroupFilter.Location = new System.Drawing.Point(18, 10);
            this.lblGroupFilter.Name = "lblGroupFilter";
            this.lblGroupFilter.Size = new System.Drawing.Size(72, 24);
            this.lblGroupFilter.TabIndex = 0;
            this.lblGroupFilter.Text = string.Empty;
            this.lblGroupFilter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbGroupFilter
            // 
            this.cbGroupFilter.DataSource = null;
            this.cbGroupFilter.DropDownStyle = Sunny.UI.UIDropDownStyle.DropDownList;
            this.cbGroupFilter.Font = new System.Drawing.Font("宋体", 12F);
            this.cbGroupFilter.Location = new System.Drawing.Point(90, 8);
            this.cbGroupFilter.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cbGroupFilter.MinimumSize = new System.Drawing.Size(63, 0);
            this.cbGroupFilter.Name = "cbGroupFilter";
            this.cbGroupFilter.Padding = new System.Windows.Forms.Padding(0, 0, 30, 2);
            this.cbGroupFilter.Size = new System.Drawing.Size(210, 28);
            this.cbGroupFilter.TabIndex = 1;
            this.cbGroupFilter.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbGroupFilter.Watermark = string.Empty;
            // 
            // lblChartMetric
            // 
            this.lblChartMetric.Font = new System.Drawing.Font("宋体", 12F);
            this.lblChartMetric.ForeColor = Color.FromArgb(48, 48, 48);
            this.lblChartMetric.Location = new System.Drawing.Point(340, 10);
            this.lblChartMetric.Name = "lblChartMetric";
            this.lblChartMetric.Size = new System.Drawing.Size(112, 24);
            this.lblChartMetric.TabIndex = 2;
            this.lblChartMetric.Text = string.Empty;
            this.lblChartMetric.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // rbMetricResistance
            // 
            this.rbMetricResistance.Checked = true;
            this.rbMetricResistance.Cursor = System.Windows.Forms.Cursors.Hand;
            this.rbMetricResistance.Font = new System.Drawing.Font("宋体", 12F);
            this.rbMetricResistance.GroupIndex = 7550;
            this.rbMetricResistance.Location = new System.Drawing.Point(454, 10);
            this.rbMetricResistance.MinimumSize = new System.Drawing.Size(1, 1);
            this.rbMetricResistance.Name = "rbMetricResistance";
            this.rbMetricResistance.Size = new System.Drawing.Size(190, 24);
            this.rbMetricResistance.TabIndex = 3;
            this.rbMetricResistance.Text = string.Empty;
            // 
            // rbMetricVoltage
            // 
            this.rbMetricVoltage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.rbMetricVoltage.Font = new System.Drawing.Font("宋体", 12F);
            this.rbMetricVoltage.GroupIndex = 7550;
            this.rbMetricVoltage.Location = new System.Drawing.Point(660, 10);
            this.rbMetricVoltage.MinimumSize = new System.Drawing.Size(1, 1);
            this.rbMetricVoltage.Name = "rbMetricVoltage";
            this.rbMetricVoltage.Size = new System.Drawing.Size(130, 24);
            this.rbMetricVoltage.TabIndex = 4;
            this.rbMetricVoltage.Text = string.Empty;
            // 
            // MainSunnyForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1230, 642);
            this.CloseAskString = "";
            this.Controls.Add(this.uiSplitContainer1);
            this.Controls.Add(this.uiPanel2);
            this.Controls.Add(this.uiFilterPanel);
            this.Controls.Add(this.uiPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainSunnyForm";
            this.Padding = new System.Windows.Forms.Padding(0, 29, 0, 0);
            this.ShowIcon = false;
            this.TitleFont = new System.Drawing.Font("宋体", 9.75F);
            this.TitleHeight = 29;
            this.ZoomScaleRect = new System.Drawing.Rectangle(15, 15, 800, 480);
            this.uiPanel1.ResumeLayout(false);
            this.uiFilterPanel.ResumeLayout(false);
            this.uiPanel2.ResumeLayout(false);
            this.uiSplitContainer1.Panel1.ResumeLayout(false);
            this.uiSplitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiSplitContainer1)).EndInit();
            this.uiSplitContainer1.ResumeLayout(false);
            this.uiTitlePanel1.ResumeLayout(false);
            this.uiTitlePanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvRecords)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Creates the objects that must exist before the controls are wired. Both timers are
        /// Windows Forms timers owned by components, so their Tick runs on the UI thread.
        /// </summary>
        private void InitializeRuntime()
        {
            if (sharedSession == null)
            {
                // Only standalone mode opens its own port. Received data arrives through
                // serialPort1_DataReceived on a non-UI thread.
                serialPort1 = new SerialPort(components);
                // 初始化串口参数
                this.serialPort1.BaudRate = BaudRate;
                this.serialPort1.PortName = "-1";

                this.serialPort1.DataReceived += new SerialDataReceivedEventHandler(serialPort1_DataReceived);
            }

            // 初始化定时器参数
            this.heartTimer = new Timer(components);
            // Heartbeat every 5000 ms.
            this.heartTimer.Interval = 5000;            
            this.pendingReadAllTimer = new Timer(components);
            this.pendingReadAllTimer.Interval = 1500;
            this.pendingReadAllTimer.Tick += PendingReadAllTimer_Tick;
            
            if (sharedSession == null)
            {
                // In shared mode the heartbeat timer has no Tick handler, so enabling it in
                // SetConnectedState sends nothing.
                this.heartTimer.Tick += new EventHandler(HeartTimer_Tick);
            }
        }

        private void InitializeAfterComponent()
        {
            // In shared mode the session's transport is reused. Otherwise serialPort1 is wrapped,
            // and writes and reads go through this wrapper.
            serialTransport = sharedSession != null ? sharedSession.Transport : new SerialPortTransport(serialPort1);
            // The presenter shares this form's record store and page size, and answers incoming
            // packets by calling IMainView members on this form.
            presenter = new MainPresenter(this, recordStore, PageSize);
            presenter.BaudRate = sharedSession != null ? sharedSession.BaudRate : BaudRate;
            WireEvents();
            InitializePortList();
            UpdatePortInfoLabel();
            InitializeChart();
            RefreshGroupFilterOptions(true);
            ApplyDynamicMetadataFromDevice();
            // Starts from the disconnected button state. The shared branch below then switches to
            // the connected state because the session's port is already open.
            ResetDisconnectedState();

            if (sharedSession != null)
            {
                // Session events are marshalled to the UI thread in their handlers. FormClosed
                // removes them again so the session does not call into a closed form.
                sharedSession.PacketReceived += SharedSession_PacketReceived;
                sharedSession.CommunicationError += SharedSession_CommunicationError;
                this.FormClosed += MainSunnyForm_FormClosed;
                currentPortName = sharedSession.PortName;
                SetConnectedState();
                if (sharedSession.DeviceInfo != null)
                {
                    // Replays the device info and config the session has already cached, so the
                    // labels, table head and chart metric fill in without a new request.
                    SafeHandlePacket(sharedSession.DeviceInfo);
                }
                if (sharedSession.CachedDeviceConfig != null)
                {
                    SafeHandlePacket(sharedSession.CachedDeviceConfig);
                }
            }
        }

        /// <summary>
        /// Connects the buttons to their actions and the pager, group filter and metric radios to
        /// re-rendering. Each of the latter checks updatingDashboardControls first.
        /// </summary>
        private void WireEvents()
        {
            Load += MainSunnyForm_Load;
            VisibleChanged += MainSunnyForm_VisibleChanged;

            btnDisconnect.Click += delegate (object sender, EventArgs args)
            {
                DisconnectAndReturn();
            };
            btnRefresh.Click += delegate (object sender, EventArgs args)
            {
                RefreshDeviceInfo();
            };
            btnReadAll.Click += delegate (object sender, EventArgs args)
            {
                ReadAllRecords();
            };
            btnClear.Click += delegate (object sender, EventArgs args)
            {
                ClearRecords();
            };
            btnExport.Click += delegate (object sender, EventArgs args)
            {
                ExportRecords();
            };
            btnLangSwitch.Click += delegate (object sender, EventArgs args)
            {
                SwitchLanguage();
            };
            this.pagerRecords.PageChanged += this.PagerRecords_PageChanged;
            this.cbGroupFilter.SelectedIndexChanged += CbGroupFilter_SelectedIndexChanged;
            this.rbMetricResistance.CheckedChanged += MetricRadioButton_CheckedChanged;
            this.rbMetricVoltage.CheckedChanged += MetricRadioButton_CheckedChanged;
        }

        private void MainSunnyForm_Load(object sender, EventArgs e)
        {
            LanguageManager.ApplyLanguageToForm(this);
        }

        /// <summary>
        /// Re-reads the global language every time the form becomes visible, so a language set
        /// through LanguageManager while the form was hidden takes effect.
        /// </summary>
        private void MainSunnyForm_VisibleChanged(object sender, EventArgs e)
        {
            if (!Visible || DesignMode)
            {
                return;
            }

            defaultLanguage = LanguageManager.CurrentLanguageCode;
            ApplyLanguage(LanguageManager.IsEnglish);
        }

        /// <summary>
        /// Unsubscribes from the shared session so a session that outlives this form stops posting
        /// packets to it.
        /// </summary>
        private void MainSunnyForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (sharedSession != null)
            {
                sharedSession.PacketReceived -= SharedSession_PacketReceived;
                sharedSession.CommunicationError -= SharedSession_CommunicationError;
            }
        }

        /// <summary>
        /// Session packets may be raised off the UI thread. They are queued to the UI thread and
        /// processed like locally parsed packets.
        /// </summary>
        private void SharedSession_PacketReceived(object sender, DevicePacketEventArgs e)
        {
            PostToUi(() => SafeHandlePacket(e.Packet));
        }

        private void SharedSession_CommunicationError(object sender, DeviceSessionErrorEventArgs e)
        {
            PostToUi(() =>
            {
                MessageBox.Show(e.Exception.Message, LanguageManager.GetString("Message_Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            });
        }

        private void InitializePortList()
        {
        }

        /// <summary>
        /// Enables the command buttons but not Export. Export is turned on only after a full
        /// receive finishes (SetReceiveFinishedState).
        /// </summary>
        private void SetConnectedState()
        {
            btnDisconnect.Enabled = true;
            btnReadAll.Enabled = true;
            btnRefresh.Enabled = true;
            btnClear.Enabled = true;
            heartTimer.Enabled = true;
            UpdatePortInfoLabel();
        }

        /// <summary>
        /// Disables every command including Export, and stops the heartbeat.
        /// </summary>
        private void ResetDisconnectedState()
        {
            btnDisconnect.Enabled = false;
            btnReadAll.Enabled = false;
            btnRefresh.Enabled = false;
            btnClear.Enabled = false;
            btnExport.Enabled = false;
            heartTimer.Enabled = false;
            UpdatePortInfoLabel();
        }

        /// <summary>
        /// In shared mode it disposes the session and closes the form. In standalone mode it closes
        /// the port, drops any partial packet bytes, clears records and the table head, and blanks
        /// the counters and device labels.
        /// </summary>
        private void ClosePortFromUi()
        {
            currentPortName = null;
            heartTimer.Enabled = false;
            if (sharedSession != null)
            {
                sharedSession.Dispose();
                Close();
                return;
            }
            if (serialTransport != null && serialTransport.IsOpen)
            {
                serialTransport.Close();
            }
            if (sharedSession == null)
            {
                jsonExtractor.Reset();
            }
            recordStore.ResetAll();
            ResetRecordView();
            ResetChart();
            ResetDisconnectedState();
            LabelUsedValue.Text = "";
            LabelRemainValue.Text = "";
            LabelTotalValue.Text = "";
            lblDeviceName.Text = LanguageManager.GetString("panel1_DeviceName_Text");
            LabelDeviceNameValue.Text = "";
            LabelDeviceVersionValue.Text = "";
        }

        /// <summary>
        /// "Disconnect &amp; Return" action. With a shared session, disposing it and closing the
        /// form returns control to whatever opened this form; standalone mode only resets this
        /// form.
        /// </summary>
        private void DisconnectAndReturn()
        {
            if (sharedSession != null)
            {
                currentPortName = null;
                heartTimer.Enabled = false;
                sharedSession.Dispose();
                Close();
                return;
            }

            ClosePortFromUi();
        }

        /// <summary>
        /// Runs on the serial port's event thread. It drains the bytes available now and may get
        /// zero, one or several complete packets from the extractor, each queued to the UI thread
        /// separately.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (sharedSession != null)
            {
                return;
            }
            try
            {
                byte[] bytes = serialTransport.ReadAvailable();


                // The foreach variable is fresh on each iteration, so each queued lambda handles
                // its own packet.
                foreach (byte[] packet in jsonExtractor.Append(bytes))
                {
                    PostToUi(() => HandlePacket(packet));
                }
            }
            catch (Exception ex)
            {
                // Read or extraction errors are logged here and shown on the UI thread, because a
                // message box must not be raised from the port's thread.
                Console.WriteLine("SunnyUI接收异常" + ex.Message);
                PostToUi(() => MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Decodes one extracted packet as UTF-8 and parses it only if it starts with '{'. Parse
        /// errors are logged to the console, and nothing is shown to the user.
        /// </summary>
        private void HandlePacket(byte[] bytes)
        {
            string data = Encoding.UTF8.GetString(bytes);
            Console.WriteLine("SunnyUI数据：" + data);

            try
            {
                // An empty packet makes data[0] throw, and the catch below logs it.
                if (!data[0].Equals('{'))
                {
                    return;
                }
                JObject json = JObject.Parse(data);
                SafeHandlePacket(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SunnyUI解析异常" + ex.Message);
            }
        }

        /// <summary>
        /// Queues work with BeginInvoke, so the caller never blocks on the UI thread. Work is
        /// dropped if the window handle does not exist yet or the form is already disposed.
        /// </summary>
        private void PostToUi(Action action)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(delegate
            {
                // The form may be disposed between queueing and running, so this is checked again
                // at run time.
                if (!IsDisposed)
                {
                    action();
                }
            }));
        }

        /// <summary>
        /// Passes the packet to the presenter first, so the store already holds any new device info
        /// or table head when the steps below read it. PkgID 1 may set the default metric, PkgID 1
        /// or 7 refresh headers and chart title, and PkgID 7 releases a pending read-all.
        /// </summary>
        private void SafeHandlePacket(JObject packet)
        {
            try
            {
                presenter.HandlePacket(packet);
                JToken pkgId = packet["PkgID"];
                // A PkgID that cannot be cast to int throws here, and the error is shown in a
                // message box by the catch.
                if (pkgId != null && (int)pkgId == 1)
                {
                    ApplyDefaultMetricFromDevice(packet);
                }
                if (pkgId != null && ((int)pkgId == 1 ||
                    (int)pkgId == 7))
                {
                    ApplyDynamicMetadataFromDevice();
                }
                if (pkgId != null && (int)pkgId == 7)
                {
                    ContinuePendingReadAll();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SunnyUI处理报文异常" + ex);
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Sends a heartbeat frame on every tick while the standalone port is open, and stops the
        /// timer once the port is closed.
        /// </summary>
        private void HeartTimer_Tick(object sender, EventArgs e)
        {
            if (sharedSession != null)
            {
                return;
            }
            if (serialTransport == null || !serialTransport.IsOpen)
            {
                heartTimer.Enabled = false;
                return;
            }
            try
            {
                serialTransport.Write(DeviceProtocolService.BuildHeartBeat());
            }
            catch (Exception ex)
            {
                // The timer is paused while the modal error box is open so further ticks cannot
                // stack more boxes, then it resumes and tries again on the next tick.
                heartTimer.Enabled = false;
                MessageBox.Show(ex.Message, LanguageManager.GetString("Message_Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                heartTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Clears all records and the table head, cancels any pending read-all and asks the device
        /// for its info again, so the grid is rebuilt from the fresh reply.
        /// </summary>
        private void RefreshDeviceInfo()
        {
            if (!EnsureConnected(true))
            {
                return;
            }
            recordStore.ResetAll();
            ResetRecordView();
            ResetChart();
            SetExportEnabled(false);
            CancelPendingReadAll();
            RequestDeviceInfo();
        }

        /// <summary>
        /// If the grid has no reliable columns yet, it first requests device info and waits for the
        /// PkgID 7 reply or the 1500 ms timer before sending the read-all command.
        /// </summary>
        private void ReadAllRecords()
        {
            if (!EnsureConnected(false))
            {
                return;
            }
            if (NeedDeviceTableHeadBeforeReadAll())
            {
                // The store's records are cleared now, so the grid and chart show empty while
                // waiting. Read, Clear and Refresh stay disabled until receiving finishes.
                pendingReadAllAfterTableHead = true;
                recordStore.ResetRecords();
                RefreshGroupFilterOptions(true);
                RefreshDashboard(true);
                SetExportEnabled(false);
                btnReadAll.Enabled = false;
                btnClear.Enabled = false;
                btnRefresh.Enabled = false;
                RequestDeviceInfo();
                // Stop then Start restarts the full 1500 ms countdown even if an earlier wait was
                // still running.
                pendingReadAllTimer.Stop();
                pendingReadAllTimer.Start();
                return;
            }
            BeginReadAllRecords();
        }

        /// <summary>
        /// Empties the records and the view, then sends the get-all command through the session or
        /// the raw transport. Buttons stay disabled until SetReceiveFinishedState enables them
        /// again.
        /// </summary>
        private void BeginReadAllRecords()
        {
            recordStore.ResetRecords();
            RefreshGroupFilterOptions(true);
            RefreshDashboard(true);
            SetExportEnabled(false);
            if (sharedSession != null)
            {
                sharedSession.RequestAllRecords();
            }
            else
            {
                serialTransport.Write(DeviceProtocolService.BuildGetAllRecords());
            }
            btnReadAll.Enabled = false;
            btnClear.Enabled = false;
            btnRefresh.Enabled = false;
        }

        /// <summary>
        /// A table head that is missing or only inferred, or a grid without columns, counts as not
        /// ready for a read-all.
        /// </summary>
        private bool NeedDeviceTableHeadBeforeReadAll()
        {
            return !recordStore.HasTableHead || recordStore.IsTableHeadInferred || dgvRecords.Columns.Count == 0;
        }

        /// <summary>
        /// Called for every PkgID 7 packet, and does nothing unless a read-all is waiting. The flag
        /// is cleared before starting, so a later timer tick does not start a second read.
        /// </summary>
        private void ContinuePendingReadAll()
        {
            if (!pendingReadAllAfterTableHead)
            {
                return;
            }
            pendingReadAllAfterTableHead = false;
            pendingReadAllTimer.Stop();
            BeginReadAllRecords();
        }

        private void CancelPendingReadAll()
        {
            pendingReadAllAfterTableHead = false;
            if (pendingReadAllTimer != null)
            {
                pendingReadAllTimer.Stop();
            }
        }

        /// <summary>
        /// Fallback path when no PkgID 7 arrives in time. It starts the read with whatever table
        /// head the store has.
        /// </summary>
        private void PendingReadAllTimer_Tick(object sender, EventArgs e)
        {
            pendingReadAllTimer.Stop();
            if (!pendingReadAllAfterTableHead)
            {
                return;
            }
            pendingReadAllAfterTableHead = false;
            BeginReadAllRecords();
        }

        /// <summary>
        /// Sends the clear command only after the user confirms. Nothing local is cleared here.
        /// </summary>
        private void ClearRecords()
        {
            if (!EnsureConnected(false))
            {
                return;
            }
            if (UIMessageBox.ShowAsk(LanguageManager.GetString("Clear_AllRecord_Confirm_Message")))
            {
                if (sharedSession != null)
                {
                    sharedSession.ClearAllRecords();
                }
                else
                {
                    serialTransport.Write(DeviceProtocolService.BuildClearAllRecords());
                }
            }
        }
        /// <summary>
        /// Export flow: check data, pick a group in ReportConfigForm, aggregate, choose a file,
        /// then write the workbook on a background task. Each early return leaves the UI unchanged.
        /// </summary>
        private async void ExportRecords()
        {
            if (!EnsureConnected(true))
            {
                return;
            }
            if (!recordStore.HasRecords || !recordStore.HasTableHead)
            {
                MessageBox.Show(LanguageManager.GetString("Message_NoData"));
                return;
            }

            // An empty group list means no record can be grouped, so no report is offered.
            IList<string> groups = HistoryDashboardService.GetGroups(recordStore.Records, recordStore.TableHead);
            if (groups.Count == 0)
            {
                MessageBox.Show(LanguageManager.GetString("Report_NoDataMessage"));
                return;
            }

            ReportConfiguration configuration;
            using (ReportConfigForm configForm = new ReportConfigForm(groups))
            {
                if (configForm.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                configuration = configForm.Configuration;
            }

            ReportDataModel report = ReportService.Aggregate(recordStore.Records, recordStore.TableHead, configuration.Group);
            // A chosen group with zero batteries after aggregation is treated as no data.
            if (report.BatteryCount == 0)
            {
                MessageBox.Show(LanguageManager.GetString("Report_NoDataMessage"));
                return;
            }

            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Title = LanguageManager.GetString("ReportConfigForm_Title");
                saveFileDialog.Filter = LanguageManager.GetString("Export_ExcelFilter");
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.DefaultExt = "xlsx";
                saveFileDialog.AddExtension = true;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.FileName = LanguageManager.GetString("Report_DefaultFileName") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");

                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string localFilePath = saveFileDialog.FileName;
                // Forces the .xlsx extension whatever the user typed, for example "report.txt"
                // becomes "report.xlsx".
                if (!string.Equals(Path.GetExtension(localFilePath), ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    localFilePath = Path.ChangeExtension(localFilePath, ".xlsx");
                }

                // Everything the export needs is collected on the UI thread before Task.Run.
                // ToList builds a separate list, so the background task does not enumerate the
                // live store.
                JObject[] exportTableHead = recordStore.TableHead;
                List<JObject> exportRecords = HistoryDashboardService
                    .FilterByGroup(recordStore.Records, recordStore.TableHead, configuration.Group)
                    .ToList();
                ReportLabels reportLabels = ReportLabels.Current();
                string worksheetName = LanguageManager.GetString("Report_WorksheetName");

                try
                {
                    // Export is disabled and the wait cursor shown only while the task runs. The
                    // finally block restores both on success and on failure.
                    btnExport.Enabled = false;
                    UseWaitCursor = true;
                    await Task.Run(() => ExcelExportService.ExportReport(
                        localFilePath,
                        exportTableHead,
                        exportRecords,
                        configuration,
                        report,
                        reportLabels,
                        worksheetName));
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, LanguageManager.GetString("Report_GenerateErrorMessage"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    UseWaitCursor = false;
                    btnExport.Enabled = true;
                }

                UIMessageBox.ShowSuccess(LanguageManager.GetString("Report_GenerateSuccessMessage"));

                if (MessageBox.Show(LanguageManager.GetString("Message_OpenNow"), LanguageManager.GetString("Message_Notice"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    try
                    {
                        Process.Start(localFilePath);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.Message, LanguageManager.GetString("Message_Error"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }
        /// <summary>
        /// Toggles between en-US and zh-CN. An empty or unknown code becomes en-US. When connected,
        /// the device is also told the matching "CH" or "EN" code and asked for its info again.
        /// </summary>
        private void SwitchLanguage()
        {
            defaultLanguage = defaultLanguage == "en-US" ? "zh-CN" : "en-US";
            ApplyLanguage(defaultLanguage == "en-US");
            if (EnsureConnected(false))
            {
                SendLanguage(defaultLanguage == "zh-CN" ? "CH" : "EN");
                RequestDeviceInfoAfterLanguageSwitch();
            }
        }

        /// <summary>
        /// One-shot 200 ms timer that disposes itself on its first tick, so the device-info request
        /// goes out after the language command rather than right behind it.
        /// </summary>
        private void RequestDeviceInfoAfterLanguageSwitch()
        {
            Timer timerGet = new Timer();
            timerGet.Interval = 200;
            timerGet.Tick += new EventHandler(delegate (object sender, EventArgs args)
            {
                timerGet.Stop();
                timerGet.Dispose();
                if (EnsureConnected(false))
                {
                    RequestDeviceInfo();
                }
            });
            timerGet.Start();
        }

        private void SendLanguage(string language)
        {
            if (sharedSession != null)
            {
                sharedSession.SendLanguage(language);
                return;
            }
            serialTransport.Write(DeviceProtocolService.BuildSetLanguage(language));
        }

        /// <summary>
        /// Connected means the current transport exists and is open. In shared mode this is the
        /// session's transport.
        /// </summary>
        private bool EnsureConnected(bool showMessage)
        {
            if (serialTransport != null && serialTransport.IsOpen)
            {
                return true;
            }
            if (showMessage)
            {
                MessageBox.Show(LanguageManager.GetString("Message_NoCon"));
            }
            return false;
        }

        /// <summary>
        /// Page changes made by the form itself (RefreshDashboard, ResetRecordView) are ignored
        /// here because those methods render on their own.
        /// </summary>
        private void PagerRecords_PageChanged(object sender, object pagingSource, int pageIndex, int count)
        {
            if (updatingDashboardControls)
            {
                return;
            }
            RenderRecordPage(pageIndex);
        }

        /// <summary>
        /// A new group filter rebuilds filteredRecords and jumps back to page 1.
        /// </summary>
        private void CbGroupFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!updatingDashboardControls)
            {
                RefreshDashboard(true);
            }
        }

        /// <summary>
        /// CheckedChanged fires for both radios, the one unchecked and the one checked. Acting only
        /// on the checked one redraws once per switch.
        /// </summary>
        private void MetricRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UIRadioButton radioButton = sender as UIRadioButton;
            if (updatingDashboardControls || radioButton == null || !radioButton.Checked)
            {
                return;
            }
            UpdateChartMetadataFromDevice();
            RenderRecordPage(pagerRecords.ActivePage);
        }

        /// <summary>
        /// Rebuilds the combo with "All" (value null) followed by the store's groups. When
        /// resetSelection is false the previous group is reselected ignoring case, and if that
        /// group no longer exists the selection falls back to "All" at index 0.
        /// </summary>
        private void RefreshGroupFilterOptions(bool resetSelection)
        {
            string selectedValue = resetSelection ? null : GetSelectedGroup();
            IList<string> groups = HistoryDashboardService.GetGroups(recordStore.Records, recordStore.TableHead);

            updatingDashboardControls = true;
            try
            {
                cbGroupFilter.Items.Clear();
                cbGroupFilter.Items.Add(new GroupFilterOption(null, LanguageManager.GetString("MainSunnyForm_FilterAll_Text")));
                foreach (string group in groups)
                {
                    cbGroupFilter.Items.Add(new GroupFilterOption(group, group));
                }

                int selectedIndex = 0;
                if (!string.IsNullOrWhiteSpace(selectedValue))
                {
                    for (int i = 1; i < cbGroupFilter.Items.Count; i++)
                    {
                        GroupFilterOption option = cbGroupFilter.Items[i] as GroupFilterOption;
                        if (option != null && string.Equals(option.Value, selectedValue, StringComparison.OrdinalIgnoreCase))
                        {
                            selectedIndex = i;
                            break;
                        }
                    }
                }
                cbGroupFilter.SelectedIndex = selectedIndex;
            }
            finally
            {
                updatingDashboardControls = false;
            }
        }

        /// <summary>
        /// Leaves only the "All" entry, used when the table head is cleared and no groups can be
        /// computed.
        /// </summary>
        private void ResetGroupFilterOptions()
        {
            updatingDashboardControls = true;
            try
            {
                cbGroupFilter.Items.Clear();
                cbGroupFilter.Items.Add(new GroupFilterOption(null, LanguageManager.GetString("MainSunnyForm_FilterAll_Text")));
                cbGroupFilter.SelectedIndex = 0;
            }
            finally
            {
                updatingDashboardControls = false;
            }
        }

        private string GetSelectedGroup()
        {
            GroupFilterOption option = cbGroupFilter.SelectedItem as GroupFilterOption;
            return option == null ? null : option.Value;
        }

        private DashboardMetric GetSelectedMetric()
        {
            return rbMetricVoltage.Checked ? DashboardMetric.Voltage : DashboardMetric.InternalResistance;
        }

        /// <summary>
        /// Sets the radios from the device's ChartParam, falling back to the session's ChartParam
        /// when the packet has none. If the value does not map to a chart field, nothing changes
        /// and a later packet may still set it.
        /// </summary>
        private void ApplyDefaultMetricFromDevice(JObject deviceInfo)
        {
            if (chartMetricInitializedFromDevice)
            {
                return;
            }

            JToken token = DeviceFieldMapper.GetValue(deviceInfo, new string[] { "ChartParam" });
            string chartParam = token == null ? null : token.ToString().Trim();
            if (string.IsNullOrWhiteSpace(chartParam) && sharedSession != null)
            {
                chartParam = sharedSession.ChartParam;
            }

            DeviceField field;
            if (!DeviceFieldMapper.TryGetChartField(chartParam, out field))
            {
                return;
            }

            // Only a Voltage field selects voltage. Any other mapped field selects internal
            // resistance.
            DashboardMetric metric = field == DeviceField.Voltage ? DashboardMetric.Voltage : DashboardMetric.InternalResistance;
            updatingDashboardControls = true;
            try
            {
                rbMetricResistance.Checked = metric == DashboardMetric.InternalResistance;
                rbMetricVoltage.Checked = metric == DashboardMetric.Voltage;
                chartMetricInitializedFromDevice = true;
            }
            finally
            {
                updatingDashboardControls = false;
            }
        }

        /// <summary>
        /// Recomputes filteredRecords from the store and the selected group, updates the pager,
        /// then renders one page. With resetPage false the current page is kept, but raised to at
        /// least 1 and capped at totalPages.
        /// </summary>
        private void RefreshDashboard(bool resetPage)
        {
            filteredRecords.Clear();
            filteredRecords.AddRange(HistoryDashboardService
                .FilterByGroup(recordStore.Records, recordStore.TableHead, GetSelectedGroup()));

            int totalPages = PaginationService.GetTotalPages(filteredRecords.Count, PageSize);
            int targetPage = resetPage ? 1 : Math.Min(Math.Max(pagerRecords.ActivePage, 1), totalPages);

            updatingDashboardControls = true;
            try
            {
                pagerRecords.PageSize = PageSize;
                // TotalCount never goes below one page, so with 0 records the pager still shows a
                // single page (TotalCount 10).
                pagerRecords.TotalCount = Math.Max(filteredRecords.Count, PageSize);
                pagerRecords.ActivePage = targetPage;
                ApplyPaginationLanguage(defaultLanguage == "en-US");
            }
            finally
            {
                updatingDashboardControls = false;
            }

            RenderRecordPage(targetPage);
        }

        /// <summary>
        /// Fills the fixed PageSize grid rows from one page of filteredRecords and redraws the
        /// chart from the same slice. Without a table head or columns, it clears the grid and shows
        /// the empty chart.
        /// </summary>
        private void RenderRecordPage(int pageNo)
        {
            if (!recordStore.HasTableHead || dgvRecords.Columns.Count == 0)
            {
                dgvRecords.Rows.Clear();
                UpdateChartForCurrentPage(new List<JObject>());
                return;
            }
            IList<JObject> currentPageData = PaginationService.GetPage(filteredRecords, pageNo, PageSize);
            // The grid is padded up to PageSize rows and never shrunk, so row i always exists
            // below.
            while (dgvRecords.Rows.Count < PageSize)
            {
                dgvRecords.Rows.Add();
            }

            for (int i = 0; i < PageSize; i++)
            {
                if (i >= currentPageData.Count)
                {
                    // Rows past the page's data are blanked with an all-null array sized to the
                    // column count.
                    dgvRecords.Rows[i].SetValues(new object[dgvRecords.Columns.Count]);
                    continue;
                }
                // Cell j is read using the key of the table head's j-th item, which relies on the
                // columns having been added in table-head order.
                for (int j = 0; j < recordStore.TableHead.Length; j++)
                {
                    string key = (string)recordStore.TableHead[j]["item"];
                    dgvRecords.Rows[i].Cells[j].Value = currentPageData[i][key];
                }
            }
            UpdateChartForCurrentPage(currentPageData);
        }

        /// <summary>
        /// Remaining capacity is derived rather than read: for example TotalRec 500 and Used 120
        /// show 380. Casting fails if either field is missing or not numeric.
        /// </summary>
        public void ShowDeviceInfo(JObject deviceInfo)
        {
            LabelTotalValue.Text = (string)deviceInfo["TotalRec"];
            LabelUsedValue.Text = (string)deviceInfo["Used"];
            LabelRemainValue.Text = "" + ((int)deviceInfo["TotalRec"] - (int)deviceInfo["Used"]);
            LabelDeviceNameValue.Text = (string)deviceInfo["DevName"];
            LabelDeviceVersionValue.Text = (string)deviceInfo["DevVer"];
        }

        /// <summary>
        /// Removes both rows and columns, so a later NeedDeviceTableHeadBeforeReadAll sees no
        /// columns. The pager returns to a single empty page 1.
        /// </summary>
        public void ResetRecordView()
        {
            dgvRecords.Rows.Clear();
            dgvRecords.Columns.Clear();
            filteredRecords.Clear();
            ResetGroupFilterOptions();
            pagerRecords.PageSize = PageSize;
            pagerRecords.TotalCount = PageSize;
            pagerRecords.ActivePage = 1;
            ApplyPaginationLanguage(defaultLanguage == "en-US");
            ResetChart();
        }

        public void SetExportEnabled(bool enabled)
        {
            btnExport.Enabled = enabled;
        }

        /// <summary>
        /// Columns are keyed by item, which ApplyDeviceGridHeaders later uses to find them. Sorting
        /// is disabled so the grid rows stay in page order.
        /// </summary>
        public void AddTableColumn(string item, string name, int index)
        {
            dgvRecords.Columns.Add(item, name);
            dgvRecords.Columns[index].SortMode = DataGridViewColumnSortMode.NotSortable;

            this.dgvRecords.ColumnHeadersHeight = 35;
        }

        public bool HasRecordColumns
        {
            get
            {
                return dgvRecords.Columns.Count > 0;
            }
        }

        public void AddRecordToFirstPage(JObject record, JObject[] tableHead, int rowIndex)
        {
        }

        /// <summary>
        /// The page arguments are not used. The view recomputes paging itself from the store,
        /// keeping the current group and page.
        /// </summary>
        public void SetPageValue(int currentPage, int totalPages)
        {
            RefreshGroupFilterOptions(false);
            RefreshDashboard(false);
        }

        /// <summary>
        /// End of a receive: re-enables the commands, including Export, and redraws with the
        /// selection and page kept.
        /// </summary>
        public void SetReceiveFinishedState()
        {
            btnReadAll.Enabled = true;
            btnClear.Enabled = true;
            btnRefresh.Enabled = true;
            btnExport.Enabled = true;
            pagerRecords.Enabled = true;
            RefreshGroupFilterOptions(false);
            RefreshDashboard(false);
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
        /// Adopts the presenter's new baud rate before closing. In shared mode the close disposes
        /// the session and closes this form.
        /// </summary>
        public void ClosePortForBaudRateChange()
        {
            BaudRate = presenter.BaudRate;
            ClosePortFromUi();
        }

        /// <summary>
        /// Standalone mode sends the raw get-info frame with version "1.0.0". Shared mode asks the
        /// session for the device config instead.
        /// </summary>
        public void RequestDeviceInfo()
        {
            if (sharedSession != null)
            {
                sharedSession.RequestDeviceConfig();
                return;
            }
            serialTransport.Write(DeviceProtocolService.BuildGetDeviceInfo("1.0.0"));
        }

        public bool SwitchToSunnyMode()
        {
            return false;
        }

        /// <summary>
        /// Draws one bar per record on the current page, coloured by the record's result, and keeps
        /// each record's raw metric string as a bar label. Layout is suspended while the series is
        /// rebuilt.
        /// </summary>
        private void UpdateChartForCurrentPage(IList<JObject> pageData)
        {
            barChartData.SuspendLayout();
            try
            {
                ClearChartData();

                // An empty page shows the single "--" placeholder bar instead of an empty axis.
                if (pageData == null || pageData.Count == 0)
                {
                    barChartData.SetRawValueLabels(Array.Empty<string>());
                    EnsureChartPlaceholder();
                    RefreshChartSafely();
                    return;
                }

                // Offset of the page's first record, for example page 3 gives 20, so the first bar
                // gets position 21 when GetRecordId is called.
                int start = Math.Max(0, (pagerRecords.ActivePage - 1) * PageSize);
                DashboardMetric metric = GetSelectedMetric();
                List<string> rawLabels = new List<string>(pageData.Count);

                for (int i = 0; i < pageData.Count; i++)
                {
                    JObject record = pageData[i];
                    string label = HistoryDashboardService.GetRecordId(record, recordStore.TableHead, start + i + 1);
                    double value = HistoryDashboardService.GetMetricValue(record, recordStore.TableHead, metric);
                    rawLabels.Add(HistoryDashboardService.GetMetricRawString(record, recordStore.TableHead, metric));
                    Color color = HistoryDashboardService.GetResultColor(record, recordStore.TableHead);

                    barChartData.Option.XAxis.Data.Add(label);
                    chartSeries.AddData(label, value, color);
                }

                barChartData.SetRawValueLabels(rawLabels);
                RefreshChartSafely();
            }
            finally
            {
                barChartData.ResumeLayout(false);
            }
        }

        /// <summary>
        /// Does nothing before InitializeChart has created the series. After that it shows only the
        /// placeholder.
        /// </summary>
        private void ResetChart()
        {
            if (chartSeries != null)
            {
                ClearChartData();
                EnsureChartPlaceholder();
                RefreshChartSafely();
            }
        }

        /// <summary>
        /// Sets up a chart with a single bar series and no title, legend or value text. Later
        /// updates only clear and refill this series.
        /// </summary>
        private void InitializeChart()
        {
            barChartData.Option.Series.Clear();
            barChartData.Option.XAxis.Data.Clear();
            barChartData.Option.FixedSeriesCount = 1;

            chartSeries = new UIBarSeries(0);
            chartSeries.Name = LanguageManager.GetString("Form1_TableTitle_Text");
            barChartData.Option.ShowValue = false;
            barChartData.Option.AddSeries(chartSeries);
            barChartData.Option.Title.Text = string.Empty;
            barChartData.Option.Legend.Clear();

            EnsureChartPlaceholder();
            RefreshChartSafely();
        }

        /// <summary>
        /// Clears the axis categories, scale lines, raw labels and series points together, so they
        /// cannot drift out of step.
        /// </summary>
        private void ClearChartData()
        {
            barChartData.Option.XAxis.Data.Clear();
            barChartData.Option.XAxisScaleLines.Clear();
            barChartData.Option.YAxisScaleLines.Clear();
            barChartData.SetRawValueLabels(Array.Empty<string>());
            if (chartSeries != null)
            {
                chartSeries.Clear();
            }
        }

        /// <summary>
        /// Adds a "--" category with value 0 so the chart shows one empty slot.
        /// </summary>
        private void EnsureChartPlaceholder()
        {
            if (chartSeries != null)
            {
                barChartData.Option.XAxis.Data.Add("--");
                chartSeries.AddData("--", 0d);
            }
        }

        private void RefreshChartSafely()
        {
            if (barChartData == null || barChartData.IsDisposed)
            {
                return;
            }
            barChartData.Refresh();
        }

        /// <summary>
        /// Shows port name and baud rate when the transport is open, otherwise a disconnected text,
        /// in the current language. The baud rate comes from the session in shared mode.
        /// </summary>
        private void UpdatePortInfoLabel()
        {
            if (lblPortInfo == null)
            {
                return;
            }
            bool isEnglish = defaultLanguage == "en-US";
            if (serialTransport != null && serialTransport.IsOpen)
            {
                int baudRate = sharedSession != null ? sharedSession.BaudRate : BaudRate;
                lblPortInfo.Text = (isEnglish ? "Connected:" : "已连接:") + serialTransport.PortName + " - " + baudRate;
            }
            else
            {
                lblPortInfo.Text = isEnglish ? "Disconnected" : "未连接";
            }
        }

        /// <summary>
        /// Sets the global language, applies the resource strings to the form, then overrides some
        /// texts with fixed strings. The overrides come last so they win over the resources.
        /// </summary>
        private void ApplyLanguage(bool isEnglish)
        {
            LanguageManager.SetLanguage(isEnglish ? "en-US" : "zh-CN");
            defaultLanguage = LanguageManager.CurrentLanguageCode;
            LanguageManager.ApplyLanguageToForm(this);
            this.lblGroupFilter.Text = LanguageManager.GetString("MainSunnyForm_FilterGroup_Text");
            this.lblChartMetric.Text = LanguageManager.GetString("MainSunnyForm_Metric_Text");
            this.btnExport.Text = LanguageManager.GetString("MainSunnyForm_ReportButton_Text");
            this.rbMetricResistance.Text = LanguageManager.GetString("MainSunnyForm_MetricResistance_Text");
            this.rbMetricVoltage.Text = LanguageManager.GetString("MainSunnyForm_MetricVoltage_Text");
            // Rebuilds the combo so the "All" entry is shown in the new language, keeping the
            // current group.
            RefreshGroupFilterOptions(false);
            btnReadAll.Text = isEnglish ? "Read All" : "读取全部";
            btnClear.Text = isEnglish ? "Clear" : "清空";
            btnRefresh.Text = isEnglish ? "Refresh" : "刷新";
            btnDisconnect.Text = isEnglish ? "Disconnect & Return" : "断开并返回";
            uiTitlePanel2.Text = isEnglish ? "Records" : "历史记录";
            lblUsed.Text = isEnglish ? "Used:" : "已用:";
            lblRemain.Text = isEnglish ? "Remain:" : "剩余:";
            lblTotal.Text = isEnglish ? "Total:" : "总共:";
            lblDeviceName.Text = isEnglish ? "Device Name:" : "设备名称:";
            lblDeviceVersion.Text = isEnglish ? "Device Version:" : "设备版本:";
            ApplyLanguageLayout(isEnglish);
            ApplyPaginationLanguage(isEnglish);
            UpdatePortInfoLabel();
            ApplyDynamicMetadataFromDevice();
        }

        /// <summary>
        /// Moves labels and values sideways for the longer English captions. The pixel values match
        /// the row positions used for each language.
        /// </summary>
        private void ApplyLanguageLayout(bool isEnglish)
        {
            lblUsed.Size = new Size(isEnglish ? 58 : 50, lblUsed.Height);
            LabelUsedValue.Location = new Point(isEnglish ? 74 : 59, LabelUsedValue.Top);

            lblRemain.Size = new Size(isEnglish ? 72 : 50, lblRemain.Height);
            lblRemain.Location = new Point(isEnglish ? 126 : 124, lblRemain.Top);
            LabelRemainValue.Location = new Point(isEnglish ? 198 : 168, LabelRemainValue.Top);

            lblTotal.Size = new Size(isEnglish ? 58 : 50, lblTotal.Height);
            lblTotal.Location = new Point(isEnglish ? 256 : 249, lblTotal.Top);
            LabelTotalValue.Location = new Point(isEnglish ? 314 : 293, LabelTotalValue.Top);

            lblDeviceName.Size = new Size(isEnglish ? 118 : 100, lblDeviceName.Height);
            LabelDeviceNameValue.Location = new Point(isEnglish ? 132 : 98, LabelDeviceNameValue.Top);

            lblDeviceVersion.Size = new Size(isEnglish ? 132 : 100, lblDeviceVersion.Height);
            lblDeviceVersion.Location = new Point(isEnglish ? 344 : 316, lblDeviceVersion.Top);
            LabelDeviceVersionValue.Location = new Point(isEnglish ? 476 : 399, LabelDeviceVersionValue.Top);
        }

        /// <summary>
        /// Finds the pager's inner controls by name and sets their captions. Any control it does
        /// not find is skipped.
        /// </summary>
        private void ApplyPaginationLanguage(bool isEnglish)
        {
            pagerRecords.ShowText = true;
            pagerRecords.AccessibleName = isEnglish ? "Record pagination" : "记录分页";
            SetControlText(pagerRecords, "uiLabel1", isEnglish ? "Page" : "第");
            SetControlText(pagerRecords, "uiLabel2", isEnglish ? "" : "页");
            SetControlText(pagerRecords, "b0", isEnglish ? "Prev" : "上一页");
            SetControlText(pagerRecords, "b16", isEnglish ? "Next" : "下一页");
            SetControlText(pagerRecords, "btnSelect", isEnglish ? "Go" : "选择");
            pagerRecords.Invalidate();
        }

        /// <summary>
        /// Searches the whole child tree and changes only the first match.
        /// </summary>
        private static void SetControlText(Control parent, string controlName, string text)
        {
            Control[] controls = parent.Controls.Find(controlName, true);
            if (controls.Length > 0)
            {
                controls[0].Text = text;
            }
        }

        private void ApplyDynamicMetadataFromDevice()
        {
            ApplyDeviceGridHeaders();
            UpdateChartMetadataFromDevice();
        }

        /// <summary>
        /// Replaces grid header texts with the table head's display names, using the item when a
        /// name is blank. Items with no matching column are skipped.
        /// </summary>
        private void ApplyDeviceGridHeaders()
        {
            if (!recordStore.HasTableHead || dgvRecords.Columns.Count == 0)
            {
                return;
            }

            int count = Math.Min(recordStore.TableHead.Length, dgvRecords.Columns.Count);
            for (int i = 0; i < count; i++)
            {
                string item = (string)recordStore.TableHead[i]["item"];
                string name = (string)recordStore.TableHead[i]["name"];
                if (!dgvRecords.Columns.Contains(item))
                {
                    continue;
                }
                dgvRecords.Columns[item].HeaderText = string.IsNullOrWhiteSpace(name) ? item : name;
            }
        }

        /// <summary>
        /// Sets the chart panel title and series name to the selected metric's text, then
        /// invalidates the chart so it repaints.
        /// </summary>
        private void UpdateChartMetadataFromDevice()
        {
            string title = GetSelectedMetric() == DashboardMetric.Voltage
                ? LanguageManager.GetString("MainSunnyForm_MetricVoltage_Text")
                : LanguageManager.GetString("MainSunnyForm_MetricResistance_Text");
            uiTitlePanel1.Text = title;
            if (chartSeries != null)
            {
                chartSeries.Name = title;
            }
            if (barChartData != null)
            {
                barChartData.Invalidate();
            }
        }

        /// <summary>
        /// Stops the heartbeat and disposes the container, which also disposes both timers and
        /// serialPort1. The extractor is disposed only in standalone mode.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                heartTimer?.Stop();

                if (sharedSession == null)
                {
                    jsonExtractor.Dispose();
                }

                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Skipped at design time. Otherwise it takes the language that LanguageManager already
        /// holds.
        /// </summary>
        private void InitializeLanguage()
        {
            if (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }
            defaultLanguage = LanguageManager.CurrentLanguageCode;
            ApplyLanguage(LanguageManager.IsEnglish);
        }
        /// <summary>
        /// Combo item pairing a group value with its display text. A null Value stands for "All",
        /// and ToString supplies the text the combo shows.
        /// </summary>
        private sealed class GroupFilterOption
        {
            public GroupFilterOption(string value, string displayName)
            {
                Value = value;
                DisplayName = displayName;
            }
            public string Value { get; private set; }

            public string DisplayName { get; private set; }

            public override string ToString()
            {
                return DisplayName;
            }
        }
    }
}
