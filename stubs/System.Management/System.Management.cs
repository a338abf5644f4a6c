// Stand-in for WMI's System.Management, for Mono off Windows: answers the one query that
// WMI_Processor_Information makes, Win32_Processor, from this machine's /proc/cpuinfo and
// Environment. Other WMI classes are not answered.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            // An unknown property throws KeyNotFoundException in this stub, whereas
            // System.Management throws ManagementException.
            get { return _properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            // Only the class name after FROM is kept and the SELECT list is ignored, so this stub
            // returns every property it knows whatever was asked for, unlike WMI.
            _className = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementBaseObject> objects = new List<ManagementBaseObject>();
            // Any other class gives an empty collection in this stub, where WMI would query that
            // class.
            if (string.Equals(_className, "Win32_Processor", StringComparison.OrdinalIgnoreCase))
                objects.Add(ReadProcessor());
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }

        // The first processor's fields of /proc/cpuinfo, and the number of processors listed.
        private static ManagementBaseObject ReadProcessor()
        {
            Dictionary<string, string> cpu = new Dictionary<string, string>();
            int processors = 0;
            foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                string key = line.Substring(0, colon).Trim();
                if (key == "processor") processors++;
                if (!cpu.ContainsKey(key)) cpu[key] = line.Substring(colon + 1).Trim();
            }

            string caption;
            if (!cpu.TryGetValue("model name", out caption))
            {
                // ARM lists no model name: the caption is made of its CPU fields.
                caption = "ARMv" + Field(cpu, "CPU architecture") + " Variant " + Field(cpu, "CPU variant") + " Part " + Field(cpu, "CPU part") + " Revision " + Field(cpu, "CPU revision");
            }
            string manufacturer;
            if (!cpu.TryGetValue("vendor_id", out manufacturer))
                manufacturer = Field(cpu, "CPU implementer");
            string cores;
            uint coreCount = cpu.TryGetValue("cpu cores", out cores) ? uint.Parse(cores) : (uint)Math.Max(processors, 1);
            string mhz;
            uint clockSpeed = cpu.TryGetValue("cpu MHz", out mhz) ? (uint)Math.Round(double.Parse(mhz, Globalization.CultureInfo.InvariantCulture)) : 0;

            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties["Caption"] = caption;
            properties["NumberOfCores"] = coreCount;
            properties["Manufacturer"] = manufacturer;
            properties["DataWidth"] = (ushort)(Environment.Is64BitOperatingSystem ? 64 : 32);
            properties["CurrentClockSpeed"] = clockSpeed;
            return new ManagementBaseObject(properties);
        }

        private static string Field(Dictionary<string, string> cpu, string key)
        {
            string value;
            return cpu.TryGetValue(key, out value) ? value : "";
        }
    }
}
