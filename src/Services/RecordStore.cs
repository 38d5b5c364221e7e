/*
 * Keeps the records of the current connection in arrival order, together with the table header
 * used to show them, and works out paging from the record count. Callers add records one at a
 * time. ResetRecords clears the records but keeps the header for the next read, while ResetAll
 * also clears the header and its inferred flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DORVOTIA.Services
{
    /// <summary>历史记录柱状图指标。</summary>
    internal enum DashboardMetric
    {
        InternalResistance = 0,
        Voltage = 1
    }

    /// <summary>当前连接的记录集与表头（按接收顺序）。</summary>
    internal sealed class RecordStore
    {
        private readonly List<JObject> records = new List<JObject>();

        /// <summary>按接收顺序的记录。</summary>
        public IList<JObject> Records
        {
            // A read-only wrapper over the live list, so it reflects later adds and clears but
            // cannot be used to change the store.
            get { return records.AsReadOnly(); }
        }

        /// <summary>记录条数。</summary>
        public int Count
        {
            get { return records.Count; }
        }

        /// <summary>本次读取已接收的记录条数。</summary>
        public int ReceivedCount
        {
            // Always equal to Count, because both read the same list.
            get { return records.Count; }
        }

        public bool HasRecords
        {
            get { return records.Count > 0; }
        }

        /// <summary>表头：每列一个 {item, name}。</summary>
        public JObject[] TableHead { get; private set; }

        public bool HasTableHead
        {
            // False both for a null header and for an empty array.
            get { return TableHead != null && TableHead.Length > 0; }
        }

        /// <summary>表头是否由记录自身的键推断而来（未收到 7 号包）。</summary>
        public bool IsTableHeadInferred { get; private set; }

        public void AddRecord(JObject record)
        {
            records.Add(record);
        }

        public void SetTableHead(JObject[] tableHead, bool inferred)
        {
            TableHead = tableHead;
            IsTableHeadInferred = inferred;
        }

        /// <summary>只清空记录，保留表头。</summary>
        public void ResetRecords()
        {
            records.Clear();
        }

        /// <summary>清空记录与表头。</summary>
        public void ResetAll()
        {
            records.Clear();
            SetTableHead(null, false);
        }

        public int GetTotalPages(int pageSize)
        {
            // Paging uses the current record count, so the page total changes as records arrive or
            // are reset.
            return PaginationService.GetTotalPages(records.Count, pageSize);
        }
    }
}
