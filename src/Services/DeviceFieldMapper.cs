/*
 * Resolves which column of a JSON device record holds a given DeviceField, accepting the column
 * number, the enum name or the Chinese name as identifier. One case-insensitive lookup table,
 * built once when the type loads, backs every identifier test. The record-level GetValue looks
 * first for a table-head entry whose "item", then whose "name", identifies the field, and reads
 * the record under that entry's "item" key. If that yields nothing, it takes any record property
 * whose own name identifies the field. GetText and TryGetDouble build on that lookup, and the
 * chart helpers map a chart parameter to resistance or voltage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace DORVOTIA.Services
{
    /// <summary>按列号、字段名或中文名找出记录中对应 DeviceField 的列。</summary>
    internal static class DeviceFieldMapper
    {
        /// <summary>
        /// Matches an optional sign, digits and an optional fraction, with no exponent; in ".5"
        /// only "5" matches.
        /// </summary>
        private static readonly Regex NumberRegex = new Regex(@"[-+]?\d+(\.\d+)?", RegexOptions.Compiled);

        /// <summary>
        /// Entry i is the name of the enum member whose value is i + 1, so CreateIdentifiers needs
        /// the members numbered 1 to 8 in this order; any other value indexes outside this array
        /// while the type initialises.
        /// </summary>
        private static readonly string[] ChineseNames = { "组号", "列表号", "时间", "内阻", "电压", "温度", "比较器", "评估" };

        /// <summary>
        /// Static fields initialise in textual order, so ChineseNames is already set when
        /// CreateIdentifiers runs; moving this line above it would break type initialisation.
        /// </summary>
        private static readonly Dictionary<string, DeviceField> Identifiers = CreateIdentifiers();

        /// <summary>由列号（"1"~"8"）、枚举名或中文名得到字段。</summary>
        public static bool TryGetField(string identifier, out DeviceField field)
        {
            field = default(DeviceField);
            // Trimming lets " 4 " find field 4, and the dictionary's comparer makes enum names
            // match in any case.
            return !string.IsNullOrWhiteSpace(identifier) && Identifiers.TryGetValue(identifier.Trim(), out field);
        }

        public static bool IsFieldIdentifier(string identifier, DeviceField field)
        {
            DeviceField found;
            return TryGetField(identifier, out found) && found == field;
        }

        /// <summary>取第一个存在的属性值（属性名不区分大小写）。</summary>
        public static JToken GetValue(JObject obj, params string[] names)
        {
            if (obj == null || names == null)
            {
                return null;
            }

            foreach (string name in names)
            {
                // Null or empty names are skipped, and the first name in argument order that
                // exists wins.
                JToken value = string.IsNullOrEmpty(name) ? null : obj.GetValue(name, StringComparison.OrdinalIgnoreCase);
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>取表头映射到该字段的列的值（先按列号，再按列名），否则取记录自身对应的键。</summary>
        public static JToken GetValue(JObject record, JObject[] tableHead, DeviceField field)
        {
            if (record == null)
            {
                return null;
            }

            // A match on "item" anywhere in the head beats any match on "name". For example, when
            // resistance is looked up, an entry with item "4" wins even if another entry is named
            // "内阻".
            JObject column = tableHead == null ? null
                : tableHead.FirstOrDefault(head => head != null && IsFieldIdentifier((string)head["item"], field))
                ?? tableHead.FirstOrDefault(head => head != null && IsFieldIdentifier((string)head["name"], field));
            // The record is read under the column's item key, not its name; a missing item leaves
            // a null name, which GetValue skips, so the code falls through.
            JToken value = column == null ? null : GetValue(record, (string)column["item"]);
            if (value != null)
            {
                return value;
            }

            // This fallback lets records keyed "5", "电压" or the enum name work without any table
            // head.
            JProperty property = record.Properties().FirstOrDefault(p => IsFieldIdentifier(p.Name, field));
            return property == null ? null : property.Value;
        }

        public static string GetText(JObject record, JObject[] tableHead, DeviceField field)
        {
            JToken value = GetValue(record, tableHead, field);
            // Null when no value is found, so callers can tell a missing field from an empty one.
            return value == null ? null : value.ToString().Trim();
        }

        /// <summary>取字段文本中的第一个数字，忽略单位（"12.35mΩ" 为 12.35）。</summary>
        public static bool TryGetDouble(JObject record, JObject[] tableHead, DeviceField field, out double value)
        {
            value = 0d;
            // "12.35mΩ" gives 12.35 and "-3.6V" gives -3.6; text with no digits gives false with
            // value 0. "3,675" gives 3, because only a dot counts as a decimal point.
            Match match = NumberRegex.Match(GetText(record, tableHead, field) ?? string.Empty);
            return match.Success && double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>曲线参数：IR 或内阻标识为内阻，V 或电压标识为电压。</summary>
        public static bool TryGetChartField(string chartParam, out DeviceField field)
        {
            string text = (chartParam ?? string.Empty).Trim();
            // Resistance is checked first, so any text that names it wins before the voltage test.
            if (string.Equals(text, "IR", StringComparison.OrdinalIgnoreCase) || IsFieldIdentifier(text, DeviceField.InternalResistance))
            {
                field = DeviceField.InternalResistance;
                return true;
            }

            // field is set to Voltage even when the result is false, so callers must check the
            // return value.
            field = DeviceField.Voltage;
            return string.Equals(text, "V", StringComparison.OrdinalIgnoreCase) || IsFieldIdentifier(text, DeviceField.Voltage);
        }

        /// <summary>同 TryGetChartField，未知时为内阻（DeviceSession.DefaultChartParam 为 "IR"）。</summary>
        public static DeviceField GetChartField(string chartParam)
        {
            DeviceField field;
            // null or unknown text such as "T" gives InternalResistance, and "5" gives Voltage.
            return TryGetChartField(chartParam, out field) ? field : DeviceField.InternalResistance;
        }

        private static Dictionary<string, DeviceField> CreateIdentifiers()
        {
            var identifiers = new Dictionary<string, DeviceField>(StringComparer.OrdinalIgnoreCase);
            // Each member gets three keys: its number as text, its enum name and its Chinese name.
            // A later key that collides with an earlier one overwrites it.
            foreach (DeviceField field in Enum.GetValues(typeof(DeviceField)))
            {
                identifiers[((int)field).ToString(CultureInfo.InvariantCulture)] = field;
                identifiers[field.ToString()] = field;
                identifiers[ChineseNames[(int)field - 1]] = field;
            }

            return identifiers;
        }
    }
}
