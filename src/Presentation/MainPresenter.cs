/*
 * Routes each incoming JSON packet by its integer PkgID to view updates and the shared record
 * store. Device info may switch the view's mode or change the tracked baud rate. Screen info
 * builds the table columns and stores the column definitions as the table head. Record packets are
 * stored only once both the store's table head and the view's columns exist, building them if
 * needed. Packet 4 ends a receive, and packet 6 empties the store and view and then asks the
 * device for its info again.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using DORVOTIA.Services;

namespace DORVOTIA.Presentation
{
    internal sealed class MainPresenter
    {
        private readonly IMainView view;
        private readonly RecordStore recordStore;
        private readonly int pageSize;

        public MainPresenter(IMainView view, RecordStore recordStore, int pageSize)
        {
            this.view = view ?? throw new ArgumentNullException(nameof(view));
            this.recordStore = recordStore ?? throw new ArgumentNullException(nameof(recordStore));
            this.pageSize = pageSize;
        }

        public int BaudRate { get; set; }

        public void HandlePacket(JObject packet)
        {
            // PkgID values not listed below are ignored with no view or store change.
            int pkgId = (int)packet["PkgID"];
            switch (pkgId)
            {
                case 1:
                    HandleDeviceInfo(packet);
                    break;
                case 7:
                    HandleScreenInfo(packet);
                    break;
                case 3:
                    HandleRecord(packet);
                    break;
                case 4:
                    view.SetReceiveFinishedState();
                    view.NotifyReceiveFinished();
                    break;
                case 6:
                    recordStore.ResetAll();
                    view.ResetRecordView();
                    view.SetExportEnabled(false);
                    view.RequestDeviceInfo();
                    view.NotifyClearFinished();
                    break;
            }
        }

        private void HandleDeviceInfo(JObject packet)
        {
            view.ShowDeviceInfo(packet);

            // A missing Mode counts as 1; only Mode 2 with SwitchToSunnyMode returning true skips
            // the baud rate check.
            int mode = packet["Mode"] != null ? (int)packet["Mode"] : 1;
            if (mode == 2 && view.SwitchToSunnyMode())
            {
                return;
            }

            int deviceBaudRate = (int)packet["BaudRate"];
            // BaudRate starts at 0 unless set, so e.g. a stored 9600 and a reported 115200 records
            // 115200, closes the port and notifies the user.
            if (BaudRate != deviceBaudRate)
            {
                BaudRate = deviceBaudRate;
                view.ClosePortForBaudRateChange();
                view.NotifyBaudRateChanged();
            }
        }

        private void HandleScreenInfo(JObject packet)
        {
            JArray displays = (JArray)packet["Displays"];
            JObject[] tableHead = new JObject[displays.Count];
            view.SetExportEnabled(false);
            view.ResetRecordView();

            int columnIndex = 0;
            foreach (JObject display in displays)
            {
                string key = (string)display["item"];
                string name = (string)display["name"];
                view.AddTableColumn(key, name, columnIndex);
                tableHead[columnIndex] = display;
                columnIndex++;
            }

            // false marks this head as sent by the device; EnsureRecordColumns passes true for a
            // head it inferred from a record.
            recordStore.SetTableHead(tableHead, false);
        }

        private void HandleRecord(JObject packet)
        {
            EnsureRecordColumns(packet);

            // Checked again because inference yields an empty head when the record has only PkgID,
            // leaving nothing to show.
            if (!recordStore.HasTableHead || !view.HasRecordColumns)
            {
                Console.WriteLine("Record ignored because table columns are not initialized.");
                return;
            }

            // The count before adding is the record's zero-based row; with pageSize 20, rows 0 to
            // 19 are drawn on the first page, and later records only change the page total.
            int oldRecordCount = recordStore.ReceivedCount;
            recordStore.AddRecord(packet);

            if (oldRecordCount < pageSize)
            {
                view.AddRecordToFirstPage(packet, recordStore.TableHead, oldRecordCount);
            }

            view.SetPageValue(1, recordStore.GetTotalPages(pageSize));
        }

        private void EnsureRecordColumns(JObject packet)
        {
            // Three cases: both ready, store has a head but the view lacks columns (rebuild them),
            // or neither (infer from this record).
            if (recordStore.HasTableHead && view.HasRecordColumns)
            {
                return;
            }

            if (recordStore.HasTableHead)
            {
                AddColumns(recordStore.TableHead);
                return;
            }

            JObject[] inferredTableHead = InferTableHead(packet);
            if (inferredTableHead.Length == 0)
            {
                return;
            }

            AddColumns(inferredTableHead);
            recordStore.SetTableHead(inferredTableHead, true);
        }

        private void AddColumns(JObject[] tableHead)
        {
            for (int i = 0; i < tableHead.Length; i++)
            {
                string key = (string)tableHead[i]["item"];
                string name = (string)tableHead[i]["name"];
                // An empty or blank name falls back to the key as the column header.
                view.AddTableColumn(key, string.IsNullOrWhiteSpace(name) ? key : name, i);
            }
        }

        private static JObject[] InferTableHead(JObject packet)
        {
            // Every property except PkgID (any casing) becomes a column whose item and name are
            // the property name, numeric names first by value; e.g. "10", "2", "Volt", "PkgID"
            // gives "2", "10", "Volt".
            return packet.Properties()
                .Where(p => !string.Equals(p.Name, "PkgID", StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => GetColumnSortKey(p.Name))
                .ThenBy(p => p.Name)
                .ToList()
                .Select(p => new JObject
                {
                    ["item"] = p.Name,
                    ["name"] = p.Name
                })
                .ToArray();
        }

        private static int GetColumnSortKey(string name)
        {
            int result;
            // Non-numeric names get int.MaxValue so they sort after numeric ones, then by name
            // through ThenBy.
            return int.TryParse(name, out result) ? result : int.MaxValue;
        }
    }
}
