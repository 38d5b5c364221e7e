/*
 * Turns raw device records into what the history dashboard shows: the group list, the records of
 * one group, a display id per record, a chart value per metric and a result colour. Every field is
 * read through DeviceFieldMapper with the same tableHead, so the head has to describe the records
 * passed with it. GetResultColor is built on GetResultLevel, which ReportService also calls to
 * sort record ids into pass, warning and fail lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DORVOTIA.Services
{
    /// <summary>记录的评估结果。</summary>
    internal enum ResultLevel
    {
        /// <summary>
        /// Given when neither the Assessment nor the Comparator text matches any known word,
        /// including when both are empty; GetResultColor paints it gray and ReportService puts such
        /// records in none of its id lists.
        /// </summary>
        None,
        Pass,
        Warning,
        Fail
    }

    /// <summary>历史记录面板：分组筛选、图表取值与结果颜色。</summary>
    internal static class HistoryDashboardService
    {
        /// <summary>按首次出现顺序的非空组号；无记录或无表头时为空。</summary>
        public static IList<string> GetGroups(IList<JObject> records, JObject[] tableHead)
        {
            // Without a table head no field can be located, so an empty list is returned before
            // DeviceFieldMapper is called.
            if (records == null || tableHead == null || tableHead.Length == 0)
            {
                return new List<string>();
            }

            // Distinct keeps the first spelling met, so records with groups A1, a1, B2 give A1,
            // B2; null and empty groups are dropped, but whitespace-only ones are kept.
            return records
                .Select(record => DeviceFieldMapper.GetText(record, tableHead, DeviceField.Group))
                .Where(group => !string.IsNullOrEmpty(group))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>组号为空时返回全部记录，否则返回该组（不区分大小写）的记录。</summary>
        public static IList<JObject> FilterByGroup(IList<JObject> records, JObject[] tableHead, string group)
        {
            if (records == null)
            {
                return new List<JObject>();
            }

            // A blank group means every record; a new list is returned, so callers can change it
            // without touching the input.
            if (string.IsNullOrWhiteSpace(group))
            {
                return records.ToList();
            }

            // Only the requested group is trimmed, not the record's value: group " a1 " matches a
            // record with A1, but a record with " A1" matches nothing.
            return records
                .Where(record => string.Equals(DeviceFieldMapper.GetText(record, tableHead, DeviceField.Group), group.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>记录的列表号，没有时为给定的序号。</summary>
        public static string GetRecordId(JObject record, JObject[] tableHead, int fallbackNumber)
        {
            string id = DeviceFieldMapper.GetText(record, tableHead, DeviceField.List);
            // Example: a record with no List value at fallback position 3 gets "3"; the invariant
            // culture keeps the digits plain.
            return string.IsNullOrEmpty(id) ? fallbackNumber.ToString(CultureInfo.InvariantCulture) : id;
        }

        /// <summary>所选指标的数值，没有时为 0。</summary>
        public static double GetMetricValue(JObject record, JObject[] tableHead, DashboardMetric metric)
        {
            double value;
            // A missing or unparsable value charts as 0, so an absent value looks like a real
            // zero; GetMetricRawString gives the text to tell them apart.
            return DeviceFieldMapper.TryGetDouble(record, tableHead, ToField(metric), out value) ? value : 0d;
        }

        /// <summary>所选指标收到时的原始文本。</summary>
        public static string GetMetricRawString(JObject record, JObject[] tableHead, DashboardMetric metric)
        {
            // A null text is turned into an empty string, so callers never get null.
            return DeviceFieldMapper.GetText(record, tableHead, ToField(metric)) ?? string.Empty;
        }

        /// <summary>结果颜色：合格绿、警告黄、不合格红（与报告饼图一致），无结果灰。</summary>
        public static Color GetResultColor(JObject record, JObject[] tableHead)
        {
            switch (GetResultLevel(record, tableHead))
            {
                case ResultLevel.Pass:
                    return Color.Green;
                case ResultLevel.Warning:
                    return Color.Yellow;
                case ResultLevel.Fail:
                    return Color.Red;
                default:
                    return Color.Gray;
            }
        }

        /// <summary>评估结果取评估列，没有时取比较器列；先判不合格（"不合格"含"合格"）。</summary>
        public static ResultLevel GetResultLevel(JObject record, JObject[] tableHead)
        {
            string text = DeviceFieldMapper.GetText(record, tableHead, DeviceField.Assessment);
            if (string.IsNullOrEmpty(text))
            {
                text = DeviceFieldMapper.GetText(record, tableHead, DeviceField.Comparator) ?? string.Empty;
            }

            // Upper-casing lets "fail", "Ng" or "ok" match; the Chinese words are unaffected.
            text = text.ToUpperInvariant();
            // Fail is tested first because 不合格 contains 合格 and would otherwise count as Pass;
            // "FAILED" matches by prefix, but NG must be the whole text.
            if (text.StartsWith("FAIL", StringComparison.Ordinal) || text == "NG" || text.Contains("不合格"))
            {
                return ResultLevel.Fail;
            }

            if (text.StartsWith("WARN", StringComparison.Ordinal) || text.Contains("警告"))
            {
                return ResultLevel.Warning;
            }

            // PASS and OK must be the whole text, so "OKAY" gives None, while any text containing
            // 合格 that got past the Fail test gives Pass.
            if (text == "PASS" || text == "OK" || text.Contains("合格"))
            {
                return ResultLevel.Pass;
            }

            return ResultLevel.None;
        }

        private static DeviceField ToField(DashboardMetric metric)
        {
            // Every metric other than Voltage maps to InternalResistance.
            return metric == DashboardMetric.Voltage ? DeviceField.Voltage : DeviceField.InternalResistance;
        }
    }
}
