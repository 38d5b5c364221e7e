/*
 * Owns one serial port, turns its incoming bytes into device JSON packets, and sends request
 * frames and a periodic heartbeat. SerialPortTransport reads the bytes on the port's DataReceived
 * thread and JsonStreamExtractor splits them into objects. Each complete object is parsed, folded
 * into session state (DeviceInfo, CachedDeviceConfig, Mode, ChartParam) and then raised as
 * PacketReceived. Any failure on that path is raised as CommunicationError instead of being
 * thrown. Open must come before the send methods and StartHeartbeat, because Write throws while
 * the port is closed. After Dispose, Open, StartHeartbeat and every send method throw
 * ObjectDisposedException, while Close returns silently.
 */
using System;
using System.IO.Ports;
using System.Linq;
using DORVOTIA.Presentation;
using Newtonsoft.Json.Linq;

using DORVOTIA.Protocol;
using DORVOTIA.Services;

namespace DORVOTIA.Communication
{
    /// <summary>
    /// 设备会话：串口连接、数据解析与事件分发。
    /// </summary>
    internal sealed class DeviceSession : IDisposable
    {
        public const int DefaultBaudRate = 115200;
        public const string DefaultChartParam = "IR";
        /// <summary>
        /// Version string sent in the device-info request frame built in RequestDeviceConfig.
        /// </summary>
        private const string AppVersion = "1.0.0";

        /// <summary>
        /// Created and disposed here; the transport only borrows it, so Dispose must dispose it
        /// after the transport has closed it.
        /// </summary>
        private readonly SerialPort serialPort;      // 串口资源
        private readonly SerialPortTransport transport; // 统一的串口传输层
        /// <summary>
        /// Used by the receive thread and by Open and Close; its own lock guards the buffer, so
        /// Reset can run while data is arriving.
        /// </summary>
        private readonly JsonStreamExtractor jsonExtractor; // 接收缓冲与静默超时清理
        /// <summary>
        /// A WinForms timer raises Tick on the UI thread through the message loop, so heartbeats
        /// are sent there and not on the receive thread.
        /// </summary>
        private readonly System.Windows.Forms.Timer heartTimer; // 心跳定时器
        private bool disposed;

        public DeviceSession()
        {
            serialPort = new SerialPort
            {
                BaudRate = DefaultBaudRate,
                PortName = "-1"
            };
            // Subscribed once for the object's lifetime; Open and Close reuse this same port, so
            // reconnecting never adds a second handler.
            serialPort.DataReceived += SerialPort_DataReceived;

            transport = new SerialPortTransport(serialPort);
            jsonExtractor = new JsonStreamExtractor();

            RecordStore = new RecordStore();
            BaudRate = DefaultBaudRate;

            heartTimer = new System.Windows.Forms.Timer();
            // One heartbeat every 5000 ms, for as long as the timer is started and the port stays
            // open.
            heartTimer.Interval = 5000;
            heartTimer.Tick += HeartTimer_Tick;
        }

        /// <summary>收到一帧设备 JSON 后触发。</summary>
        public event EventHandler<DevicePacketEventArgs> PacketReceived;

        /// <summary>串口读写或 JSON 解析异常后触发。</summary>
        public event EventHandler<DeviceSessionErrorEventArgs> CommunicationError;

        /// <summary>串口被主动关闭后触发。</summary>
        public event EventHandler Disconnected;

        /// <summary>串口传输层。</summary>
        public SerialPortTransport Transport
        {
            get { return transport; }
        }

        /// <summary>当前连接的记录集。</summary>
        public RecordStore RecordStore { get; private set; }

        /// <summary>串口是否已打开。</summary>
        public bool IsOpen
        {
            get { return transport.IsOpen; }
        }

        /// <summary>当前串口名称。</summary>
        public string PortName
        {
            get { return transport.PortName; }
        }

        /// <summary>当前波特率。</summary>
        public int BaudRate { get; private set; }

        /// <summary>当前测量模式。</summary>
        public int Mode { get; private set; }

        /// <summary>当前曲线参数。</summary>
        public string ChartParam { get; private set; }

        /// <summary>最近一次收到的设备信息包。</summary>
        public JObject DeviceInfo { get; private set; }

