/*
 * Maps a software catalog manifest XML document onto plain classes for XmlSerializer. The root
 * Manifest carries catalog-level attributes and one SoftwareComponent per repeated child element.
 * Each component holds its own attributes plus child objects for names, supported devices, systems
 * and operating systems, hashes, install arguments and return code mappings. Data moves only
 * between XML text and these property setters; the classes hold no logic and share no state. Many
 * child types pair an attribute with a Display element that holds localized text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// XmlSerializer only accepts a root element with this exact local name and namespace; a document
/// whose root is in another namespace makes deserialization throw.
/// </summary>
[XmlRoot("Manifest", Namespace = "openmanage/cm/dm")]
public class Manifest
{

    [XmlAttribute("baseLocation")]
    public string BaseLocation { get; set; }

    /// <summary>
    /// Kept as a raw string, unlike SoftwareComponent.DateTime, so any text is accepted here
    /// without date parsing.
    /// </summary>
    [XmlAttribute("dateTime")]
    public string DateTime { get; set; }

    [XmlAttribute("identifier")]
    public string Identifier { get; set; }

    [XmlAttribute("releaseID")]
    public string ReleaseID { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; }


    /// <summary>
    /// XmlElement on a list maps each repeated SoftwareComponent child directly under the root,
    /// with no wrapping collection element.
    /// </summary>
    [XmlElement("SoftwareComponent")]
    public List<SoftwareComponent> SoftwareComponent { get; set; }

}

public class SoftwareComponent
{

    [XmlAttribute("schemaVersion")]
    public string SchemaVersion { get; set; }

    /// <summary>
    /// Bool attributes are read as xs:boolean, so only true, false, 1 or 0 parse; a missing
    /// attribute leaves false.
    /// </summary>
    [XmlAttribute("firstPointOfContact")]
    public bool FirstPointOfContact { get; set; }

    [XmlAttribute("requiredSw")]
    public bool RequiredSw { get; set; }

    [XmlAttribute("requiredSwOnManaged")]
    public bool RequiredSwOnManaged { get; set; }

    [XmlAttribute("installationPhase")]
    public string InstallationPhase { get; set; }

    [XmlAttribute("releaseID")]
    public string ReleaseID { get; set; }

    [XmlAttribute("releaseDate")]
    public string ReleaseDate { get; set; }

    [XmlAttribute("vendorVersion")]
    public string VendorVersion { get; set; }

    [XmlAttribute("torritixVersion")]
    public string TorritixVersion { get; set; }

    [XmlAttribute("packageType")]
    public string PackageType { get; set; }

    [XmlAttribute("path")]
    public string Path { get; set; }

    [XmlAttribute("packageID")]
    public string PackageID { get; set; }

    /// <summary>
    /// Fully qualified because the file has no using System; parsed as xs:dateTime, so text in
    /// another format makes deserialization throw.
    /// </summary>
    [XmlAttribute("dateTime")]
    public System.DateTime DateTime { get; set; }

    /// <summary>
    /// Must hold a 32-bit integer; a missing attribute leaves 0, which can't be told apart from an
    /// explicit 0.
    /// </summary>
    [XmlAttribute("size")]
    public int Size { get; set; }

    [XmlAttribute("identifier")]
    public string Identifier { get; set; }

    [XmlAttribute("useBaselocation")]
    public bool UseBaselocation { get; set; }


    [XmlElement("Name")]
    public Name Name { get; set; }

    [XmlElement("ComponentType")]
    public ComponentType ComponentType { get; set; }

    /// <summary>
    /// Description reuses Display, so this element's own lang attribute and text bind here
    /// directly, with no nested Display child as under Name.
    /// </summary>
    [XmlElement("Description")]
    public Display Description { get; set; }

    [XmlElement("Category")]
    public Category Category { get; set; }

    [XmlElement("SupportedDevices")]
    public SupportedDevices SupportedDevices { get; set; }

    [XmlElement("SupportedSystems")]
    public SupportedSystems SupportedSystems { get; set; }

    [XmlElement("SupportedOperatingSystems")]
    public SupportedOperatingSystems SupportedOperatingSystems { get; set; }

    [XmlElement("ImportantInfo")]
    public ImportantInfo ImportantInfo { get; set; }

    [XmlElement("Criticality")]
    public Criticality Criticality { get; set; }

    [XmlElement("Cryptography")]
    public Cryptography Cryptography { get; set; }

    [XmlElement("SupportedRegions")]
    public SupportedRegions SupportedRegions { get; set; }

    [XmlElement("InstallInstructions")]
    public InstallInstructions InstallInstructions { get; set; }

    /// <summary>
    /// XML names are case-sensitive, so Inventoryinfo and returncodes must appear with exactly this
    /// casing or the property stays null.
    /// </summary>
    [XmlElement("Inventoryinfo")]
    public Inventoryinfo Inventoryinfo { get; set; }

    [XmlElement("returncodes")]
    public ReturnCodes ReturnCodes { get; set; }

}

public class Name
{

    [XmlElement("Display")]
    public Display Display { get; set; }

}

/// <summary>
/// XmlText binds the element's character content to Value, next to the lang attribute.
/// </summary>
public class Display
{

    [XmlAttribute("lang")]
    public string Lang { get; set; }


    [XmlText]
    public string Value { get; set; }

}

public class ComponentType
{

    [XmlAttribute("value")]
    public string Value { get; set; }


    [XmlElement("Display")]
    public Display Display { get; set; }

}

public class Category
{

    [XmlAttribute("value")]
    public string Value { get; set; }


    [XmlElement("Display")]
    public Display Display { get; set; }

}

public class SupportedDevices
{

    [XmlElement("Device")]
    public List<Device> Devices { get; set; }

}

public class Device
{

    [XmlAttribute("componentID")]
    public string ComponentID { get; set; }

    [XmlAttribute("embedded")]
    public bool Embedded { get; set; }


    [XmlElement("Display")]
    public Display Display { get; set; }

}

public class SupportedSystems
{

    [XmlElement("Brand")]
    public List<Brand> Brands { get; set; }

}

public class Brand
{

    [XmlAttribute("key")]
    public string Key { get; set; }

    [XmlAttribute("prefix")]
    public string Prefix { get; set; }


    [XmlElement("Display")]
    public Display Display { get; set; }

    [XmlElement("Model")]
    public List<Model> Models { get; set; }

}

public class Model
{

    [XmlAttribute("systemID")]
    public string SystemID { get; set; }


    [XmlElement("Display")]
    public Display Display { get; set; }

}

public class SupportedOperatingSystems
{

    /// <summary>
    /// Without using System, OperatingSystem here resolves to the class below, not
    /// System.OperatingSystem.
    /// </summary>
    [XmlElement("OperatingSystem")]
    public List<OperatingSystem> OperatingSystems { get; set; }

}

public class OperatingSystem
{

    [XmlAttribute("osCode")]
    public string OsCode { get; set; }

    [XmlAttribute("osVendor")]
    public string OsVendor { get; set; }

    [XmlAttribute("osArch")]
    public string OsArch { get; set; }

    [XmlAttribute("majorVersion")]
    public int MajorVersion { get; set; }

    [XmlAttribute("minorVersion")]
    public int MinorVersion { get; set; }

    /// <summary>
    /// The lowercase property name doesn't affect mapping, since the attribute name is given
    /// explicitly.
    /// </summary>
    [XmlAttribute("buildNumber")]
    public int buildNumber { get; set; }

    [XmlAttribute("spMajorVersion")]
    public int SpMajorVersion { get; set; }

    [XmlAttribute("spMinorVersion")]
    public int SpMinorVersion { get; set; }


    [XmlElement("Display")]
    public Display Display { get; set; }

}

public class ImportantInfo
{

    [XmlAttribute("URL")]
    public string URL { get; set; }


    [XmlElement("Display")]
    public Display Display { get; set; }

}

public class Criticality
{

    /// <summary>
    /// Parsed as an integer; a non-numeric value attribute makes deserialization throw.
    /// </summary>
    [XmlAttribute("value")]
    public int Value { get; set; }


    [XmlElement("Display")]
    public Display Display { get; set; }

}

public class Cryptography
{

    [XmlElement("Hash")]
    public Hash Hash { get; set; }

}

public class Hash
{

    [XmlAttribute("algorithm")]
    public string Algorithm { get; set; }


    [XmlText]
    public string Value { get; set; }

}

public class SupportedRegions
{

    /// <summary>
    /// Each region element's text becomes one string entry.
    /// </summary>
    [XmlElement("region")]
    public List<string> Regions { get; set; }

}

public class InstallInstructions
{

    [XmlAttribute("SilentInstallArgs")]
    public string SilentInstallArgs { get; set; }

    [XmlAttribute("LoggingArguments")]
    public string LoggingArguments { get; set; }

}

public class Inventoryinfo
{

    [XmlAttribute("msiupgradecode")]
    public string MsiUpgradeCode { get; set; }

}

public class ReturnCodes
{

    /// <summary>
    /// Each returncodemapping element pairs a name with an integer vendor return code.
    /// </summary>
    [XmlElement("returncodemapping")]
    public List<ReturnCodeMapping> ReturnCodeMappings { get; set; }

}

public class ReturnCodeMapping
{

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("vendorreturncode")]
    public int VendorReturnCode { get; set; }

}
