/*
 * Checks the Excel exports by writing them to a temporary .xlsx file and reading it back with
 * EPPlus. The records come from the device script's records.json, each prefixed with a PkgID
 * property, and Head is an eight-column table head with items "1" to "8" and their Chinese names.
 * One test covers the grouped report: information cells, conclusion lines, raw data, the three
 * charts and the pie's slice colours. The others cover plain export and chart export, including a
 * decimal comma read under a German culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using DORVOTIA.Services;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using Xunit;

namespace DORVOTIA.Tests
{
    /// <summary>The Excel exports, on the records as the device stand-in sends them, read back.</summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Item i + 1 and name i describe the same column, so DeviceFieldMapper finds every field
        /// by its item.
        /// </summary>
        private static readonly JObject[] Head = Enumerable.Range(0, 8)
            .Select(i => new JObject { ["item"] = (i + 1).ToString(), ["name"] = new[] { "组号", "列表号", "时间", "内阻", "电压", "温度", "比较器", "评估" }[i] })
            .ToArray();

        /// <summary>
        /// Each record is copied with PkgID 3 placed before its own properties, whose keys are the
        /// column numbers.
        /// </summary>
        private static readonly JObject[] Records = JObject.Parse(File.ReadAllText(Path.Combine(Device.Root, "stubs", "device", "records.json")))["Records"]
            .Select(record => (JObject)new JObject(new JProperty("PkgID", 3), ((JObject)record).Properties()))
            .ToArray();

        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes its own file, which
        /// Dispose deletes.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

        [Fact]
        public void ReportHoldsTheGroupsInformationConclusionChartsAndRawData()
        {
            // The report labels depend on the language, so it is set before ReportLabels.Current
            // reads them.
            LanguageManager.SetLanguage("en-US");
            ReportLabels labels = ReportLabels.Current();
            var configuration = new ReportConfiguration { Group = "B", TestObject = "Pack 7", TestLocation = "Lab 2", Reporter = "Li" };
            // The records of group B, matched by column 1.
            JObject[] group = Records.Where(record => (string)record["1"] == "B").ToArray();
            // Maps an evaluation result such as "FAIL" to the list numbers (column 2) of group
            // records with that result, in record order.
            Func<string, string[]> ids = result => group.Where(record => (string)record["8"] == result).Select(record => (string)record["2"]).ToArray();

            // The file already holds text that is not a workbook, so the export has to replace it
            // rather than open it.
            File.WriteAllText(file, "an earlier report");
            ExcelExportService.ExportReport(file, Head, Records, configuration, ReportService.Aggregate(Records, Head, "B"), labels, "Report");

            using (var package = new ExcelPackage(new FileInfo(file)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets["Report"];
                // B4, E4 and B5 hold the configuration, E5 the group, B6 the record count as text
                // "8", and E6 the earliest time by string order.
                Assert.Equal(new object[] { "Pack 7", "Lab 2", "Li", "B", "8", group.Min(record => (string)record["3"]) },
                    new[] { "B4", "E4", "B5", "E5", "B6", "E6" }.Select(cell => sheet.Cells[cell].Value));
                // Mean voltage of the group, with the trailing V stripped, formatted to at most
                // three decimals in the current culture.
                Assert.Equal(group.Average(record => double.Parse(((string)record["5"]).TrimEnd('V'), CultureInfo.InvariantCulture)).ToString("0.###", CultureInfo.CurrentCulture), sheet.Cells["B8"].Value);
                Assert.Equal(string.Format(labels.ConclusionSummaryFormat, 8, ids("PASS").Length, ids("WARNING").Length, ids("FAIL").Length), sheet.Cells["A11"].Value);
                Assert.Equal(string.Format(labels.FailRecordIdsFormat, string.Join(", ", ids("FAIL"))), sheet.Cells["A14"].Value);
                Assert.Equal(string.Format(labels.WarningRecordIdsFormat, string.Join(", ", ids("WARNING"))), sheet.Cells["A13"].Value);

                // The raw data section starts at row 50 with the head on row 51. The group's 8
                // records fill rows 52 to 59, and an empty A60 shows no other group was written.
                Assert.Equal(labels.RawDataSection, sheet.Cells["A50"].Value);
                Assert.Equal("评估", sheet.Cells["H51"].Value);
                Assert.Equal(group.Select(record => (string)record["4"]), Enumerable.Range(52, 8).Select(row => sheet.Cells[row, 4].Value));
                Assert.Null(sheet.Cells["A60"].Value);

                Assert.Equal(new[] { "AssessmentChart", "ResistanceChart", "VoltageChart" }, sheet.Drawings.Select(drawing => drawing.Name));
                XmlDocument pie = ((ExcelChart)sheet.Drawings["AssessmentChart"]).ChartXml;
                var namespaces = new XmlNamespaceManager(pie.NameTable);
                namespaces.AddNamespace("c", "http://schemas.openxmlformats.org/drawingml/2006/chart");
                namespaces.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
                // Slice colours in order green, yellow, red, the order of PASS, WARNING and FAIL
                // in the summary.
                Assert.Equal(new[] { "008000", "FFFF00", "FF0000" },
                    pie.SelectNodes("//c:ser/c:dPt/c:spPr/a:solidFill/a:srgbClr/@val", namespaces).Cast<XmlNode>().Select(node => node.Value));
            }
        }

        [Fact]
        public void ExportWritesTheHeadAndEveryRecord()
        {
            ExcelExportService.Export(file, Head, Records, "Records");

            using (var package = new ExcelPackage(new FileInfo(file)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets["Records"];
                Assert.Equal("内阻", sheet.Cells["D1"].Value);
                // The head fills row 1 and records start on row 2; the row after the last record
                // is empty.
                Assert.Equal(Records.Select(record => (string)record["2"]), Enumerable.Range(2, Records.Length).Select(row => sheet.Cells[row, 2].Value));
                Assert.Null(sheet.Cells[Records.Length + 2, 1].Value);
            }
        }

        [Fact]
        public void ExportWithChartChartsTheChartParamsColumnAsNumbers()
        {
            ExcelExportService.ExportWithChart(file, Head, Records, "V", "Records");

            using (var package = new ExcelPackage(new FileInfo(file)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets["Records"];
                // Only the chart column (voltage, E) is stored as a number, while resistance in D
                // keeps its text with the unit.
                Assert.Equal(3.675, sheet.Cells["E2"].Value);
                Assert.Equal("16.48mΩ", sheet.Cells["D2"].Value);
                Assert.Equal("_Sequence", sheet.Cells["I1"].Value);
                Assert.Equal((double)Records.Length, Convert.ToDouble(sheet.Cells[Records.Length + 1, 9].Value));
                var chart = (ExcelChart)sheet.Drawings.Single();
                Assert.Equal("电压", chart.Title.Text);
            }

            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the export must read "3,675" with a decimal comma as 3.675. The culture
            // is restored in finally so later tests are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ExcelExportService.ExportWithChart(file, Head, new[] { new JObject { ["1"] = "A", ["5"] = "3,675" } }, "V", "Records");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            using (var package = new ExcelPackage(new FileInfo(file)))
            {
                Assert.Equal(3.675, package.Workbook.Worksheets["Records"].Cells["E2"].Value);
            }
        }

        public void Dispose()
        {
            File.Delete(file);
        }
    }
}
