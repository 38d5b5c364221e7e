/*
 * Covers the stream framing, the packets the app builds and how the presenter reacts to packets.
 * The JsonStreamExtractor tests feed UTF-8 chunks through Append and compare the whole JSON
 * objects it returns as text. The builder tests decode the packet bytes to text. The presenter
 * tests drive MainPresenter.HandlePacket against a RecordingView that logs each view call as a
 * string, so the order of calls is asserted along with the RecordStore state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using DORVOTIA.Communication;
using DORVOTIA.Presentation;
using DORVOTIA.Protocol;
using DORVOTIA.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DORVOTIA.Tests
{
    /// <summary>The rules under the serial jobs: framing, the app's packets and the presenter's packet handling.</summary>
    public class ProtocolTests
    {
        [Fact]
        public void ExtractorJoinsSplitFramesSkipsJunkAndKeepsBracesInStrings()
        {
            using (var extractor = new JsonStreamExtractor())
            {
                // The leading CR LF and 'xx' are skipped, and the '}{' inside the quoted value,
                // followed by an escaped quote, does not close the object, so nothing is complete
                // yet.
                Assert.Empty(Append(extractor, "\r\nxx{\"PkgID\":3,\"1\":\"a}{\\\""));
                // The closing quote and brace finish the first object, the next whole object
                // follows, and the trailing '{"PkgID"' stays held for the next chunk.
                Assert.Equal(new[] { "{\"PkgID\":3,\"1\":\"a}{\\\"\"}", "{\"PkgID\":4}" }, Append(extractor, "\"}\r\n{\"PkgID\":4}{\"PkgID\""));
                Assert.Equal(new[] { "{\"PkgID\":6}" }, Append(extractor, ":6}"));
            }
        }

        [Fact]
        public void ExtractorPastItsLimitKeepsOnlyTheLastFrameStart()
        {
            // Small limits make this chunk overrun the buffer; the held text is expected to be cut
            // back to the last '{', even though that brace sits inside a string, so the first
            // frame is lost.
            using (var extractor = new JsonStreamExtractor(16, 200))
            {
                Assert.Empty(Append(extractor, "{\"PkgID\":3,\"1\":\"lost{\"PkgID\":4"));
                Assert.Equal(new[] { "{\"PkgID\":4}" }, Append(extractor, "}"));
            }
        }

        [Fact]
        public void ExtractorDropsAHalfFrameOnlyAfterASilence()
        {
            using (var extractor = new JsonStreamExtractor())
            {
                Assert.Empty(Append(extractor, "{\"PkgID\":"));
                // Firing the silence callback right after data arrived must not drop the half
                // frame: the next chunk's '4}' still joins it.
                typeof(JsonStreamExtractor).GetMethod("OnSilentTimeout", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(extractor, new object[] { null });
                Assert.Equal(new[] { "{\"PkgID\":4}" }, Append(extractor, "4}{\"PkgID\":"));

                // After 400 ms with no data the held '{"PkgID":' is gone, so the leading '5}' is
                // junk and only the frame for 6 comes out.
                Thread.Sleep(400);
                Assert.Equal(new[] { "{\"PkgID\":6}" }, Append(extractor, "5}{\"PkgID\":6}"));
            }
        }

        [Fact]
        public void AppPacketsAreJsonLines()
        {
            // Each packet is compact JSON ending in a single LF.
            Assert.Equal("{\"PkgID\":2}\n", Encoding.UTF8.GetString(DeviceProtocolService.BuildGetAllRecords()));
            Assert.Equal("{\"PkgID\":5}\n", Encoding.UTF8.GetString(DeviceProtocolService.BuildClearAllRecords()));
            Assert.Equal("{\"PkgID\":8}\n", Encoding.UTF8.GetString(DeviceProtocolService.BuildHeartBeat()));
            Assert.Equal("{\"PkgID\":9,\"Language\":\"EN\"}\n", Encoding.UTF8.GetString(DeviceProtocolService.BuildSetLanguage("EN")));
            // The device-info request carries the current time as yyyy-MM-dd HH:mm:ss and the
            // version passed in.
            Assert.Matches("^\\{\"PkgID\":0,\"Time\":\"\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d\",\"Ver\":\"1.0.0\"\\}\n$",
                Encoding.UTF8.GetString(DeviceProtocolService.BuildGetDeviceInfo("1.0.0")));
        }

        [Fact]
        public void RecordBeforeAnyTableHeadGetsColumnsFromItsOwnKeys()
        {
            var view = new RecordingView();
            var store = new RecordStore();
            var presenter = new MainPresenter(view, store, 10);

            // Keys are ordered as numbers, not as strings, so '10' follows '2'; PkgID is not a
            // column, and the one record lands on row 0 of a single page.
            presenter.HandlePacket(JObject.Parse("{\"PkgID\":3,\"10\":\"x\",\"2\":\"7\",\"1\":\"A\"}"));

            Assert.Equal(new[] { "AddTableColumn 1", "AddTableColumn 2", "AddTableColumn 10", "AddRecordToFirstPage 0", "SetPageValue 1/1" }, view.Calls);
            Assert.True(store.IsTableHeadInferred);
            Assert.Equal(1, store.Count);
        }

        [Fact]
        public void ClearedPacketResetsTheRecordsAndAsksForTheDeviceInfo()
        {
            var view = new RecordingView();
            var store = new RecordStore();
            store.SetTableHead(new[] { JObject.Parse("{\"item\":\"1\",\"name\":\"组号\"}") }, false);
            store.AddRecord(JObject.Parse("{\"PkgID\":3,\"1\":\"A\"}"));
            var presenter = new MainPresenter(view, store, 10);

            // PkgID 6 must first reset the view, then disable export and ask the device for its
            // info again before notifying, and it must empty both the records and the table head.
            presenter.HandlePacket(JObject.Parse("{\"PkgID\":6}"));

            Assert.Equal(new[] { "ResetRecordView", "SetExportEnabled False", "RequestDeviceInfo", "NotifyClearFinished" }, view.Calls);
            Assert.False(store.HasRecords);
            Assert.False(store.HasTableHead);
        }

        /// <summary>
        /// Decodes each returned frame back to text so frames compare as strings.
        /// </summary>
        private static string[] Append(JsonStreamExtractor extractor, string text)
        {
            return extractor.Append(Encoding.UTF8.GetBytes(text)).Select(bytes => Encoding.UTF8.GetString(bytes)).ToArray();
        }

        private sealed class RecordingView : IMainView
        {
            /// <summary>
            /// Each view call is logged as its name plus the argument the tests assert on, in call
            /// order.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public bool HasRecordColumns
            {
                get { return Calls.Any(call => call.StartsWith("AddTableColumn")); }
            }

            public void ShowDeviceInfo(JObject deviceInfo) { Calls.Add("ShowDeviceInfo"); }

            public void ResetRecordView() { Calls.Add("ResetRecordView"); }

            public void SetExportEnabled(bool enabled) { Calls.Add("SetExportEnabled " + enabled); }

            public void AddTableColumn(string item, string name, int index) { Calls.Add("AddTableColumn " + item); }

            public void AddRecordToFirstPage(JObject record, JObject[] tableHead, int rowIndex) { Calls.Add("AddRecordToFirstPage " + rowIndex); }

            public void SetPageValue(int currentPage, int totalPages) { Calls.Add("SetPageValue " + currentPage + "/" + totalPages); }

            public void SetReceiveFinishedState() { Calls.Add("SetReceiveFinishedState"); }

            public void NotifyReceiveFinished() { Calls.Add("NotifyReceiveFinished"); }

            public void NotifyClearFinished() { Calls.Add("NotifyClearFinished"); }

            public void NotifyBaudRateChanged() { Calls.Add("NotifyBaudRateChanged"); }

            public void ClosePortForBaudRateChange() { Calls.Add("ClosePortForBaudRateChange"); }

            public void RequestDeviceInfo() { Calls.Add("RequestDeviceInfo"); }

            public bool SwitchToSunnyMode() { Calls.Add("SwitchToSunnyMode"); return false; }
        }
    }
}