        /// <summary>最近一次收到的配置回复。</summary>
        public JObject CachedDeviceConfig { get; private set; }

        /// <summary>设置串口名与波特率后打开串口。</summary>
        public void Open(string portName, int baudRate)
        {
            ThrowIfDisposed();
            if (string.IsNullOrWhiteSpace(portName))
            {
                throw new ArgumentException("串口不能为空。", "portName");
            }

            // Reopening closes the current port directly rather than through Close(), so no
            // Disconnected event is raised and the heartbeat timer is not stopped.
            if (transport.IsOpen)
            {
                transport.Close();
            }

            // State from the previous device is cleared before opening, so if transport.Open
            // throws, the old DeviceInfo, config and handshake are already gone and BaudRate
            // already holds the new value.
            BaudRate = baudRate;
            DeviceInfo = null;
            CachedDeviceConfig = null;
            Mode = 0;
            ChartParam = null;
            transport.Open(portName, baudRate);
            // Drops any half frame the extractor kept from an earlier connection.
            jsonExtractor.Reset();
        }

        /// <summary>应用连接握手结果。</summary>
        public void ApplyHandshake(int mode, string chartParam)
        {
            // Only mode 2 carries a chart parameter: mode 2 with "  V " gives "V", mode 2 with
            // null or blanks falls back to "IR", and any other mode leaves ChartParam null.
            Mode = mode;
            if (mode == 2)
            {
                ChartParam = string.IsNullOrWhiteSpace(chartParam)
                    ? DefaultChartParam
                    : chartParam.Trim();
            }
            else
            {
                ChartParam = null;
            }
        }

        /// <summary>关闭串口。</summary>
        public void Close()
        {
            // After Dispose this returns without raising Disconnected.
            if (disposed)
            {
                return;
            }

            StopHeartbeat();
            transport.Close();
            jsonExtractor.Reset();
            // Disconnected is raised on every Close, even when the port was not open.
            OnDisconnected();
        }

        /// <summary>发送中英文切换请求。</summary>
        public void SendLanguage(string language)
        {
            Write(DeviceProtocolService.BuildSetLanguage(language));
        }

        /// <summary>发送设备配置读取请求。</summary>
        public void RequestDeviceConfig()
        {
            Write(DeviceProtocolService.BuildGetDeviceInfo(AppVersion));
        }

        /// <summary>发送设备信息读取请求。</summary>
        public void RequestDeviceInfo()
        {
            // Delegates, so both request methods put the same bytes on the wire.
            RequestDeviceConfig();
        }

        /// <summary>发送读取所有本地记录请求。</summary>
        public void RequestAllRecords()
        {
            Write(DeviceProtocolService.BuildGetAllRecords());
        }

        /// <summary>发送清空所有本地记录请求。</summary>
        public void ClearAllRecords()
        {
            Write(DeviceProtocolService.BuildClearAllRecords());
        }

        /// <summary>启动心跳定时器。</summary>
        public void StartHeartbeat()
        {
            ThrowIfDisposed();
            // Does nothing while the port is closed, so it must be called after Open; the first
            // heartbeat goes out one interval later, not right away.
            if (transport.IsOpen)
            {
                heartTimer.Start();
            }
        }

        /// <summary>停止心跳定时器。</summary>
        public void StopHeartbeat()
        {
            heartTimer.Stop();
        }

        /// <summary>发送一次心跳帧。</summary>
        public void SendHeartbeat()
        {
            Write(DeviceProtocolService.BuildHeartBeat());
        }

        /// <summary>释放会话资源。</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // Set first so that a repeated Dispose returns at once and later calls to guarded
            // methods throw.
            disposed = true;
            heartTimer.Stop();
            heartTimer.Tick -= HeartTimer_Tick;
            heartTimer.Dispose();
            // Detached before closing so that new DataReceived events no longer reach the
            // extractor, which is disposed below.
            serialPort.DataReceived -= SerialPort_DataReceived;
            transport.Close();
            jsonExtractor.Dispose();
            // The port is disposed last because transport.Close above still uses it.
            serialPort.Dispose();
        }

        private void Write(byte[] data)
        {
            ThrowIfDisposed();
            // Senders get InvalidOperationException while the port is closed; HeartTimer_Tick
            // catches it and stops the heartbeat.
            if (!transport.IsOpen)
            {
                throw new InvalidOperationException("串口尚未连接。");
            }

            transport.Write(data);
        }

