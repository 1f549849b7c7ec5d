// Stand-in for the SystemWrapper library (not served by the package registry): the XML
// serializer wrapper, handing each call on to System.Xml.Serialization.XmlSerializer.
using System;
using System.Xml.Serialization;
using SystemInterface.IO;
using SystemInterface.XML.Serialization;

namespace SystemInterface.XML.Serialization
{
    public interface IXmlSerializer
    {
        object Deserialize(IFileStream stream);
    }
}

namespace SystemWrapper.XML.Serialization
{
    public class XmlSerializerWrapper : IXmlSerializer
    {
        private XmlSerializer _serializer;

        public void NewXMLSerializer(Type type, Type[] extraTypes)
        {
            _serializer = new XmlSerializer(type, extraTypes);
        }

        public object Deserialize(IFileStream stream)
        {
            return _serializer.Deserialize(stream.StreamInstance);
        }
    }
}
