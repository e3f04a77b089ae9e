// Stand-in for Windows Management Instrumentation (WMI), which Mono does not implement.
// The instances live in an XML file named by the WMI_DATA_FILE environment variable:
// <Instances><Instance Namespace="root\wmi" Class="X"><Property Name="P" Type="bool">v</Property></Instance></Instances>
// Values may hold environment variables (%COMPUTERNAME%); Type is string (default), bool or int.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    /// <summary>
    /// Loads the instances file and answers queries, object paths and attribute writes from it.
    /// </summary>
    internal static class WmiRepository
    {
        internal const string DataFileVariable = "WMI_DATA_FILE";

        private static readonly Regex SelectPattern = new Regex(
            @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)')?\s*$",
            RegexOptions.IgnoreCase);

        private static readonly Regex ObjectPathPattern = new Regex(@"^(?:(.+):)?(\w+)\.(\w+)=(['""])(.*)\4$");

        /// <summary>
        /// Runs a WQL query of the form SELECT ... FROM Class [WHERE Property = 'value'].
        /// </summary>
        internal static List<ManagementObject> Query(string scope, string query)
        {
            Match match = SelectPattern.Match(query ?? string.Empty);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }

            string value = Regex.Replace(match.Groups[3].Value, @"\\(.)", "$1");
            return Find(scope, match.Groups[1].Value, match.Groups[2].Success ? match.Groups[2].Value : null, value);
        }

        /// <summary>
        /// Resolves an object path of the form [namespace:]Class.Key='value'.
        /// </summary>
        internal static ManagementObject Get(string path)
        {
            Match match = ObjectPathPattern.Match(path ?? string.Empty);
            if (!match.Success)
            {
                throw new ManagementException("Invalid object path");
            }

            string scope = match.Groups[1].Success ? match.Groups[1].Value : @"root\cimv2";
            return Find(scope, match.Groups[2].Value, match.Groups[3].Value, match.Groups[5].Value).FirstOrDefault()
                ?? throw new ManagementException("Not found");
        }

        /// <summary>
        /// Instances of a class in a namespace, all or those whose property equals the value.
        /// </summary>
        internal static List<ManagementObject> Find(string scope, string className, string property, string value)
        {
            string wantedScope = NormalizeScope(scope);
            return Load().Root.Elements("Instance")
                .Where(i => string.Equals(NormalizeScope((string)i.Attribute("Namespace")), wantedScope, StringComparison.OrdinalIgnoreCase)
                         && string.Equals((string)i.Attribute("Class"), className, StringComparison.OrdinalIgnoreCase))
                .Select(ToObject)
                .Where(o => property == null || string.Equals(o.Properties.TryGetValue(property, out object v) ? v?.ToString() : null, value, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Sets CurrentValue of the named attribute in the namespace, as the firmware interface
        /// does, and saves the file. Returns 0 on success, 2 (invalid parameter) when no
        /// attribute has that name.
        /// </summary>
        internal static int SetAttribute(string scope, string attributeName, string attributeValue)
        {
            XDocument document = Load();
            XElement currentValue = document.Root.Elements("Instance")
                .Where(i => string.Equals(NormalizeScope((string)i.Attribute("Namespace")), NormalizeScope(scope), StringComparison.OrdinalIgnoreCase)
                         && i.Elements("Property").Any(p => (string)p.Attribute("Name") == "AttributeName" && p.Value == attributeName))
                .SelectMany(i => i.Elements("Property"))
                .FirstOrDefault(p => (string)p.Attribute("Name") == "CurrentValue");
            if (currentValue == null)
            {
                return 2;
            }

            currentValue.Value = attributeValue;
            document.Save(DataFile);
            return 0;
        }

        private static string DataFile =>
            Environment.GetEnvironmentVariable(DataFileVariable)
            ?? throw new ManagementException("WMI is not available: " + DataFileVariable + " is not set.");

        private static XDocument Load()
        {
            try
            {
                return XDocument.Load(DataFile);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Xml.XmlException)
            {
                throw new ManagementException("WMI is not available: " + ex.Message);
            }
        }

        private static string NormalizeScope(string scope)
        {
            return Regex.Replace(scope ?? @"root\cimv2", @"^\\\\[^\\]+\\", string.Empty).Replace('/', '\\');
        }

        private static ManagementObject ToObject(XElement instance)
        {
            var managementObject = new ManagementObject((string)instance.Attribute("Namespace"), (string)instance.Attribute("Class"));
            foreach (XElement property in instance.Elements("Property"))
            {
                string text = Environment.ExpandEnvironmentVariables(property.Value);
                switch ((string)property.Attribute("Type"))
                {
                    case "bool":
                        managementObject.Properties[(string)property.Attribute("Name")] = bool.Parse(text);
                        break;
                    case "int":
                        managementObject.Properties[(string)property.Attribute("Name")] = int.Parse(text);
                        break;
                    default:
                        managementObject.Properties[(string)property.Attribute("Name")] = text;
                        break;
                }
            }

            return managementObject;
        }
    }
}
