namespace DORVOTIA
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.TablePanel = new System.Windows.Forms.Panel();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.PanelButton = new System.Windows.Forms.Panel();
            this.ButtonDisCon = new System.Windows.Forms.Button();
            this.ButtonClear = new System.Windows.Forms.Button();
            this.ButtonExport = new System.Windows.Forms.Button();
            this.ButtonAllData = new System.Windows.Forms.Button();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.TableTitle = new System.Windows.Forms.Label();
            this.PanelRec = new System.Windows.Forms.Panel();
            this.LabelTotalValue = new System.Windows.Forms.Label();
            this.LabelRemainValue = new System.Windows.Forms.Label();
            this.LabelUsedValue = new System.Windows.Forms.Label();
            this.LabelTotal = new System.Windows.Forms.Label();
            this.ButtonRefresh = new System.Windows.Forms.Button();
            this.LabelRemain = new System.Windows.Forms.Label();
            this.LabelUsed = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.DeviceVersionValue = new System.Windows.Forms.Label();
            this.DeviceNameValue = new System.Windows.Forms.Label();
            this.LanguageLabel = new System.Windows.Forms.Label();
            this.DeviceVersion = new System.Windows.Forms.Label();
            this.DeviceName = new System.Windows.Forms.Label();
            this.HeartTimer = new System.Windows.Forms.Timer(this.components);
            this.LabelPage = new System.Windows.Forms.Label();
            this.ButtonHome = new System.Windows.Forms.Label();
            this.ButtonEnd = new System.Windows.Forms.Label();
            this.ButtonPre = new System.Windows.Forms.Label();
            this.ButtonNext = new System.Windows.Forms.Label();
            this.PageValue = new System.Windows.Forms.Label();
            this.PanelTable = new System.Windows.Forms.Panel();
            this.lblPortInfo = new System.Windows.Forms.Label();
            this.TablePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.PanelButton.SuspendLayout();
            this.PanelRec.SuspendLayout();
            this.panel1.SuspendLayout();
            this.PanelTable.SuspendLayout();
            this.SuspendLayout();
            // 
            // TablePanel
            // 
            this.TablePanel.BackColor = System.Drawing.SystemColors.Window;
            this.TablePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TablePanel.Controls.Add(this.dataGridView1);
            this.TablePanel.Location = new System.Drawing.Point(13, 69);
            this.TablePanel.Name = "TablePanel";
            this.TablePanel.Size = new System.Drawing.Size(588, 363);
            this.TablePanel.TabIndex = 0;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.White;
            this.dataGridView1.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Menu;
            this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView1.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.GrayText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView1.ColumnHeadersHeight = 10;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.Padding = new System.Windows.Forms.Padding(10);
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.Size = new System.Drawing.Size(585, 320);
            this.dataGridView1.TabIndex = 0;
            // 
            // PanelButton
            // 
            this.PanelButton.Controls.Add(this.ButtonDisCon);
            this.PanelButton.Controls.Add(this.ButtonClear);
            this.PanelButton.Controls.Add(this.ButtonExport);
            this.PanelButton.Controls.Add(this.ButtonAllData);
            this.PanelButton.Location = new System.Drawing.Point(617, 160);
            this.PanelButton.Name = "PanelButton";
            this.PanelButton.Size = new System.Drawing.Size(142, 338);
            this.PanelButton.TabIndex = 2;
            // 
            // ButtonDisCon
            // 
            this.ButtonDisCon.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.ButtonDisCon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonDisCon.Enabled = false;
            this.ButtonDisCon.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonDisCon.ForeColor = System.Drawing.SystemColors.Desktop;
            this.ButtonDisCon.Location = new System.Drawing.Point(16, 13);
            this.ButtonDisCon.Name = "ButtonDisCon";
            this.ButtonDisCon.Size = new System.Drawing.Size(107, 39);
            this.ButtonDisCon.TabIndex = 6;
            this.ButtonDisCon.Text = "断开连接";
            this.ButtonDisCon.UseVisualStyleBackColor = false;
            this.ButtonDisCon.Click += new System.EventHandler(this.ButtonDisCon_Click);
            // 
            // ButtonClear
            // 
            this.ButtonClear.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.ButtonClear.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonClear.Enabled = false;
            this.ButtonClear.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonClear.ForeColor = System.Drawing.SystemColors.Desktop;
            this.ButtonClear.Location = new System.Drawing.Point(16, 267);
            this.ButtonClear.Name = "ButtonClear";
            this.ButtonClear.Size = new System.Drawing.Size(107, 39);
            this.ButtonClear.TabIndex = 5;
            this.ButtonClear.Text = "清空数据";
            this.ButtonClear.UseVisualStyleBackColor = false;
            this.ButtonClear.Click += new System.EventHandler(this.ButtonClear_Click);
            // 
            // ButtonExport
            // 
            this.ButtonExport.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.ButtonExport.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonExport.Enabled = false;
            this.ButtonExport.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonExport.ForeColor = System.Drawing.SystemColors.Desktop;
            this.ButtonExport.Location = new System.Drawing.Point(16, 186);
            this.ButtonExport.Name = "ButtonExport";
            this.ButtonExport.Size = new System.Drawing.Size(107, 39);
            this.ButtonExport.TabIndex = 3;
            this.ButtonExport.Text = "导出";
            this.ButtonExport.UseVisualStyleBackColor = false;
            this.ButtonExport.Click += new System.EventHandler(this.ButtonExport_Click);
            // 
            // ButtonAllData
            // 
            this.ButtonAllData.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.ButtonAllData.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonAllData.Enabled = false;
            this.ButtonAllData.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonAllData.ForeColor = System.Drawing.SystemColors.Desktop;
            this.ButtonAllData.Location = new System.Drawing.Point(16, 102);
            this.ButtonAllData.Name = "ButtonAllData";
            this.ButtonAllData.Size = new System.Drawing.Size(107, 39);
            this.ButtonAllData.TabIndex = 4;
            this.ButtonAllData.Text = "获取数据";
            this.ButtonAllData.UseVisualStyleBackColor = false;
            this.ButtonAllData.Click += new System.EventHandler(this.ButtonAllData_Click);
            // 
            // serialPort1
            // 
            this.serialPort1.BaudRate = 115200;
            this.serialPort1.PortName = "-1";
            this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
            // 
            // TableTitle
            // 
            this.TableTitle.AutoSize = true;
            this.TableTitle.Font = new System.Drawing.Font("黑体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.TableTitle.Location = new System.Drawing.Point(251, 27);
            this.TableTitle.Name = "TableTitle";
            this.TableTitle.Size = new System.Drawing.Size(89, 20);
            this.TableTitle.TabIndex = 5;
            this.TableTitle.Text = "历史记录";
            // 
            // PanelRec
            // 
            this.PanelRec.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.PanelRec.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.PanelRec.Controls.Add(this.LabelTotalValue);
            this.PanelRec.Controls.Add(this.LabelRemainValue);
            this.PanelRec.Controls.Add(this.LabelUsedValue);
            this.PanelRec.Controls.Add(this.LabelTotal);
            this.PanelRec.Controls.Add(this.ButtonRefresh);
            this.PanelRec.Controls.Add(this.LabelRemain);
            this.PanelRec.Controls.Add(this.LabelUsed);
            this.PanelRec.Location = new System.Drawing.Point(13, 458);
            this.PanelRec.Name = "PanelRec";
            this.PanelRec.Size = new System.Drawing.Size(588, 40);
            this.PanelRec.TabIndex = 7;
            // 
            // LabelTotalValue
            // 
            this.LabelTotalValue.AutoSize = true;
            this.LabelTotalValue.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LabelTotalValue.Location = new System.Drawing.Point(374, 8);
            this.LabelTotalValue.Name = "LabelTotalValue";
            this.LabelTotalValue.Size = new System.Drawing.Size(19, 19);
            this.LabelTotalValue.TabIndex = 14;
            this.LabelTotalValue.Text = "0";
            // 
            // LabelRemainValue
            // 
            this.LabelRemainValue.AutoSize = true;
            this.LabelRemainValue.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LabelRemainValue.Location = new System.Drawing.Point(210, 8);
            this.LabelRemainValue.Name = "LabelRemainValue";
            this.LabelRemainValue.Size = new System.Drawing.Size(19, 19);
            this.LabelRemainValue.TabIndex = 13;
            this.LabelRemainValue.Text = "0";
            // 
            // LabelUsedValue
            // 
            this.LabelUsedValue.AutoSize = true;
            this.LabelUsedValue.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LabelUsedValue.Location = new System.Drawing.Point(67, 8);
            this.LabelUsedValue.Name = "LabelUsedValue";
            this.LabelUsedValue.Size = new System.Drawing.Size(19, 19);
            this.LabelUsedValue.TabIndex = 12;
            this.LabelUsedValue.Text = "0";
            // 
            // LabelTotal
            // 
            this.LabelTotal.AutoSize = true;
            this.LabelTotal.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LabelTotal.Location = new System.Drawing.Point(312, 8);
            this.LabelTotal.Name = "LabelTotal";
            this.LabelTotal.Size = new System.Drawing.Size(69, 19);
            this.LabelTotal.TabIndex = 11;
            this.LabelTotal.Text = "总共：";
            // 
            // ButtonRefresh
            // 
            this.ButtonRefresh.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.ButtonRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonRefresh.Enabled = false;
            this.ButtonRefresh.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonRefresh.ForeColor = System.Drawing.SystemColors.Desktop;
            this.ButtonRefresh.Location = new System.Drawing.Point(488, 4);
            this.ButtonRefresh.Name = "ButtonRefresh";
            this.ButtonRefresh.Size = new System.Drawing.Size(77, 28);
            this.ButtonRefresh.TabIndex = 10;
            this.ButtonRefresh.Text = "刷新";
            this.ButtonRefresh.UseVisualStyleBackColor = false;
            this.ButtonRefresh.Click += new System.EventHandler(this.ButtonRefresh_Click);
            // 
            // LabelRemain
            // 
            this.LabelRemain.AutoSize = true;
            this.LabelRemain.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LabelRemain.Location = new System.Drawing.Point(136, 8);
            this.LabelRemain.Name = "LabelRemain";
            this.LabelRemain.Size = new System.Drawing.Size(69, 19);
            this.LabelRemain.TabIndex = 9;
            this.LabelRemain.Text = "剩余：";
            // 
            // LabelUsed
            // 
            this.LabelUsed.AutoSize = true;
            this.LabelUsed.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LabelUsed.Location = new System.Drawing.Point(4, 8);
            this.LabelUsed.Name = "LabelUsed";
            this.LabelUsed.Size = new System.Drawing.Size(69, 19);
            this.LabelUsed.TabIndex = 8;
            this.LabelUsed.Text = "已用：";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.panel1.Controls.Add(this.DeviceVersionValue);
            this.panel1.Controls.Add(this.DeviceNameValue);
            this.panel1.Controls.Add(this.LanguageLabel);
            this.panel1.Controls.Add(this.DeviceVersion);
            this.panel1.Controls.Add(this.DeviceName);
            this.panel1.Location = new System.Drawing.Point(-3, 527);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(786, 35);
            this.panel1.TabIndex = 8;
            // 
            // DeviceVersionValue
            // 
            this.DeviceVersionValue.AutoSize = true;
            this.DeviceVersionValue.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.DeviceVersionValue.Location = new System.Drawing.Point(601, 10);
            this.DeviceVersionValue.Name = "DeviceVersionValue";
            this.DeviceVersionValue.Size = new System.Drawing.Size(0, 16);
            this.DeviceVersionValue.TabIndex = 13;
            // 
            // DeviceNameValue
            // 
            this.DeviceNameValue.AutoSize = true;
            this.DeviceNameValue.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.DeviceNameValue.Location = new System.Drawing.Point(140, 9);
            this.DeviceNameValue.Name = "DeviceNameValue";
            this.DeviceNameValue.Size = new System.Drawing.Size(0, 16);
            this.DeviceNameValue.TabIndex = 12;
            // 
            // LanguageLabel
            // 
            this.LanguageLabel.AutoSize = true;
            this.LanguageLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LanguageLabel.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LanguageLabel.ForeColor = System.Drawing.SystemColors.Highlight;
            this.LanguageLabel.Location = new System.Drawing.Point(720, 7);
            this.LanguageLabel.Name = "LanguageLabel";
            this.LanguageLabel.Size = new System.Drawing.Size(59, 19);
            this.LanguageLabel.TabIndex = 11;
            this.LanguageLabel.Text = "中/En";
            this.LanguageLabel.Click += new System.EventHandler(this.LanguageLabel_Click);
            // 
            // DeviceVersion
            // 
            this.DeviceVersion.AutoSize = true;
            this.DeviceVersion.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.DeviceVersion.Location = new System.Drawing.Point(468, 10);
            this.DeviceVersion.Name = "DeviceVersion";
            this.DeviceVersion.Size = new System.Drawing.Size(87, 16);
            this.DeviceVersion.TabIndex = 10;
            this.DeviceVersion.Text = "设备版本：";
            // 
            // DeviceName
            // 
            this.DeviceName.AutoSize = true;
            this.DeviceName.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.DeviceName.Location = new System.Drawing.Point(27, 9);
            this.DeviceName.Name = "DeviceName";
            this.DeviceName.Size = new System.Drawing.Size(87, 16);
            this.DeviceName.TabIndex = 9;
            this.DeviceName.Text = "设备名称：";
            // 
            // HeartTimer
            // 
            this.HeartTimer.Interval = 5000;
            this.HeartTimer.Tick += new System.EventHandler(this.HeartTimer_Tick);
            // 
            // LabelPage
            // 
            this.LabelPage.AutoSize = true;
            this.LabelPage.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LabelPage.Location = new System.Drawing.Point(3, 8);
            this.LabelPage.Name = "LabelPage";
            this.LabelPage.Size = new System.Drawing.Size(109, 19);
            this.LabelPage.TabIndex = 6;
            this.LabelPage.Text = "当前页数：";
            // 
            // ButtonHome
            // 
            this.ButtonHome.AutoSize = true;
            this.ButtonHome.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonHome.Enabled = false;
            this.ButtonHome.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonHome.Location = new System.Drawing.Point(206, 9);
            this.ButtonHome.Name = "ButtonHome";
            this.ButtonHome.Size = new System.Drawing.Size(49, 19);
            this.ButtonHome.TabIndex = 7;
            this.ButtonHome.Text = "首页";
            this.ButtonHome.Click += new System.EventHandler(this.ButtonHome_Click);
            // 
            // ButtonEnd
            // 
            this.ButtonEnd.AutoSize = true;
            this.ButtonEnd.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonEnd.Enabled = false;
            this.ButtonEnd.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonEnd.Location = new System.Drawing.Point(516, 9);
            this.ButtonEnd.Name = "ButtonEnd";
            this.ButtonEnd.Size = new System.Drawing.Size(49, 19);
            this.ButtonEnd.TabIndex = 8;
            this.ButtonEnd.Text = "尾页";
            this.ButtonEnd.Click += new System.EventHandler(this.ButtonEnd_Click);
            // 
            // ButtonPre
            // 
            this.ButtonPre.AutoSize = true;
            this.ButtonPre.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonPre.Enabled = false;
            this.ButtonPre.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonPre.Location = new System.Drawing.Point(301, 8);
            this.ButtonPre.Name = "ButtonPre";
            this.ButtonPre.Size = new System.Drawing.Size(69, 19);
            this.ButtonPre.TabIndex = 9;
            this.ButtonPre.Text = "上一页";
            this.ButtonPre.Click += new System.EventHandler(this.ButtonPre_Click);
            // 
            // ButtonNext
            // 
            this.ButtonNext.AutoSize = true;
            this.ButtonNext.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonNext.Enabled = false;
            this.ButtonNext.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ButtonNext.Location = new System.Drawing.Point(412, 9);
            this.ButtonNext.Name = "ButtonNext";
            this.ButtonNext.Size = new System.Drawing.Size(69, 19);
            this.ButtonNext.TabIndex = 10;
            this.ButtonNext.Text = "下一页";
            this.ButtonNext.Click += new System.EventHandler(this.ButtonNext_Click);
            // 
            // PageValue
            // 
            this.PageValue.AutoSize = true;
            this.PageValue.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.PageValue.Location = new System.Drawing.Point(107, 8);
            this.PageValue.Name = "PageValue";
            this.PageValue.Size = new System.Drawing.Size(39, 19);
            this.PageValue.TabIndex = 11;
            this.PageValue.Text = "1/1";
            // 
            // PanelTable
            // 
            this.PanelTable.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.PanelTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.PanelTable.Controls.Add(this.PageValue);
            this.PanelTable.Controls.Add(this.ButtonNext);
            this.PanelTable.Controls.Add(this.ButtonPre);
            this.PanelTable.Controls.Add(this.ButtonEnd);
            this.PanelTable.Controls.Add(this.ButtonHome);
            this.PanelTable.Controls.Add(this.LabelPage);
            this.PanelTable.Location = new System.Drawing.Point(13, 391);
            this.PanelTable.Name = "PanelTable";
            this.PanelTable.Size = new System.Drawing.Size(588, 40);
            this.PanelTable.TabIndex = 6;
            // 
            // lblPortInfo
            // 
            this.lblPortInfo.Location = new System.Drawing.Point(615, 123);
            this.lblPortInfo.Name = "lblPortInfo";
            this.lblPortInfo.Size = new System.Drawing.Size(144, 25);
            this.lblPortInfo.TabIndex = 9;
            this.lblPortInfo.Text = "串口信息";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(783, 560);
            this.Controls.Add(this.lblPortInfo);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.PanelRec);
            this.Controls.Add(this.PanelTable);
            this.Controls.Add(this.TableTitle);
            this.Controls.Add(this.PanelButton);
            this.Controls.Add(this.TablePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.TablePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.PanelButton.ResumeLayout(false);
            this.PanelRec.ResumeLayout(false);
            this.PanelRec.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.PanelTable.ResumeLayout(false);
            this.PanelTable.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel TablePanel;
        private System.Windows.Forms.Panel PanelButton;
        private System.Windows.Forms.Button ButtonAllData;
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.Button ButtonExport;
        private System.Windows.Forms.Button ButtonClear;
        private System.Windows.Forms.Label TableTitle;
        private System.Windows.Forms.Panel PanelRec;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label LabelRemain;
        private System.Windows.Forms.Label LabelUsed;
        private System.Windows.Forms.Label LabelTotal;
        private System.Windows.Forms.Button ButtonRefresh;
        private System.Windows.Forms.Label DeviceVersion;
        private System.Windows.Forms.Label DeviceName;
        private System.Windows.Forms.Timer HeartTimer;
        private System.Windows.Forms.Label LabelPage;
        private System.Windows.Forms.Label ButtonHome;
        private System.Windows.Forms.Label ButtonEnd;
        private System.Windows.Forms.Label ButtonPre;
        private System.Windows.Forms.Label ButtonNext;
        private System.Windows.Forms.Label PageValue;
        private System.Windows.Forms.Panel PanelTable;
        private System.Windows.Forms.Label LanguageLabel;
        private System.Windows.Forms.Label LabelTotalValue;
        private System.Windows.Forms.Label LabelRemainValue;
        private System.Windows.Forms.Label LabelUsedValue;
        private System.Windows.Forms.Button ButtonDisCon;
        private System.Windows.Forms.Label DeviceVersionValue;
        private System.Windows.Forms.Label DeviceNameValue;
        private System.Windows.Forms.Label lblPortInfo;
    }
}