        /// <summary>
        /// Runs on the SerialPort's event thread, not the UI thread, so PacketReceived and
        /// CommunicationError handlers raised from here must marshal any UI work themselves.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var rawBytes = transport.ReadAvailable();   // 统一走传输层读取
                // Append can return zero, one or several objects; the bytes of an unfinished
                // object stay buffered for the next event.
                var jsonArray = jsonExtractor.Append(rawBytes);
                foreach (var jsonBytes in jsonArray)
                {
                    try
                    {
                        var jsonStr = System.Text.Encoding.UTF8.GetString(jsonBytes);
                        var packet = JObject.Parse(jsonStr);
                        Console.WriteLine("接收的数据：" + packet.ToString());

                        // State is updated before the event, so handlers already see the new
                        // DeviceInfo, Mode or ChartParam for this packet.
                        UpdateSessionState(packet);
                        OnPacketReceived(packet);
                    }
                    catch (Exception ex)
                    {
                        // 单帧解析失败只报告该帧，同批其余帧照常处理
                        OnCommunicationError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers read failures outside the per-frame loop, such as a read on a port that
                // was just closed.
                OnCommunicationError(ex);
            }
        }

        /// <summary>
        /// Packets without a PkgID, or whose PkgID text is not an integer, leave state untouched
        /// and are still forwarded to PacketReceived. PkgID 7 is deep-cloned so that handlers
        /// changing the forwarded packet do not alter the cached copy. PkgID 1 is stored as the
        /// same instance that handlers receive.
        /// </summary>
        private void UpdateSessionState(JObject packet)
        {
            var pkgIdToken = packet["PkgID"];
            if (pkgIdToken == null)
            {
                return;
            }

            int pkgId;
            if (!int.TryParse(pkgIdToken.ToString(), out pkgId))
            {
                return;
            }

            if (pkgId == 7)
            {
                CachedDeviceConfig = (JObject)packet.DeepClone();
                return;
            }

            if (pkgId == 1)
            {
                DeviceInfo = packet;
                var modeToken = packet["Mode"];
                // A missing Mode counts as 1, which gives no chart parameter. A Mode that cannot
                // be cast to int throws; the per-frame catch reports it as CommunicationError, and
                // this packet is not forwarded even though DeviceInfo was already replaced.
                var mode = modeToken != null ? (int)modeToken : 1;
                var deviceInfo = packet.ToObject<DeviceInfoPacket>();
                ApplyHandshake(mode, deviceInfo != null ? deviceInfo.ChartParam : null);
            }
        }

        private void HeartTimer_Tick(object sender, EventArgs e)
        {
            // Stops itself once the port has closed by any route, so a dropped connection does not
            // keep the timer ticking.
            if (!transport.IsOpen)
            {
                StopHeartbeat();
                return;
            }

            try
            {
                SendHeartbeat();
            }
            catch (Exception ex)
            {
                // A failed send stops further heartbeats; StartHeartbeat must be called again to
                // resume them.
                StopHeartbeat();
                OnCommunicationError(ex);
            }
        }

        private void OnPacketReceived(JObject packet)
        {
            // Copied to a local so that an unsubscribe on another thread between the null check
            // and the call cannot leave a null delegate; the other two raisers follow the same
            // pattern.
            var handler = PacketReceived;
            if (handler != null)
            {
                handler(this, new DevicePacketEventArgs(packet));
            }
        }

        private void OnCommunicationError(Exception exception)
        {
            var handler = CommunicationError;
            if (handler != null)
            {
                handler(this, new DeviceSessionErrorEventArgs(exception));
            }
        }

        private void OnDisconnected()
        {
            var handler = Disconnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }

    /// <summary>设备 JSON 数据包事件参数。</summary>
    internal sealed class DevicePacketEventArgs : EventArgs
    {
        public DevicePacketEventArgs(JObject packet)
        {
            Packet = packet;
        }

        public JObject Packet { get; private set; }
    }

    /// <summary>会话异常事件参数。</summary>
    internal sealed class DeviceSessionErrorEventArgs : EventArgs
    {
        public DeviceSessionErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
