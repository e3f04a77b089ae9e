/*
 * Factory that binds an attribute name to one of three WMI classes, for enumeration, integer or
 * string attributes. Nothing is checked or queried until the returned object's CurrentValue is
 * used.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.LANTERIX.Core.BiosAttributes;

[ExcludeFromCodeCoverage]
public static class BiosAttributeManager
{
    const string EnumerationAttribute = "EnumerationAttribute";
    const string IntegerAttribute = "IntegerAttribute";
    const string StringAttribute = "StringAttribute";

    public static IBiosAttribute GetEnumerationAttribute(string attributeName)
    {
        return new BiosAttribute(EnumerationAttribute, attributeName);
    }

    public static IBiosAttribute GetIntegerAttribute(string attributeName)
    {
        return new BiosAttribute(IntegerAttribute, attributeName);
    }

    public static IBiosAttribute GetStringAttribute(string attributeName)
    {
        return new BiosAttribute(StringAttribute, attributeName);
    }
}
