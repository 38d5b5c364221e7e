namespace DORVOTIA.Services
{
    /// <summary>设备配置参数中的强类型字段名。</summary>
    internal enum DeviceField
    {
        /// <summary>组号。</summary>
        Group = 1,
        /// <summary>列表号。</summary>
        List = 2,
        /// <summary>时间。</summary>
        Time = 3,
        /// <summary>内阻。</summary>
        InternalResistance = 4,
        /// <summary>电压。</summary>
        Voltage = 5,
        /// <summary>温度。</summary>
        Temperature = 6,
        /// <summary>比较器。</summary>
        Comparator = 7,
        /// <summary>评估。</summary>
        Assessment = 8
    }
}
