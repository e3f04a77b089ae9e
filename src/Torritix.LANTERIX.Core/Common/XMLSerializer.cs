/*
 * Deserializes an XML file into a T with XmlSerializer. Failures do not throw: a blank path or any
 * read or parse error is logged and default(T) is returned, so callers must treat null as failure.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Core.Common;

public class XMLSerializer
{
    internal static ILog Logger = LogFactory.GetLogger(typeof(XMLSerializer));

    public XMLSerializer()
    {
    }

    public T Deserialize<T>(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            Logger.Warning("Deserialization failed. FilePath is null or empty.", nameof(Deserialize));
            return default;
        }

        T obj = default;
        try
        {
            Logger.Info("Deserializing XML file.", nameof(Deserialize));
            var serializer = new XmlSerializer(typeof(T));
            // DTD processing is prohibited and no resolver is set, so a document that contains a
            // DTD fails, ends in the catch, and returns default.
            using (var reader = new StreamReader(filePath))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                obj = (T)serializer.Deserialize(xmlReader);
            }
        }
        catch (Exception exception)
        {
            // SRLZR-100 equals SerializerErrorCodes.DeserializingFailure, but it is written here
            // as a literal.
            Logger.Error("ErrCode:SRLZR-100 Error while Deserializing XML file: ", exception, nameof(Deserialize));
        }

        return obj;
    }
}
