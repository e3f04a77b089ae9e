/*
 * Reads and writes one BIOS setting through WMI in the root\dcim\sysman\biosattributes namespace.
 * A read queries the attribute class given at construction for the row whose AttributeName matches
 * Name. A write invokes SetAttribute on the first instance of BIOSAttributeInterface. Each get or
 * set of CurrentValue goes to WMI again, and both paths throw ManagementException when no instance
 * is found.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;

namespace Torritix.LANTERIX.Core.BiosAttributes;

[ExcludeFromCodeCoverage]
internal class BiosAttribute : IBiosAttribute
{
    static readonly string WmiNamespace = @"root\dcim\sysman\biosattributes";
    static readonly string WmiSetAttributeClass = "BIOSAttributeInterface";
    static readonly string WmiSetAttributeMethod = "SetAttribute";

    public BiosAttribute(string className, string attributeName)
    {
        Class = className;
        Name = attributeName;
    }

    public string Class { get; private set; }
    public string Name { get; private set; }

    public string CurrentValue
    {
        get
        {
            return GetValue();
        }

        set
        {
            // The BiosStatus that SetValue returns is not passed on, so callers of this property
            // see exceptions but not a failed status.
            SetValue(value);
        }
    }

    internal string GetValue()
    {
        // Backslashes are doubled before quotes are escaped, because the reverse order would
        // double the backslash just added; a'b becomes a\'b inside the WQL string literal.
        var escapedName = Name?.Replace("\\", "\\\\").Replace("'", "\\'");
        var query = $"SELECT CurrentValue FROM {Class} WHERE AttributeName = '{escapedName}'";
        using (var searcher = new ManagementObjectSearcher(WmiNamespace, query))
        {
            using (var instanceCollection = searcher.Get())
            {
                var instance = instanceCollection.OfType<ManagementObject>()
                                                 .FirstOrDefault();
                if (instance is not null)
                {
                    return instance["CurrentValue"].ToString();
                }

                throw new ManagementException("No existing instance.");
            }
        }
    }

    internal BiosStatus SetValue(object value)
    {
        using (var wmiClass = new ManagementClass(WmiNamespace, WmiSetAttributeClass, null))
        {
            var input = wmiClass.GetMethodParameters(WmiSetAttributeMethod);
            // No security handle is supplied: type 0, zero handles and a null handle buffer.
            input["SecType"] = 0;
            input["SecHndCount"] = 0;
            input["SecHandle"] = null;
            input["AttributeName"] = Name;
            input["AttributeValue"] = value.ToString();

            using var instances = wmiClass.GetInstances();
            using var instance = instances.OfType<ManagementObject>()
                                          .FirstOrDefault();
            if (instance is not null)
            {
                using var output = instance.InvokeMethod(WmiSetAttributeMethod, input, null);
                var status = (int)output["Status"];
                // A status outside the enum, such as 7, maps to Unknown instead of producing an
                // undefined enum value.
                return Enum.IsDefined(typeof(BiosStatus), status) ? (BiosStatus)status : BiosStatus.Unknown;
            }

            throw new ManagementException("No existing instance.");
        }
    }
}
