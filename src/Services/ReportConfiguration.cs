/*
 * Holds a report's settings and the localized texts a report is built from.
 */
using System.Reflection;

namespace DORVOTIA.Services
{
    /// <summary>报告配置：组号、测试对象、测试地点、报告人。</summary>
    internal sealed class ReportConfiguration
    {
        public string Group { get; set; }

        public string TestObject { get; set; }

        public string TestLocation { get; set; }

        public string Reporter { get; set; }
    }

    /// <summary>报告中的文字，每个属性对应资源 "Report_" + 属性名。</summary>
    internal sealed class ReportLabels
    {
        public string Title { get; set; }

        public string BasicInfoSection { get; set; }

        public string TestObject { get; set; }

        public string TestLocation { get; set; }

        public string Reporter { get; set; }

        public string Group { get; set; }

        public string BatteryCount { get; set; }

        public string StartTime { get; set; }

        public string AverageTemperature { get; set; }

        public string AverageResistance { get; set; }

        public string AverageVoltage { get; set; }

        public string ConclusionSection { get; set; }

        public string ConclusionSummaryFormat { get; set; }

        public string PassRecordIdsFormat { get; set; }

        public string WarningRecordIdsFormat { get; set; }

        public string FailRecordIdsFormat { get; set; }

        public string ChartsSection { get; set; }

        public string ResultChartTitle { get; set; }

        public string ResistanceChartTitle { get; set; }

        public string VoltageChartTitle { get; set; }

        public string RawDataSection { get; set; }

        public string NoValue { get; set; }

        /// <summary>按当前语言从资源填充全部文字。</summary>
        public static ReportLabels Current()
        {
            // Reflection fills each public property by its name, so a new text property needs a
            // matching Report_ resource key, and renaming a property changes which key is read.
            var labels = new ReportLabels();
            foreach (PropertyInfo property in typeof(ReportLabels).GetProperties())
            {
                // Example: Title is read from Report_Title; the null argument is the index, since
                // none of these properties is an indexer.
                property.SetValue(labels, LanguageManager.GetString("Report_" + property.Name), null);
            }

            return labels;
        }
    }
}
