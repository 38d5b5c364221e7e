/*
 * Builds one group's report data. Aggregate filters the records with
 * HistoryDashboardService.FilterByGroup, then takes the count, the earliest test time and the mean
 * temperature, resistance and voltage, and sorts the record ids by GetResultLevel into pass,
 * warning and fail lists. ReportDataModel carries the result, and its three counts are read from
 * those lists, so counts and ids cannot drift apart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DORVOTIA.Services
{
    /// <summary>报告汇总：一个组的记录的数量、结果与平均值。</summary>
    internal static class ReportService
    {
        public static ReportDataModel Aggregate(IList<JObject> records, JObject[] tableHead, string group)
        {
            // A blank group selects every record, so the report then covers them all; Group keeps
            // the value exactly as passed.
            IList<JObject> groupRecords = HistoryDashboardService.FilterByGroup(records, tableHead, group);
            var report = new ReportDataModel
            {
                Group = group,
                BatteryCount = groupRecords.Count,
                StartTime = GetStartTime(groupRecords, tableHead),
                AverageTemperature = Average(groupRecords, tableHead, DeviceField.Temperature),
                AverageResistance = Average(groupRecords, tableHead, DeviceField.InternalResistance),
                AverageVoltage = Average(groupRecords, tableHead, DeviceField.Voltage)
            };

            // Records at ResultLevel.None count in BatteryCount but go in no list, so the three
            // counts can sum to less: 5 records with one lacking a result give BatteryCount 5 and
            // counts summing to 4.
            for (int i = 0; i < groupRecords.Count; i++)
            {
                // The fallback id is the 1-based position within the group, not within the full
                // record list.
                string id = HistoryDashboardService.GetRecordId(groupRecords[i], tableHead, i + 1);
                switch (HistoryDashboardService.GetResultLevel(groupRecords[i], tableHead))
                {
                    case ResultLevel.Pass:
                        report.PassRecordIds.Add(id);
                        break;
                    case ResultLevel.Warning:
                        report.WarningRecordIds.Add(id);
                        break;
                    case ResultLevel.Fail:
                        report.FailRecordIds.Add(id);
                        break;
                }
            }

            return report;
        }

        /// <summary>最早的测试时间，保持设备写出的文本。</summary>
        private static string GetStartTime(IList<JObject> records, JObject[] tableHead)
        {
            string earliestText = null;
            // Starting at MaxValue lets the first parsable time win; the strict comparison keeps
            // the earlier of two equal times, and null is returned when no record has a parsable
            // time.
            DateTime earliest = DateTime.MaxValue;
            foreach (JObject record in records)
            {
                string text = DeviceFieldMapper.GetText(record, tableHead, DeviceField.Time);
                DateTime time;
                // Times are parsed with the invariant culture; text that fails to parse is
                // skipped, but the kept value is the original text, so the device's own format
                // reaches the report.
                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) && time < earliest)
                {
                    earliest = time;
                    earliestText = text;
                }
            }

            return earliestText;
        }

        private static double? Average(IList<JObject> records, JObject[] tableHead, DeviceField field)
        {
            var values = new List<double>();
            foreach (JObject record in records)
            {
                double value;
                // Missing or unparsable values are left out rather than counted as 0 as in
                // GetMetricValue: 3.0, a missing value and 4.0 average to 3.5.
                if (DeviceFieldMapper.TryGetDouble(record, tableHead, field, out value))
                {
                    values.Add(value);
                }
            }

            // Null rather than 0 when no record has the field, so the report can show its no-value
            // text.
            return values.Count == 0 ? (double?)null : values.Average();
        }
    }

    /// <summary>报告数据。</summary>
    internal sealed class ReportDataModel
    {
        /// <summary>
        /// The lists are created here so Aggregate can add ids without null checks; the private
        /// setters keep them from being replaced.
        /// </summary>
        public ReportDataModel()
        {
            PassRecordIds = new List<string>();
            WarningRecordIds = new List<string>();
            FailRecordIds = new List<string>();
        }

        public string Group { get; set; }

        public int BatteryCount { get; set; }

        public int PassCount
        {
            get { return PassRecordIds.Count; }
        }

        public int WarningCount
        {
            get { return WarningRecordIds.Count; }
        }

        public int FailCount
        {
            get { return FailRecordIds.Count; }
        }

        public IList<string> PassRecordIds { get; private set; }

        public IList<string> WarningRecordIds { get; private set; }

        public IList<string> FailRecordIds { get; private set; }

        /// <summary>最早的测试时间（设备原文）。</summary>
        public string StartTime { get; set; }

        public double? AverageTemperature { get; set; }

        public double? AverageResistance { get; set; }

        public double? AverageVoltage { get; set; }
    }
}
