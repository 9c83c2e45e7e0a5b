using System.IO;
using System.Xml;
using Intel.DAL.Common.DataTree.Serialization.Xml;

namespace Intel.DAL.Common.DataTree.Serialization
{
    /// <summary>
    /// Class for serializing trees to XML and deserializing them from XML
    /// </summary>
    public class TreeXmlSerializer : TreeSerializer
    {
        /// <summary>
        /// A serializer that implements version 2 of the XML schema
        /// </summary>
        public static readonly TreeXmlSerializer Default = new TreeXmlSerializer();

        /// <summary>
        /// A serializer that implements version 1 (legacy mode) of the XML schema
        /// </summary>
        public static readonly TreeXmlSerializer Legacy = new TreeXmlSerializer(legacy: true);

        /// <summary>
        /// Determines if the serializer can import legacy documents. 
        /// 
        /// e.g. "Version 1" documents that use "idx" and do not
        /// implicitly define "indices" for parents
        /// </summary>
        private readonly bool _legacy;

        /// <summary>
        /// Initializes an instance of the XML serializer that implements version 2 of the schema and does NOT allow legacy documents.
        /// </summary>
        public TreeXmlSerializer() 
            : this(false)
        {
        }

        /// <summary>
        /// Initializes an instance of the XML serializer
        /// </summary>
        /// <param name="legacy">If true, serializer can import legacy documents (implements version 1 of the schema)</param>
        public TreeXmlSerializer(bool legacy)
        {
            _legacy = legacy;
        }
        
        /// <summary>
        /// Serialize from a tree nav to an output stream.
        /// </summary>
        /// <param name="nav">Nav to serialized. This is traversed until the end is reached.</param>
        /// <param name="output">Output stream to write serialized data to.</param>
        public override void Serialize(TreeNav nav, Stream output)
        {
            var settings = new XmlWriterSettings() { Indent = true };

            using (var writer = XmlWriter.Create(output, settings))
            {
                var treeWriter = new TreeXmlWriter(_legacy);
                treeWriter.WriteToXml(nav, writer, true, true);
            }
        }

        /// <summary>
        /// Serialize from a tree nav to an XML writer
        /// </summary>
        /// <param name="nav">Nav to serialized</param>
        /// <param name="writer">XML writer will be written to. Writer must be in the document-open or fragment state (i.e. <see cref="XmlWriter.WriteStartDocument()"/> or <see cref="XmlWriter.WriteStartElement(string)"/> must have been called)</param>
        public void Serialize(TreeNav nav, XmlWriter writer)
        {
            var treeWriter = new TreeXmlWriter(_legacy);
            treeWriter.WriteToXml(nav, writer, true, true);
        }

        /// <summary>
        /// Deserialize from an input stream to a tree nav
        /// </summary>
        /// <param name="input">Input stream containing serialized data</param>
        public override TreeNav Deserialize(Stream input)
        {
            return new TreeXmlReader(_legacy).ReadFromXml(input);
        }

        /// <summary>
        /// Serialize from a tree nav to an XML string.
        /// </summary>
        /// <param name="nav">Nav to serialized. This is traversed until the end is reached.</param>
        public string SerializeToXmlString(TreeNav nav)
        {
            var treeWriter = new TreeXmlWriter(_legacy);
            return treeWriter.WriteToXmlString(nav, true, true);
        }

        /// <summary>
        /// Deserialize from an XML string to a tree nav.
        /// </summary>
        /// <param name="xml">XML string containing serialized data.</param>
        public TreeNav DeserializeFromXmlString(string xml)
        {
            return new TreeXmlReader(_legacy).ReadFromXml(xml);
        }
    }
}
