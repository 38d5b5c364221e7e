using Newtonsoft.Json.Linq;

namespace DORVOTIA.Services
{
    /// <summary>历史记录柱状图指标。</summary>
    internal enum DashboardMetric
    {
        InternalResistance = 0,
        Voltage = 1
    }
}
