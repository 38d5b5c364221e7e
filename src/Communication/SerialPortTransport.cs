/*
 * Thin wrapper over a SerialPort it does not own: it opens with a name and baud rate, closes if
 * open, reads whatever is buffered, and writes bytes while logging them to the console. It holds
 * no state besides the port, so every property reads or writes the port directly, and the caller
 * controls the port's lifetime and disposal.
 */
using System;
using System.IO.Ports;
using Newtonsoft.Json.Linq;

namespace DORVOTIA.Communication
{
    /// <summary>
    /// 串口传输层：封装 System.IO.Ports.SerialPort 的打开/关闭/读/写操作。
    /// </summary>
    internal sealed class SerialPortTransport
    {
        private readonly SerialPort serialPort; // 底层串口实例，向外部注入，不负责创建/销毁生命周期

        /// <summary>
        /// 用已有的 SerialPort 实例构造传输层，串口的创建和生命周期仍由调用方管理。
        /// </summary>
        /// <param name="serialPort">底层串口实例。</param>
        /// <exception cref="ArgumentNullException">当 serialPort 为 null 时抛出。</exception>
        public SerialPortTransport(SerialPort serialPort)
        {
            this.serialPort = serialPort ?? throw new ArgumentNullException("serialPort");
        }

        /// <summary>串口是否已打开。</summary>
        public bool IsOpen
        {
            get { return serialPort.IsOpen; }
        }

        /// <summary>当前串口名称。</summary>
        public string PortName
        {
            get { return serialPort.PortName; }
            // SerialPort throws if its name is changed while the port is open.
            set { serialPort.PortName = value; }
        }

        /// <summary>当前波特率。</summary>
        public int BaudRate
        {
            get { return serialPort.BaudRate; }
            set { serialPort.BaudRate = value; }
        }

        /// <summary>输入缓冲区中待读取的字节数。</summary>
        public int BytesToRead
        {
            get { return serialPort.BytesToRead; }
        }

        /// <summary>
        /// 设置串口名和波特率后打开串口。
        /// </summary>
        /// <param name="portName">串口名称，如 COM3。</param>
        /// <param name="baudRate">波特率。</param>
        public void Open(string portName, int baudRate)
        {
            // Name and baud rate are applied just before opening; SerialPort.Open throws if the
            // port is missing or in use, and the port stays closed.
            serialPort.PortName = portName;
            serialPort.BaudRate = baudRate;
            serialPort.Open();
        }

        /// <summary>关闭串口（未打开时忽略）。</summary>
        public void Close()
        {
            // Guarded so that closing a port that is already closed, or was never opened, does
            // nothing.
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }

        /// <summary>
        /// 读取当前输入缓冲区中的所有可用字节。
        /// </summary>
        /// <returns>读取到的字节数组，无可读数据时返回长度为 0 的数组。</returns>
        public byte[] ReadAvailable()
        {
            // Reads only what is buffered now, without waiting for more; a count of zero yields an
            // empty array, which JsonStreamExtractor.Append ignores.
            var count = serialPort.BytesToRead;
            if (count <= 0)
            {
                return new byte[0];
            }

            var buffer = new byte[count];
            var actual = serialPort.Read(buffer, 0, count);
            // Read can return fewer bytes than requested, so the array is shrunk to the bytes
            // actually read.
            if (actual != count)
            {
                Array.Resize(ref buffer, actual);
            }

            return buffer;
        }

        /// <summary>
        /// 将字节数组写入串口（发送 JSON 数据帧）。
        /// </summary>
        /// <param name="data">待发送的字节数组。</param>
        public void Write(byte[] data)
        {
            // Null or empty data sends nothing and does not throw.
            if (data == null || data.Length == 0)
            {
                return;
            }

            // The bytes are decoded only for logging: valid JSON is printed indented and anything
            // else is printed raw, and in both cases the original array is written unchanged.
            var jsonStr = System.Text.Encoding.UTF8.GetString(data);
            try
            {
                var jsonParsed = JToken.Parse(jsonStr);
                Console.WriteLine("发送的JSON: " + jsonParsed.ToString());
            }
            catch
            {
                Console.WriteLine("发送的原始数据: " + jsonStr);
            }

            serialPort.Write(data, 0, data.Length);
        }
    }
}
