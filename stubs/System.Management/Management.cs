// Stand-in for Windows' WMI (System.Management) on machines without it: only what
// ClientPorts.GetAvailablePorts calls. The Win32_PnPEntity instances are the serial ports
// present, one for each COM<n> entry (a link to a serial device) in the working directory.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (!properties.TryGetValue(propertyName, out value))
            {
                throw new ManagementException("Not found: " + propertyName);
            }
            return value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties)
        {
        }
    }

    public class ManagementClass : ManagementObject
    {
        private readonly string path;

        public ManagementClass(string path) : base(new Dictionary<string, object> { { "Name", path } })
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementBaseObject>();
            // In this stub only Win32_PnPEntity is accepted and its instances are only serial
            // ports, whereas real WMI accepts any class path and lists every Plug and Play device.
            if (path == "Win32_PnPEntity")
            {
                foreach (var entry in Directory.GetFileSystemEntries(Directory.GetCurrentDirectory(), "COM*"))
                {
                    var name = Path.GetFileName(entry);
                    if (Regex.IsMatch(name, "^COM[0-9]+$"))
                    {
                        instances.Add(new ManagementObject(new Dictionary<string, object> { { "Name", "Serial port (" + name + ")" } }));
                    }
                }
            }
            else
            {
                throw new ManagementException("Invalid class: " + path);
            }
            return new ManagementObjectCollection(instances);
        }
    }

    /// <summary>
    /// Unlike the real collection, this stub only enumerates and has no Count, CopyTo or Dispose.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
