/*
 * Checks the services under the tables, the dashboard and the report against a fixed eight-column
 * head and four records built by Record. The records differ in group spelling, empty fields and
 * result texts, so one set covers grouping, filtering, averages and result levels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DORVOTIA.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DORVOTIA.Tests
{
    /// <summary>The rules under the tables, the dashboard and the report.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// Items '1' to '8' follow the order in which Record writes values, so the nth argument of
        /// Record lands under the nth name.
        /// </summary>
        private static readonly JObject[] Head = JArray.Parse(
            "[{item:'1',name:'组号'},{item:'2',name:'列表号'},{item:'3',name:'时间'},{item:'4',name:'内阻'},"
            + "{item:'5',name:'电压'},{item:'6',name:'温度'},{item:'7',name:'比较器'},{item:'8',name:'评估'}]").Cast<JObject>().ToArray();

        /// <summary>
        /// 'b' and ' B ' differ from 'B' only in case and spaces; the last record has only a group
        /// and a list number.
        /// </summary>
        private static readonly IList<JObject> Records = new[]
        {
            Record("B", "7", "2026-12-02 10:00:00", "12.35mΩ", "3.856V", "25.1℃", "OK", "PASS"),
            Record("A", "8", "2026-12-01 09:30:00", "30.10mΩ", "3.700V", "", "NG", "不合格"),
            Record("b", "", "2026-12-01 08:05:00", "20.00mΩ", "3.600V", "26.9℃", "OK", "WARNING"),
            Record(" B ", "10", "", "", "", "", "", "")
        };

        [Fact]
        public void FieldsAreFoundByCodeOrNameAndNumbersLoseTheirUnits()
        {
            DeviceField field;
            Assert.True(DeviceFieldMapper.TryGetField("4", out field) && field == DeviceField.InternalResistance);
            // Names are matched after trimming and without regard to case; an unknown code such as
            // '9' fails.
            Assert.True(DeviceFieldMapper.TryGetField(" voltage ", out field) && field == DeviceField.Voltage);
            Assert.True(DeviceFieldMapper.IsFieldIdentifier("评估", DeviceField.Assessment));
            Assert.False(DeviceFieldMapper.TryGetField("9", out field));

            var namedHead = new[] { JObject.Parse("{item:'r',name:'内阻'}"), JObject.Parse("{item:'5',name:'x'}") };
            var record = JObject.Parse("{r:'-1.5e3mΩ',5:'3.856V',Temperature:'25.1℃'}");
            // The head maps item 'r' to the resistance name, so its value is found under key 'r';
            // temperature has no head entry but is found under its English key.
            Assert.Equal("-1.5e3mΩ", DeviceFieldMapper.GetText(record, namedHead, DeviceField.InternalResistance));
            Assert.Equal("25.1℃", DeviceFieldMapper.GetText(record, namedHead, DeviceField.Temperature));
            Assert.Null(DeviceFieldMapper.GetValue(record, namedHead, DeviceField.Group));

            double value;
            Assert.True(DeviceFieldMapper.TryGetDouble(record, namedHead, DeviceField.Voltage, out value) && value == 3.856);
            // Only the leading number is taken: '-1.5e3mΩ' gives -1.5 and '3.856V' gives 3.856,
            // while a time text gives no number.
            Assert.True(DeviceFieldMapper.TryGetDouble(record, namedHead, DeviceField.InternalResistance, out value) && value == -1.5);
            Assert.False(DeviceFieldMapper.TryGetDouble(record, namedHead, DeviceField.Time, out value));
        }

        [Theory]
        [InlineData("ir", "InternalResistance", true)]
        [InlineData("电压", "Voltage", true)]
        [InlineData("T", "InternalResistance", false)]
        public void ChartParamPicksTheMetric(string chartParam, string metric, bool known)
        {
            var expected = (DeviceField)Enum.Parse(typeof(DeviceField), metric);
            DeviceField field;
            Assert.Equal(known, DeviceFieldMapper.TryGetChartField(chartParam, out field));
            // An unknown parameter reports false, but GetChartField still falls back to internal
            // resistance.
            Assert.Equal(expected, DeviceFieldMapper.GetChartField(chartParam));
        }

        [Theory]
        [InlineData("不合格", "OK", "Fail")]
        [InlineData("ng", "", "Fail")]
        [InlineData("Warning", "OK", "Warning")]
        [InlineData("警告", "", "Warning")]
        [InlineData("合格", "NG", "Pass")]
        [InlineData("", "OK", "Pass")]
        [InlineData("", "", "None")]
        public void ResultComesFromTheAssessmentElseTheComparator(string assessment, string comparator, string level)
        {
            var expected = (ResultLevel)Enum.Parse(typeof(ResultLevel), level);
            JObject record = Record("A", "1", "", "", "", "", comparator, assessment);
            // The assessment wins when it has a level, so '合格' with comparator NG gives Pass; an
            // empty assessment falls back to the comparator, and both empty give None.
            Assert.Equal(expected, HistoryDashboardService.GetResultLevel(record, Head));
            var colors = new Dictionary<ResultLevel, Color>
            {
                { ResultLevel.Pass, Color.Green }, { ResultLevel.Warning, Color.Yellow }, { ResultLevel.Fail, Color.Red }, { ResultLevel.None, Color.Gray }
            };
            Assert.Equal(colors[expected], HistoryDashboardService.GetResultColor(record, Head));
        }

        [Fact]
        public void GroupsAndTheGroupFilterIgnoreCase()
        {
            // Groups merge across case and spaces in first-seen order; with no head there are
            // none.
            Assert.Equal(new[] { "B", "A" }, HistoryDashboardService.GetGroups(Records, Head));
            Assert.Empty(HistoryDashboardService.GetGroups(Records, null));
            Assert.Equal(new[] { Records[0], Records[2], Records[3] }, HistoryDashboardService.FilterByGroup(Records, Head, "b"));
            Assert.Equal(Records, HistoryDashboardService.FilterByGroup(Records, Head, " "));
            // Records[2] has an empty list number, so the id falls back to the number passed in.
            Assert.Equal("3", HistoryDashboardService.GetRecordId(Records[2], Head, 3));
            // An empty voltage reads as 0, while the raw string keeps its unit.
            Assert.Equal(0d, HistoryDashboardService.GetMetricValue(Records[3], Head, DashboardMetric.Voltage));
            Assert.Equal("3.856V", HistoryDashboardService.GetMetricRawString(Records[0], Head, DashboardMetric.Voltage));
        }

        [Fact]
        public void PagesStartAtOneAndEndEmpty()
        {
            // An empty list still has one page, and 21 records at ten a page make 3.
            Assert.Equal(1, PaginationService.GetTotalPages(0, 10));
            Assert.Equal(3, PaginationService.GetTotalPages(21, 10));
            // Page numbers count from one: with two to a page, page 2 is Records[2] and [3], page
            // 3 is past the end and empty, and page 0 gives the first page.
            Assert.Equal(new[] { Records[0], Records[1] }, PaginationService.GetPage(Records, 0, 2));
            Assert.Equal(new[] { Records[2], Records[3] }, PaginationService.GetPage(Records, 2, 2));
            Assert.Empty(PaginationService.GetPage(Records, 3, 2));
        }

        [Fact]
        public void AggregateCountsTheGroupsResultsAndAverages()
        {
            ReportDataModel report = ReportService.Aggregate(Records, Head, "B");

            Assert.Equal("B", report.Group);
            // Group B takes three records; the blank one has no result, so PASS, WARNING and
            // nothing give counts of 1, 1 and 0.
            Assert.Equal(3, report.BatteryCount);
            Assert.Equal(new[] { 1, 1, 0 }, new[] { report.PassCount, report.WarningCount, report.FailCount });
            Assert.Equal(new[] { "7" }, report.PassRecordIds);
            Assert.Equal(new[] { "2" }, report.WarningRecordIds);
            // The earliest non-empty time is the start, and averages skip empty fields: (25.1 +
            // 26.9) / 2 = 26 and (12.35 + 20.00) / 2 = 16.175.
            Assert.Equal("2026-12-01 08:05:00", report.StartTime);
            Assert.Equal(26d, report.AverageTemperature.Value, 6);
            Assert.Equal(16.175, report.AverageResistance.Value, 6);

            // A group whose only record has empty fields yields null averages, a null start time
            // and no ids.
            ReportDataModel empty = ReportService.Aggregate(new[] { Records[3] }, Head, "B");
            Assert.Null(empty.AverageVoltage);
            Assert.Null(empty.StartTime);
            Assert.Empty(empty.PassRecordIds);
        }

        /// <summary>
        /// Stores the values under '1', '2' and so on in order, next to PkgID 3.
        /// </summary>
        internal static JObject Record(params string[] values)
        {
            var record = new JObject { ["PkgID"] = 3 };
            for (int i = 0; i < values.Length; i++)
            {
                record[(i + 1).ToString()] = values[i];
            }

            return record;
        }
    }
}
