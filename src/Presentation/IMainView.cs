using Newtonsoft.Json.Linq;

namespace DORVOTIA.Presentation
{
    /// <summary>主界面展示状态，由主窗口实现。</summary>
    internal interface IMainView
    {
        /// <summary>展示设备信息面板。</summary>
        void ShowDeviceInfo(JObject deviceInfo);

        /// <summary>重置历史记录视图（清空数据集/表格/分页）。</summary>
        void ResetRecordView();

        /// <summary>控制历史记录导出入口是否可用。</summary>
        void SetExportEnabled(bool enabled);

        /// <summary>向历史记录表格添加一列。</summary>
        void AddTableColumn(string item, string name, int index);

        /// <summary>是否已配置历史记录表格列。</summary>
        bool HasRecordColumns { get; }

        /// <summary>向第 1 页添加一条记录并按参数类型格式化。</summary>
        void AddRecordToFirstPage(JObject record, JObject[] tableHead, int rowIndex);

        /// <summary>更新分页控件显示。</summary>
        void SetPageValue(int currentPage, int totalPages);

        /// <summary>把设备状态页切到"数据接收完成"文案。</summary>
        void SetReceiveFinishedState();

        /// <summary>弹出设备数据接收完成提示。</summary>
        void NotifyReceiveFinished();

        /// <summary>弹出设备数据清除完成提示。</summary>
        void NotifyClearFinished();

        /// <summary>波特率变化已应用，提示用户重新连接。</summary>
        void NotifyBaudRateChanged();

        /// <summary>由界面关闭活动串口以完成波特率切换。</summary>
        void ClosePortForBaudRateChange();

        /// <summary>请求界面发送设备信息读取请求。</summary>
        void RequestDeviceInfo();

        /// <summary>切换到 SunnyUI 界面。</summary>
        bool SwitchToSunnyMode();
    }
}
