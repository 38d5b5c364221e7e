/*
 * Writes JSON-shaped table records into a new .xlsx workbook through EPPlus, in three forms: a
 * plain table, a table with one native column chart, and a formatted report. Each column
 * definition in tableHead gives the header text under "name" and the record property key under
 * "item". Every export deletes any existing file, builds one worksheet, auto-fits the used range
 * and saves. The report uses fixed rows (title 1, basic info 3–8, conclusion 10–14, charts heading
 * 17, raw data 50). Its charts read from hidden helper columns to the right of the table, written
 * before the charts are added.
 */
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace DORVOTIA.Services
{
    /// <summary>
    /// Stateless helpers; each public method creates, fills and saves its own package, so calls
    /// share nothing.
    /// </summary>
    internal static class ExcelExportService
    {
        /// <summary>
        /// Writes headers in row 1 and one record per row from row 2, mapping column i to property
        /// tableHead[i]["item"]; every value is written through a string cast, so numbers land as
        /// text and a missing property yields a null cell value.
        /// </summary>
        public static void Export(string fileName, JObject[] tableHead, IList<JObject> records, string worksheetName)
        {
            // The file is deleted and a fresh FileInfo is built because FileInfo caches Exists;
            // ExcelPackage opens an existing file instead of starting an empty workbook, so a
            // stale or cached file would be reused.
            var fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
                fileInfo = new FileInfo(fileName);
            }

            using (var package = new ExcelPackage(fileInfo))
            {
                var worksheet = package.Workbook.Worksheets.Add(worksheetName);
                for (var columnIndex = 0; columnIndex < tableHead.Length; columnIndex++)
                {
                    worksheet.Cells[1, columnIndex + 1].Value = (string)tableHead[columnIndex]["name"];
                }

                for (var rowIndex = 0; rowIndex < records.Count; rowIndex++)
                {
                    for (var columnIndex = 0; columnIndex < tableHead.Length; columnIndex++)
                    {
                        var itemName = (string)tableHead[columnIndex]["item"];
                        worksheet.Cells[rowIndex + 2, columnIndex + 1].Value = (string)records[rowIndex][itemName];
                    }
                }

                // Dimension is null when no cell was written (no columns and no records), and
                // AutoFitColumns needs an address.
                if (worksheet.Dimension != null)
                {
                    worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
                }

                package.Save();
            }
        }

        /// <summary>
        /// Same table layout as Export, plus a hidden sequence column holding 1..n as chart
        /// categories and a column chart of the column matched by chartParam.
        /// </summary>
        public static void ExportWithChart(
            string fileName,
            JObject[] tableHead,
            IList<JObject> records,
            string chartParam,
            string worksheetName)
        {
            var fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
                fileInfo = new FileInfo(fileName);
            }

            using (var package = new ExcelPackage(fileInfo))
            {
                var worksheet = package.Workbook.Worksheets.Add(worksheetName);
                // One-based column index, or -1 when no column matches, which disables both the
                // numeric conversion below and the chart.
                var chartColumn = FindChartColumn(tableHead, chartParam);
                // Sits one column past the last table column, e.g. 5 table columns put the
                // sequence in column 6.
                var sequenceColumn = tableHead.Length + 1;

                for (var columnIndex = 0; columnIndex < tableHead.Length; columnIndex++)
                {
                    worksheet.Cells[1, columnIndex + 1].Value = (string)tableHead[columnIndex]["name"];
                }

                worksheet.Cells[1, sequenceColumn].Value = "_Sequence";

                for (var rowIndex = 0; rowIndex < records.Count; rowIndex++)
                {
                    worksheet.Cells[rowIndex + 2, sequenceColumn].Value = rowIndex + 1;

                    for (var columnIndex = 0; columnIndex < tableHead.Length; columnIndex++)
                    {
                        var itemName = (string)tableHead[columnIndex]["item"];
                        var valueToken = records[rowIndex][itemName];
                        // Only the charted column stores parsed doubles, so the chart series reads
                        // numbers; a value such as "3.7 V" is stored as 3.7, and an unparsable one
                        // stays as text.
                        if (columnIndex + 1 == chartColumn)
                        {
                            double numericValue;
                            worksheet.Cells[rowIndex + 2, columnIndex + 1].Value = TryParseNumericToken(valueToken, out numericValue)
                                ? (object)numericValue
                                : (valueToken == null ? string.Empty : valueToken.ToString());
                        }
                        else
                        {
                            worksheet.Cells[rowIndex + 2, columnIndex + 1].Value = valueToken == null ? string.Empty : valueToken.ToString();
                        }
                    }
                }

                // With no records the series range would be empty, and with no matched column
                // there is nothing to plot.
                if (records.Count > 0 && chartColumn > 0)
                {
                    AddNativeChart(worksheet, tableHead, records.Count, chartColumn, sequenceColumn);
                }

                worksheet.Column(sequenceColumn).Hidden = true;
                if (worksheet.Dimension != null)
                {
                    worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
                }

                package.Save();
            }
        }

        /// <summary>
        /// Builds a styled report for the records of configuration.Group; the report argument is
        /// only null-checked, then replaced by a fresh aggregation of the filtered records so the
        /// summary matches the exported rows.
        /// </summary>
        public static void ExportReport(
            string fileName,
            JObject[] tableHead,
            IList<JObject> records,
            ReportConfiguration configuration,
            ReportDataModel report,
            ReportLabels labels,
            string worksheetName)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (report == null) throw new ArgumentNullException("report");
            if (labels == null) throw new ArgumentNullException("labels");

            // Both the summary, the helper data and the raw data use scopedRecords, not the full
            // records list.
            var scopedRecords = HistoryDashboardService.FilterByGroup(records, tableHead, configuration.Group);
            report = ReportService.Aggregate(scopedRecords, tableHead, configuration.Group);

            var fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
                fileInfo = new FileInfo(fileName);
            }

            using (var package = new ExcelPackage(fileInfo))
            {
                var worksheet = package.Workbook.Worksheets.Add(worksheetName);
                ConfigureReportSheet(worksheet);
                WriteReportHeader(worksheet, labels.Title);
                WriteBasicInformation(worksheet, configuration, report, labels);
                WriteConclusion(worksheet, report, labels);

                worksheet.Cells[17, 1].Value = labels.ChartsSection;
                worksheet.Cells[17, 1, 17, 8].Merge = true;
                StyleSection(worksheet.Cells[17, 1, 17, 8]);

                var rawDataStartRow = 50;
                // Keeps the helper block to the right of the raw table and at column 14 or beyond:
                // 5 table columns give max(14, 8) = 14, 20 columns give 23.
                var rawDataHelperColumn = Math.Max(14, (tableHead == null ? 0 : tableHead.Length) + 3);
                // Helper data must exist before AddReportCharts, since the charts bind to its cell
                // ranges; the returned last row bounds the per-record charts.
                var chartLastRow = WriteChartHelperData(worksheet, report, scopedRecords, tableHead, rawDataHelperColumn);
                // 18 is passed to SetPosition as the chart row, just below the charts heading in
                // row 17.
                AddReportCharts(worksheet, labels, rawDataHelperColumn, 18, chartLastRow);
                WriteRawData(worksheet, labels.RawDataSection, tableHead, scopedRecords, rawDataStartRow);
                // Hides helperColumn through helperColumn + 6; the report charts set
                // ShowHiddenData so they still plot these cells.
                for (var hiddenColumn = rawDataHelperColumn; hiddenColumn <= rawDataHelperColumn + 6; hiddenColumn++)
                {
                    worksheet.Column(hiddenColumn).Hidden = true;
                }

                if (worksheet.Dimension != null)
                {
                    worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
                }

                package.Save();
            }
        }

        /// <summary>
        /// Columns 1–2 and 4–5 hold the label/value pairs written by WriteBasicInformation.
        /// </summary>
        private static void ConfigureReportSheet(ExcelWorksheet worksheet)
        {
            worksheet.View.ShowGridLines = false;
            worksheet.DefaultRowHeight = 20;
            worksheet.Column(1).Width = 22;
            worksheet.Column(2).Width = 24;
            worksheet.Column(4).Width = 22;
            worksheet.Column(5).Width = 24;
        }

        /// <summary>
        /// Title merged across columns 1–8, the same width as every section band.
        /// </summary>
        private static void WriteReportHeader(ExcelWorksheet worksheet, string title)
        {
            worksheet.Cells[1, 1, 1, 8].Merge = true;
            worksheet.Cells[1, 1].Value = title;
            worksheet.Cells[1, 1].Style.Font.Bold = true;
            worksheet.Cells[1, 1].Style.Font.Size = 20;
            worksheet.Cells[1, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            worksheet.Row(1).Height = 34;
        }

        /// <summary>
        /// Two label/value pairs per row: labels in columns 1 and 4, values in 2 and 5, across rows
        /// 4–8 under the section band in row 3.
        /// </summary>
        private static void WriteBasicInformation(ExcelWorksheet worksheet, ReportConfiguration configuration, ReportDataModel report, ReportLabels labels)
        {
            worksheet.Cells[3, 1, 3, 8].Merge = true;
            worksheet.Cells[3, 1].Value = labels.BasicInfoSection;
            StyleSection(worksheet.Cells[3, 1, 3, 8]);

            WritePair(worksheet, 4, 1, labels.TestObject, configuration.TestObject);
            WritePair(worksheet, 4, 4, labels.TestLocation, configuration.TestLocation);
            WritePair(worksheet, 5, 1, labels.Reporter, configuration.Reporter);
            WritePair(worksheet, 5, 4, labels.Group, report.Group);
            // Invariant culture keeps the count free of culture-specific digit grouping.
            WritePair(worksheet, 6, 1, labels.BatteryCount, report.BatteryCount.ToString(CultureInfo.InvariantCulture));
            WritePair(worksheet, 6, 4, labels.StartTime, report.StartTime);
            // Averages with no value show labels.NoValue instead of a number.
            WritePair(worksheet, 7, 1, labels.AverageTemperature, FormatNullable(report.AverageTemperature, labels));
            WritePair(worksheet, 7, 4, labels.AverageResistance, FormatNullable(report.AverageResistance, labels));
            WritePair(worksheet, 8, 1, labels.AverageVoltage, FormatNullable(report.AverageVoltage, labels));
        }

        /// <summary>
        /// Label goes bold in labelColumn, value in the next column; a null value is written as an
        /// empty string.
        /// </summary>
        private static void WritePair(ExcelWorksheet worksheet, int row, int labelColumn, string label, string value)
        {
            worksheet.Cells[row, labelColumn].Value = label;
            worksheet.Cells[row, labelColumn].Style.Font.Bold = true;
            worksheet.Cells[row, labelColumn + 1].Value = value ?? string.Empty;
        }

        private static void WriteConclusion(ExcelWorksheet worksheet, ReportDataModel report, ReportLabels labels)
        {
            worksheet.Cells[10, 1, 10, 8].Merge = true;
            worksheet.Cells[10, 1].Value = labels.ConclusionSection;
            StyleSection(worksheet.Cells[10, 1, 10, 8]);

            worksheet.Cells[11, 1, 11, 8].Merge = true;
            // The format string receives battery count, pass, warning and fail counts as {0} to
            // {3} in that order.
            worksheet.Cells[11, 1].Value = string.Format(
                CultureInfo.CurrentCulture,
                labels.ConclusionSummaryFormat,
                report.BatteryCount,
                report.PassCount,
                report.WarningCount,
                report.FailCount);

            // Each line joins record IDs with ", " into a label format whose {0} takes the list;
            // an empty list gives an empty join.
            WriteConclusionLine(worksheet, 12, string.Format(labels.PassRecordIdsFormat, string.Join(", ", report.PassRecordIds)));
            WriteConclusionLine(worksheet, 13, string.Format(labels.WarningRecordIdsFormat, string.Join(", ", report.WarningRecordIds)));
            WriteConclusionLine(worksheet, 14, string.Format(labels.FailRecordIdsFormat, string.Join(", ", report.FailRecordIds)));
        }

        private static void WriteConclusionLine(ExcelWorksheet worksheet, int row, string value)
        {
            worksheet.Cells[row, 1, row, 8].Merge = true;
            worksheet.Cells[row, 1].Value = value;
        }

        /// <summary>
        /// Writes two blocks at the top of the helper columns: result counts in helperColumn and +1
        /// (rows 2–4), and per-record ID, resistance and voltage in +3 to +5 from row 2; column +2
        /// stays empty. Returns the last written row, so 3 records give 4 and no records give 1.
        /// </summary>
        private static int WriteChartHelperData(
            ExcelWorksheet worksheet,
            ReportDataModel report,
            IList<JObject> records,
            JObject[] tableHead,
            int helperColumn)
        {
            worksheet.Cells[1, helperColumn].Value = "Result";
            worksheet.Cells[1, helperColumn + 1].Value = "Count";
            // Order must match the three point colours assigned in AddReportCharts.
            var levels = new[] { "PASS", "WARNING", "FAIL" };
            var counts = new[] { report.PassCount, report.WarningCount, report.FailCount };
            for (var index = 0; index < levels.Length; index++)
            {
                worksheet.Cells[index + 2, helperColumn].Value = levels[index];
                worksheet.Cells[index + 2, helperColumn + 1].Value = (double)counts[index];
            }

            worksheet.Cells[1, helperColumn + 3].Value = "ID";
            worksheet.Cells[1, helperColumn + 4].Value = "Internal Resistance";
            worksheet.Cells[1, helperColumn + 5].Value = "Voltage";

            var row = 2;
            // A null list writes only the headers, leading to a return value of 1.
            foreach (var record in records ?? new List<JObject>())
            {
                var recordId = DeviceFieldMapper.GetText(record, tableHead, DeviceField.List);
                // A blank ID falls back to the record's position, e.g. the record in row 2 is
                // labelled "1".
                worksheet.Cells[row, helperColumn + 3].Value = string.IsNullOrWhiteSpace(recordId)
                    ? (row - 1).ToString(CultureInfo.InvariantCulture)
                    : recordId;
                double resistance;
                // Unreadable values are written as 0 so the bar series has a numeric cell in every
                // row.
                worksheet.Cells[row, helperColumn + 4].Value = DeviceFieldMapper.TryGetDouble(record, tableHead, DeviceField.InternalResistance, out resistance)
                    ? (object)resistance
                    : 0d;
                double voltage;
                worksheet.Cells[row, helperColumn + 5].Value = DeviceFieldMapper.TryGetDouble(record, tableHead, DeviceField.Voltage, out voltage)
                    ? (object)voltage
                    : 0d;
                row++;
            }

            return row - 1;
        }

        private static void AddReportCharts(ExcelWorksheet worksheet, ReportLabels labels, int helperColumn, int chartRow, int chartLastRow)
        {
            // Fixed to rows 2–4, the three result levels written by WriteChartHelperData.
            var categoryRange = worksheet.Cells[2, helperColumn, 4, helperColumn];
            var valueRange = worksheet.Cells[2, helperColumn + 1, 4, helperColumn + 1];
            var pieChart = worksheet.Drawings.AddChart("AssessmentChart", eChartType.Pie);
            pieChart.Title.Text = labels.ResultChartTitle;
            var pieSeries = (ExcelPieChartSerie)pieChart.Series.Add(valueRange, categoryRange);
            pieSeries.Header = labels.ResultChartTitle;
            var pointColors = new[] { Color.Green, Color.Yellow, Color.Red };
            // EPPlus is not used here to colour single pie slices; instead a c:dPt element with a
            // solid fill is injected into the series XML for each slice index 0–2.
            var chartNamespaces = new XmlNamespaceManager(pieChart.ChartXml.NameTable);
            chartNamespaces.AddNamespace("c", "http://schemas.openxmlformats.org/drawingml/2006/chart");
            var seriesNode = pieChart.ChartXml.SelectSingleNode("//c:ser", chartNamespaces);
            for (var index = 0; index < pointColors.Length; index++)
            {
                var point = pieChart.ChartXml.CreateDocumentFragment();
                // ToArgb() & 0xFFFFFF drops the alpha byte, and {2:X6} formats the remaining RGB
                // as six hex digits as srgbClr expects.
                point.InnerXml = string.Format("<c:dPt xmlns:c=\"{0}\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><c:idx val=\"{1}\"/><c:spPr><a:solidFill><a:srgbClr val=\"{2:X6}\"/></a:solidFill></c:spPr></c:dPt>", chartNamespaces.LookupNamespace("c"), index, pointColors[index].ToArgb() & 0xFFFFFF);
                // The chart schema requires dPt elements before dLbls, cat and val in a series;
                // the union XPath returns the first of these in document order, and a null
                // reference makes InsertBefore append.
                seriesNode.InsertBefore(point, seriesNode.SelectSingleNode("c:dLbls|c:cat|c:val", chartNamespaces));
            }

            pieChart.ShowHiddenData = true;
            pieChart.Legend.Position = eLegendPosition.Right;
            pieChart.SetPosition(chartRow, 0, 0, 0);
            pieChart.SetSize(420, 280);

            // A value below 2 means no per-record rows, so only the pie chart is drawn.
            if (chartLastRow < 2)
            {
                return;
            }

            var idRange = worksheet.Cells[2, helperColumn + 3, chartLastRow, helperColumn + 3];
            var resistanceRange = worksheet.Cells[2, helperColumn + 4, chartLastRow, helperColumn + 4];
            var resistanceChart = worksheet.Drawings.AddChart("ResistanceChart", eChartType.ColumnClustered);
            resistanceChart.Title.Text = labels.ResistanceChartTitle;
            var resistanceSeries = resistanceChart.Series.Add(resistanceRange, idRange);
            resistanceSeries.Header = labels.ResistanceChartTitle;
            resistanceChart.ShowHiddenData = true;
            resistanceChart.Legend.Position = eLegendPosition.Bottom;
            // Column offset 4 places the resistance chart beside the pie chart, which starts in
            // column 0.
            resistanceChart.SetPosition(chartRow, 0, 4, 0);
            resistanceChart.SetSize(350, 280);

            var voltageRange = worksheet.Cells[2, helperColumn + 5, chartLastRow, helperColumn + 5];
            var voltageChart = worksheet.Drawings.AddChart("VoltageChart", eChartType.ColumnClustered);
            voltageChart.Title.Text = labels.VoltageChartTitle;
            var voltageSeries = voltageChart.Series.Add(voltageRange, idRange);
            voltageSeries.Header = labels.VoltageChartTitle;
            voltageChart.ShowHiddenData = true;
            voltageChart.Legend.Position = eLegendPosition.Bottom;
            // Fifteen rows lower puts the voltage chart under the resistance chart in the same
            // column.
            voltageChart.SetPosition(chartRow + 15, 0, 4, 0);
            voltageChart.SetSize(350, 280);
        }

        /// <summary>
        /// Writes a section band, a header row and one row per record starting at startRow, then
        /// shades alternate rows and borders the table.
        /// </summary>
        private static void WriteRawData(ExcelWorksheet worksheet, string sectionTitle, JObject[] tableHead, IList<JObject> records, int startRow)
        {
            // Merges at least one column so a missing or empty tableHead still yields a valid
            // range for the title.
            worksheet.Cells[startRow, 1, startRow, Math.Max(1, tableHead == null ? 1 : tableHead.Length)].Merge = true;
            worksheet.Cells[startRow, 1].Value = sectionTitle;
            StyleSection(worksheet.Cells[startRow, 1, startRow, Math.Max(1, tableHead == null ? 1 : tableHead.Length)]);

            if (tableHead == null || tableHead.Length == 0)
            {
                return;
            }

            for (var column = 0; column < tableHead.Length; column++)
            {
                // Header falls back to the item key when a column has no display name.
                worksheet.Cells[startRow + 1, column + 1].Value = (string)tableHead[column]["name"] ?? (string)tableHead[column]["item"];
            }

            var recordCount = records == null ? 0 : records.Count;
            for (var row = 0; row < recordCount; row++)
            {
                for (var column = 0; column < tableHead.Length; column++)
                {
                    var itemName = (string)tableHead[column]["item"];
                    var displayName = (string)tableHead[column]["name"];
                    // Lookup order: property named by item, then property named by display name,
                    // then the mapped device field if either name identifies one; a value still
                    // null is written as an empty string.
                    var value = DeviceFieldMapper.GetValue(records[row], itemName);
                    if (value == null)
                    {
                        value = DeviceFieldMapper.GetValue(records[row], displayName);
                    }

                    if (value == null)
                    {
                        DeviceField field;
                        if (DeviceFieldMapper.TryGetField(itemName, out field) || DeviceFieldMapper.TryGetField(displayName, out field))
                        {
                            value = DeviceFieldMapper.GetValue(records[row], tableHead, field);
                        }
                    }

                    worksheet.Cells[startRow + row + 2, column + 1].Value = value == null ? string.Empty : value.ToString();
                }
            }

            var headerRow = startRow + 1;
            // With no records lastDataRow equals headerRow, so no rows are shaded and borders
            // cover only the header.
            var lastDataRow = headerRow + recordCount;
            var lastColumn = tableHead.Length;
            var headerRange = worksheet.Cells[headerRow, 1, headerRow, lastColumn];
            headerRange.Style.Font.Bold = true;
            headerRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
            headerRange.Style.Fill.BackgroundColor.SetColor(Color.LightSteelBlue);

            for (var row = headerRow + 1; row <= lastDataRow; row++)
            {
                // Shades every second data row: with the header at 51, rows 53, 55 and so on get
                // the grey fill.
                if ((row - headerRow) % 2 == 0)
                {
                    var rowRange = worksheet.Cells[row, 1, row, lastColumn];
                    rowRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    rowRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(0xF0, 0xF0, 0xF0));
                }
            }

            var borderRange = worksheet.Cells[headerRow, 1, lastDataRow, lastColumn];
            borderRange.Style.Border.Top.Style = ExcelBorderStyle.Thin;
            borderRange.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            borderRange.Style.Border.Left.Style = ExcelBorderStyle.Thin;
            borderRange.Style.Border.Right.Style = ExcelBorderStyle.Thin;
        }

        private static void StyleSection(ExcelRange range)
        {
            range.Style.Font.Bold = true;
            range.Style.Fill.PatternType = ExcelFillStyle.Solid;
            range.Style.Fill.BackgroundColor.SetColor(Color.LightSteelBlue);
        }

        /// <summary>
        /// Up to three decimals in the current culture, e.g. 3.14159 becomes "3.142"; a missing
        /// value gives NoValue, or an empty string when labels is null.
        /// </summary>
        private static string FormatNullable(double? value, ReportLabels labels)
        {
            return value.HasValue ? value.Value.ToString("0.###", CultureInfo.CurrentCulture) : (labels == null ? string.Empty : labels.NoValue);
        }

        /// <summary>
        /// Plots chartColumn against the sequence numbers for rows 2 to recordCount + 1 and places
        /// the chart to the right of the table and sequence column.
        /// </summary>
        private static void AddNativeChart(
            ExcelWorksheet worksheet,
            JObject[] tableHead,
            int recordCount,
            int chartColumn,
            int sequenceColumn)
        {
            var lastRow = recordCount + 1;
            // FullAddress includes the sheet name, which the series reference needs.
            var chartAddress = worksheet.Cells[2, chartColumn, lastRow, chartColumn].FullAddress;
            var categoryAddress = worksheet.Cells[2, sequenceColumn, lastRow, sequenceColumn].FullAddress;
            var chartName = GetColumnDisplayName(tableHead, chartColumn);
            var chart = worksheet.Drawings.AddChart("HistoryChart", eChartType.ColumnClustered);
            chart.Title.Text = chartName;
            var series = chart.Series.Add(chartAddress, categoryAddress);
            series.Header = chartName;
            chart.Legend.Position = eLegendPosition.Bottom;
            chart.SetPosition(0, 0, tableHead.Length + 2, 0);
            chart.SetSize(760, 420);
        }

        /// <summary>
        /// Returns the one-based index of the first column whose item or name identifies the field
        /// mapped from chartParam, or -1 when tableHead is null, empty or has no match.
        /// </summary>
        private static int FindChartColumn(JObject[] tableHead, string chartParam)
        {
            if (tableHead == null || tableHead.Length == 0)
            {
                return -1;
            }

            var targetField = DeviceFieldMapper.GetChartField(chartParam);
            for (var columnIndex = 0; columnIndex < tableHead.Length; columnIndex++)
            {
                var itemName = (string)tableHead[columnIndex]["item"];
                var displayName = (string)tableHead[columnIndex]["name"];
                if (DeviceFieldMapper.IsFieldIdentifier(itemName, targetField) || DeviceFieldMapper.IsFieldIdentifier(displayName, targetField))
                {
                    return columnIndex + 1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns "Chart" for an out-of-range index, otherwise the display name, or the item key
        /// when the name is blank.
        /// </summary>
        private static string GetColumnDisplayName(JObject[] tableHead, int oneBasedColumn)
        {
            if (tableHead == null || oneBasedColumn <= 0 || oneBasedColumn > tableHead.Length)
            {
                return "Chart";
            }

            var displayName = (string)tableHead[oneBasedColumn - 1]["name"];
            var itemName = (string)tableHead[oneBasedColumn - 1]["item"];
            return string.IsNullOrWhiteSpace(displayName) ? itemName : displayName;
        }

        /// <summary>
        /// Tries, in order: a native JSON number, an invariant-culture parse, a current-culture
        /// parse, and finally the first signed decimal number found in the text, e.g. "12.5 mΩ"
        /// yields 12.5. A false result leaves value at 0.
        /// </summary>
        private static bool TryParseNumericToken(JToken token, out double value)
        {
            value = 0;
            if (token == null)
            {
                return false;
            }

            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
            {
                value = token.Value<double>();
                return true;
            }

            var stringValue = token.ToString();
            if (double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || double.TryParse(stringValue, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
            {
                return true;
            }

            // The pattern accepts only a dot as decimal separator, so it is parsed with the
            // invariant culture.
            var match = Regex.Match(stringValue, @"[-+]?\d+(\.\d+)?");
            return match.Success && double.TryParse(match.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }
    }
}
