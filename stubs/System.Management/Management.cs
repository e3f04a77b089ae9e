// Stand-in for the WMI classes of System.Management that this program calls; the data comes
// from WmiRepository. Only the members the program uses are here.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>Error raised by a WMI operation.</summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    /// <summary>Options for getting an object; no option is used here.</summary>
    public class ObjectGetOptions
    {
    }

    /// <summary>Options for invoking a method; no option is used here.</summary>
    public class InvokeMethodOptions
    {
    }

    /// <summary>A WMI namespace on the local machine.</summary>
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public void Connect()
        {
        }
    }

    /// <summary>A WQL query.</summary>
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; }
    }

    /// <summary>A set of named property values.</summary>
    public class ManagementBaseObject : IDisposable
    {
        internal Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get => Properties.TryGetValue(propertyName, out object value) ? value : throw new ManagementException("Not found");
            set => Properties[propertyName] = value;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A WMI instance.</summary>
    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string scope, string className)
        {
            Scope = scope;
            ClassName = className;
        }

        public ManagementObject(string path)
        {
            ManagementObject found = WmiRepository.Get(path);
            Scope = found.Scope;
            ClassName = found.ClassName;
            foreach (KeyValuePair<string, object> property in found.Properties)
            {
                Properties[property.Key] = property.Value;
            }
        }

        internal string Scope { get; }

        internal string ClassName { get; }

        /// <summary>
        /// Only the firmware attribute interface's SetAttribute method exists here.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (methodName != "SetAttribute")
            {
                throw new ManagementException("Method not found: " + methodName);
            }

            var output = new ManagementBaseObject();
            output["Status"] = WmiRepository.SetAttribute(Scope, inParameters["AttributeName"]?.ToString(), inParameters["AttributeValue"]?.ToString());
            return output;
        }
    }

    /// <summary>A WMI class.</summary>
    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string scope, string path, ObjectGetOptions options) : base(scope, path)
        {
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(WmiRepository.Find(Scope, ClassName, null, null));
        }
    }

    /// <summary>The instances a query or class returned.</summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Runs a WQL query in a namespace.</summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _scope;
        private readonly string _query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _scope = scope;
            _query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope.Path, query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WmiRepository.Query(_scope, _query));
        }

        public void Dispose()
        {
        }
    }
}
