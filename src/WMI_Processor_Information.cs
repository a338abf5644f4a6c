/*
 * Reads single facts about the first processor through WMI. Each public getter names one
 * Win32_Processor property. GetProcessorValue selects just that property and returns its value
 * from the first object the query yields, and the getter converts the result to a string or an
 * unsigned number.
 */
using System;
using System.Management;

namespace WMI_ProcessorInformation
{
    /// <summary>
    /// Reads the processor through WMI (class Win32_Processor).
    /// </summary>
    public class WMI_Processor_Information
    {
        public static string GetCpuCaption()
        {
            // If the query yields no object the value is null, which Convert turns into an empty
            // string here and into 0 in the numeric getters.
            return Convert.ToString(GetProcessorValue("Caption"));
        }

        public static uint GetCpuCores()
        {
            return Convert.ToUInt32(GetProcessorValue("NumberOfCores"));
        }

        public static string GetCpuManufacturer()
        {
            return Convert.ToString(GetProcessorValue("Manufacturer"));
        }

        public static ushort GetCpuDataWidth()
        {
            return Convert.ToUInt16(GetProcessorValue("DataWidth"));
        }

        public static uint GetCpuClockSpeed()
        {
            return Convert.ToUInt32(GetProcessorValue("CurrentClockSpeed"));
        }

        // The value of the first processor, as WMI lists one Win32_Processor per socket.
        private static object GetProcessorValue(string property)
        {
            // The property name is used twice, in the SELECT list and in the indexer below, so
            // each getter passes its name once and the two stay in step.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM Win32_Processor"))
            {
                foreach (ManagementBaseObject processor in searcher.Get())
                    return processor[property];
            }
            // Reached only when the query yields no object at all.
            return null;
        }
    }
}
