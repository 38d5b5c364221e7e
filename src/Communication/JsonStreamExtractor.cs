/*
 * Splits a raw byte stream into complete top-level JSON objects by counting braces, keeping any
 * unfinished tail for the next call. Append, Reset, Dispose and the timeout callback all take
 * receiveLock, because Append runs on the serial receive thread while the callback runs on a
 * thread-pool timer. Each Append restarts a one-shot silence timer; if no bytes arrive for
 * silentTimeoutMs, the leftover half object is dropped so that a frame cut off mid-transfer cannot
 * merge with the next one. Bytes before the first '{' are discarded, and the buffer is trimmed
 * once it grows past maxBufferLength.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DORVOTIA.Communication
{
    /// <summary>
    /// 从串口接收字节流中提取 JSON 对象。
    /// 线程安全地累积字节流，按大括号配对提取完整 JSON 对象字节数组，
    /// 并用一个静默超时 Timer 清理长时间无新数据的残留半包。
    /// </summary>
    internal sealed class JsonStreamExtractor : IDisposable
    {
        private readonly List<byte> receiveBuffer = new List<byte>(); // 持续累积接收字节
        private readonly object receiveLock = new object(); // 保护接收缓冲访问
        private readonly int maxBufferLength;
        private readonly int silentTimeoutMs;
        /// <summary>
        /// Created lazily by the first Append as a one-shot timer and rearmed on every Append.
        /// </summary>
        private Timer receiveTimeoutTimer; // 接收静默超时清理器
        /// <summary>
        /// Lets the timeout callback tell whether bytes arrived after the timer fired but before
        /// the callback got the lock.
        /// </summary>
        private readonly Stopwatch silentWatch = new Stopwatch(); // 距最近一次收到数据的时长

        /// <summary>
        /// 创建 JSON 流提取器。
        /// </summary>
        /// <param name="maxBufferLength">缓冲区最大长度，超出则清理，默认 4096。</param>
        /// <param name="silentTimeoutMs">接收静默超时毫秒数，默认 200ms。</param>
        public JsonStreamExtractor(int maxBufferLength = 4096, int silentTimeoutMs = 200)
        {
            this.maxBufferLength = maxBufferLength;
            this.silentTimeoutMs = silentTimeoutMs;
        }

        /// <summary>
        /// 追加一批接收字节，返回本次新完整解析出的 JSON 字节数组列表。
        /// 追加后自动恢复静默超时计时；超出最大长度时清理。
        /// 线程安全。
        /// </summary>
        /// <param name="buffer">串口接收到的字节数组（可为 null 或空）。</param>
        /// <returns>完整 JSON 字节数组列表。</returns>
        public List<byte[]> Append(byte[] buffer)
        {
            var results = new List<byte[]>();
            // Empty input neither touches the buffer nor rearms the timer.
            if (buffer == null || buffer.Length == 0)
            {
                return results;
            }

            lock (receiveLock)
            {
                // Rearmed before extraction so the silence window always counts from the latest
                // bytes.
                ResetTimeoutTimer();
                receiveBuffer.AddRange(buffer);
                ExtractJsonPackets(results);
                // Trimming runs after extraction, so only bytes that stay unparsed count toward
                // the limit.
                TrimOversizedBuffer();
            }

            return results;
        }

        /// <summary>
        /// 清空接收缓冲和静默超时计时器（关闭串口/断开时调用）。
        /// 线程安全。
        /// </summary>
        public void Reset()
        {
            lock (receiveLock)
            {
                receiveBuffer.Clear();
                if (receiveTimeoutTimer != null)
                {
                    // Disarms the timer without disposing it, so the next Append can rearm the
                    // same timer.
                    receiveTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// 循环查找并解析所有完整 JSON 对象，完成后缓冲区保留剩余不完整尾部。
        /// </summary>
        private void ExtractJsonPackets(List<byte[]> packets)
        {
            // Example: the buffer ab{"x":1}{"y" gives start 2 and drops "ab". The end is then
            // found at index 6 of the remaining bytes, so the 7-byte object is emitted and the
            // loop stops at the unfinished {"y", which stays buffered.
            while (receiveBuffer.Count > 0)
            {
                var start = FindFirstObjectStart();
                if (start < 0)
                {
                    // With no '{' anywhere, no object can start, so all bytes are discarded.
                    receiveBuffer.Clear();
                    break;
                }

                if (start > 0)
                {
                    Console.WriteLine("丢弃JSON前非法数据：" + start);
                    receiveBuffer.RemoveRange(0, start);
                }

                var end = FindCompleteJsonObjectEnd();
                if (end < 0)
                {
                    // An incomplete object is kept whole until more bytes arrive or the silence
                    // timeout drops it.
                    break;
                }

                packets.Add(receiveBuffer.GetRange(0, end + 1).ToArray());
                receiveBuffer.RemoveRange(0, end + 1);
            }
        }

        /// <summary>寻找缓冲中第一个 '{' 的索引，找不到返回 -1。</summary>
        private int FindFirstObjectStart()
        {
            for (int i = 0; i < receiveBuffer.Count; i++)
            {
                if (receiveBuffer[i] == '{')
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// 以大括号配对方式查找从当前缓冲起始点起第一个完整 JSON 对象的末尾下标（闭合的 '}'）。
        /// 跳过字符串内的大括号，处理转义。找不到完整对象返回 -1。
        /// </summary>
        private int FindCompleteJsonObjectEnd()
        {
            // Called only with a '{' at index 0, so the first '}' that brings depth back to zero
            // ends that object. Braces inside quoted strings are ignored and a backslash makes the
            // next byte inert, so {"a":"\"}"} ends at its last byte. Every byte of a multi-byte
            // UTF-8 character is 0x80 or above, so none of them match these ASCII checks.
            var depth = 0;
            var inString = false;
            var escaped = false;
            for (int i = 0; i < receiveBuffer.Count; i++)
            {
                var value = receiveBuffer[i];

                if (inString)
                {
                    if (escaped)
                    {
                        escaped = false;
                    }
                    else if (value == '\\')
                    {
                        escaped = true;
                    }
                    else if (value == '"')
                    {
                        inString = false;
                    }
                    continue;
                }

                if (value == '"')
                {
                    inString = true;
                }
                else if (value == '{')
                {
                    depth++;
                }
                else if (value == '}')
                {
                    depth--;
                    if (depth == 0)
                    {
                        return i;
                    }
                    if (depth < 0)
                    {
                        return -1;
                    }
                }
            }

            return -1;
        }

        /// <summary>缓冲超过最大长度时，保留最后一个 JSON 起点之后的数据，否则清空。</summary>
        private void TrimOversizedBuffer()
        {
            // Example with the default limit of 4096: 5000 buffered bytes whose last '{' is at
            // index 4900 keep only the final 100 bytes, starting at that '{'.
            if (receiveBuffer.Count <= maxBufferLength)
            {
                return;
            }

            var lastStart = receiveBuffer.LastIndexOf((byte)'{');
            if (lastStart >= 0)
            {
                Console.WriteLine("接收缓存超过上限，保留最后一个JSON起点后数据：" + (receiveBuffer.Count - lastStart));
                receiveBuffer.RemoveRange(0, lastStart);
            }
            else
            {
                Console.WriteLine("接收缓存超过上限且无JSON起点，已清空");
                receiveBuffer.Clear();
            }
        }

        /// <summary>
        /// 每次收到数据时重新开始静默超时计时，首次调用时创建计时器。
        /// </summary>
        private void ResetTimeoutTimer()
        {
            silentWatch.Restart();
            if (receiveTimeoutTimer == null)
            {
                // A due time of silentTimeoutMs with period Infinite makes the timer fire once;
                // Change with the same values restarts that single countdown.
                receiveTimeoutTimer = new Timer(
                    OnSilentTimeout, null, silentTimeoutMs, Timeout.Infinite);
            }
            else
            {
                receiveTimeoutTimer.Change(silentTimeoutMs, Timeout.Infinite);
            }
        }

        /// <summary>接收静默超时回调：清理缓冲中残留的未闭合半包。</summary>
        private void OnSilentTimeout(object state)
        {
            // Runs on a thread-pool thread and takes the same lock as Append, so it never clears
            // the buffer in the middle of an extraction.
            lock (receiveLock)
            {
                if (receiveBuffer.Count > 0)
                {
                    // 回调排队等锁期间又收到了新数据：静默未满，按剩余时长重新计时
                    var remainingMs = silentTimeoutMs - silentWatch.ElapsedMilliseconds;
                    // With 200 ms, a callback that gets the lock 50 ms after the latest Append
                    // computes 150 and waits that long instead of dropping the data.
                    if (remainingMs > 0)
                    {
                        receiveTimeoutTimer.Change(remainingMs, Timeout.Infinite);
                        return;
                    }
                    Console.WriteLine("串口接收静默超时，丢弃未闭合半包：" + receiveBuffer.Count);
                    receiveBuffer.Clear();
                }
            }
        }

        /// <summary>释放静默超时计时器并清空接收缓冲。</summary>
        public void Dispose()
        {
            lock (receiveLock)
            {
                if (receiveTimeoutTimer != null)
                {
                    receiveTimeoutTimer.Dispose();
                    // Set to null so that Reset and a repeated Dispose skip the disposed timer.
                    receiveTimeoutTimer = null;
                }
                receiveBuffer.Clear();
            }
        }
    }
}
