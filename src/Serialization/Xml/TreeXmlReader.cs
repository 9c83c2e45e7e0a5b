/*
 * Builds a tree from XML in which each ordinary element is a vertex, and each name starting with
 * an underscore is a keyword that sets a property of the enclosing vertex, either as an attribute
 * or as a child element. Parse reads nodes in order. BeginNode pushes a TreeXmlNode, applies its
 * attributes and links it to the node below it on the stack; EndNode pops it and builds its
 * vertex, so children are built before their parent. Values gathered on the nodes are bound into a
 * fresh context at the end, through the last node closed. Nodes and val-enum lists that carry an
 * xml id are recorded so later borrow and val-enums references can reuse them, and both the stack
 * and that record persist across calls on one reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Serialization.Xml
{
    internal class TreeXmlReader
    {
        /// <summary>
        /// The parameterless form reads without legacy keywords.
        /// </summary>
        public TreeXmlReader()
            : this(legacy: false)
        {
        }

        /// <summary>
        /// The open vertex elements; the top is the node that keyword elements and new children
        /// apply to.
        /// </summary>
        private readonly Stack<TreeXmlNode> _nodeStack = new Stack<TreeXmlNode>();
        /// <summary>
        /// The node most recently closed; after a full parse it is the outermost element.
        /// </summary>
        private TreeXmlNode _lastNode;
        private TreeNavContext _context;
        /// <summary>
        /// The reader being parsed; the _datatree keyword swaps in a nested reader and then
        /// restores this one.
        /// </summary>
        private XmlReader _reader;
        /// <summary>
        /// Created on the first xml id, so it may still be null when vertices are built.
        /// </summary>
        private Dictionary<string, TreeXmlNode> _nodesWithXmlIds;
        /// <summary>
        /// When set, the _instances keyword is accepted as subscripts.
        /// </summary>
        private readonly bool _legacy;

        // text and streams are read alike: indentation and comments carry nothing
        private static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true };

        /// <summary>
        /// Keywords listed here read their own attributes or content in element form; every other
        /// keyword element must carry a value attribute.
        /// </summary>
        private static readonly HashSet<string> SpecialKeywords = new HashSet<string> { TreeXmlKeywords.Value, TreeXmlKeywords.Tag, TreeXmlKeywords.ValEnum, TreeXmlKeywords.ValEnums, TreeXmlKeywords.ValFlag, TreeXmlKeywords.ValFlags, TreeXmlKeywords.Text, TreeXmlKeywords.Borrow, TreeXmlKeywords.Description };

        public TreeXmlReader(bool legacy)
        {
            _legacy = legacy;
        }

        /// <summary>
        /// Parses an XML string and returns a DataTree.TreeNav representing the parsed object.
        /// There are no required root element and node names.
        /// See 'Embedded Description/DataTree/DataTreeSchema.xsd' for other rules.
        /// </summary>
        /// <param name="xml">XML string to parse.</param>
        /// <returns>A DataTree.TreeNav object that represents the parsed XML.</returns>
        public TreeNav ReadFromXml(string xml)
        {
            // The XmlReader made here is disposed by the overload it is passed to.
            return ReadFromXml(XmlReader.Create(new StringReader(xml), ReaderSettings));
        }

        public TreeNav ReadFromXml(XmlReader reader)
        {
            // Each call gets a new context, but the node stack and the xml id record are not
            // cleared.
            _context = new TreeNavContext();
            // The original reader is kept aside so it is disposed even when a nested _datatree
            // reader is current at the time of an exception.
            XmlReader finalReader = _reader = reader;
            try
            {
                Parse();
            }
            catch (DataTreeXmlParserException)
            {
                // Parser, XML and schema exceptions pass through unchanged. Any other exception,
                // such as Dictionary.Add rejecting a duplicate val-enum value, is rewrapped by
                // ParseError with the current position.
                throw;
            }
            catch (XmlException)
            {
                throw;
            }
            catch (XmlSchemaException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ParseError(ex.Message, ex);
            }
            finally
            {
                if (finalReader != null)
                {
                    finalReader.Dispose();
                }
            }

            // The navigator gets the context only when BindValues returns true; otherwise its
            // CurrentContext is left unset.
            return _lastNode.BindValues(_context) ? new TreeNav(_lastNode.Vertex) { CurrentContext = _context } : new TreeNav(_lastNode.Vertex);
        }

        /// <summary>
        /// Parses the stream and returns a <see cref="DataTree.TreeNav"/> representing the parsed object.
        /// There are no required root element and node names.
        /// See 'Embedded Description/DataTree/DataTreeSchema.xsd' for other rules.
        /// </summary>
        /// <param name="stream">A stream that contains the XML to parse.</param>
        /// <returns>A <see cref="DataTree.TreeNav"/> object that represents the parsed XML.</returns>
        public TreeNav ReadFromXml(Stream stream)
        {
            // ReaderSettings leaves CloseInput at its default of false, so the caller's stream
            // stays open after the reader is disposed.
            using (var reader = XmlReader.Create(stream, ReaderSettings))
            {
                return ReadFromXml(reader);
            }
        }

        private void ParseError(string message)
        {
            ParseError(message, null);
        }

        private void ParseError(string message, Exception ex)
        {
            var lineInfo = _reader as IXmlLineInfo;

            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                var points = string.Format("Line {0}, position {1}", lineInfo.LineNumber, lineInfo.LinePosition);

                throw new DataTreeXmlParserException(message + ": " + points, ex, lineInfo.LineNumber, lineInfo.LinePosition);
            }
            
            throw new DataTreeXmlParserException(message, ex);
        }

        private void Parse()
        {
            while (_reader.Read())
            {
                var node = _nodeStack.Count > 0 ? _nodeStack.Peek() : null;

                switch (_reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Keyword elements are never pushed, so their end tags are skipped below.
                        if (IsKeyword(_reader.Name))
                        {
                            ParseKeyword(node, _reader.Name, true);
                        }
                        else
                        {
                            BeginNode();
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (!IsKeyword(_reader.Name))
                        {
                            EndNode();
                        }
                        break;
                    // These node types, and any type not listed here such as text or CDATA between
                    // elements, are skipped.
                    case XmlNodeType.Comment:
                        {
                            break;
                        }
                    case XmlNodeType.Whitespace:
                        {
                            break;
                        }
                    case XmlNodeType.SignificantWhitespace:
                        {
                            break;
                        }
                    case XmlNodeType.EndEntity:
                        {
                            break;
                        }
                    case XmlNodeType.XmlDeclaration:
                        {
                            break;
                        }
                }
            }
        }

        private void BeginNode()
        {
            // IsEmptyElement is read before the attributes are visited, because moving onto
            // attributes changes what the reader reports. A self-closing element produces no end
            // tag, so EndNode runs here instead.
            var isEmpty = _reader.IsEmptyElement;

            var parentNode = _nodeStack.Count > 0 ? _nodeStack.Peek() : null;

            // A local name "a.b" gives the vertex name "a_b", while the element keeps "a.b".
            string name = _reader.LocalName.Replace('.', '_');
            string element = _reader.LocalName;

            var node = new TreeXmlNode(name, element);

            // The node is pushed before its attributes are read, since the _datatree keyword pops
            // the top of the stack and pushes an embedded root in its place.
            _nodeStack.Push(node);

            while (_reader.MoveToNextAttribute())
            {
                // Attributes with a namespace prefix are ignored; unprefixed attributes that are
                // not keywords become tags.
                if (!IsValidAttribute(_reader))
                {
                    continue;
                }

                if (IsKeyword(_reader.Name))
                {
                    ParseKeyword(node, _reader.Name, false);
                }
                else
                {
                    node.AddTag(_reader.Name, _reader.Value);
                }
            }

            if (parentNode != null)
            {
                // Scope is only known once the attributes are applied, so the node is attached to
                // its parent after the loop.
                if (!string.IsNullOrEmpty(node.Scope))
                {
                    parentNode.AddScopedChild(node.Scope, node);
                }
                else
                {
                    parentNode.AddChild(node);
                }

                node.Parent = parentNode;
            }

            if (isEmpty)
            {
                EndNode();
            }
        }

        private void EndNode()
        {
            _lastNode = _nodeStack.Pop();
            // Building at close time means every child vertex and every keyword element of this
            // element is already in place.
            _lastNode.Vertex = TreeXmlNodeVertexBuilder.BuildVertex(_lastNode, _nodesWithXmlIds);
        }

        private void ParseKeyword(TreeXmlNode node, string keyword, bool asElement)
        {
            // The element form thus reads the same string as the attribute form, and the value
            // attribute is required.
            if (asElement && !SpecialKeywords.Contains(keyword))
            {
                TryMoveToAttribute(TreeXmlAttributes.Value);
            }

            string val = _reader.Value;

            switch (keyword)
            {
                case TreeXmlKeywords.Name:
                    node.SetNameWithShorthand(val);
                    break;
                case TreeXmlKeywords.Description:
                    ParseDescription(node, asElement);
                    break;
                case TreeXmlKeywords.CustomId:
                    // The text is parsed as BitData, so any text BitData.FromString accepts is
                    // allowed, and then narrowed via long to int.
                    node.CustomId = (int)(long)ReadBitData(val);
                    break;
                case TreeXmlKeywords.ShortcutGate:
                    // Only the exact lowercase strings are accepted.
                    if (val == "true")
                    {
                        node.IsShortcutGate = true;
                    }
                    else if (val != "false")
                    {
                        ParseError("Invalid value for _shortcutgate");
                    }
                    break;
                case TreeXmlKeywords.Tag:
                    ParseTag(node, asElement);
                    break;
                case TreeXmlKeywords.Tags:
                    node.AddTags(val);
                    break;
                case TreeXmlKeywords.Value:
                    ParseValue(node, asElement);
                    break;
                case TreeXmlKeywords.Size:
                    node.SetSize(val);
                    break;
                case TreeXmlKeywords.Indices:
                    node.SetIndices(val);
                    break;
                case TreeXmlKeywords.Map:
                    node.SetMap(val);
                    break;
                case TreeXmlKeywords.Subscripts:
                    node.SetSubscripts(val);
                    break;
                case TreeXmlKeywords.Offset:
                    node.SetOffset(val);
                    break;
                case TreeXmlKeywords.ValEnum:
                    ParseValEnum(node, asElement, keyword, TreeXmlAttributes.Enum);
                    break;
                case TreeXmlKeywords.ValEnums:
                    ParseValEnums(node, asElement, keyword, TreeXmlKeywords.ValEnum, TreeXmlAttributes.Enum);
                    break;
                case TreeXmlKeywords.ValFlag:
                    ParseValEnum(node, asElement, keyword, TreeXmlAttributes.Flag);
                    break;
                case TreeXmlKeywords.ValFlags:
                    ParseValEnums(node, asElement, keyword, TreeXmlKeywords.ValFlag, TreeXmlAttributes.Flag);
                    break;
                case TreeXmlKeywords.Text:
                    ParseTextTag(node, asElement);
                    break;
                case TreeXmlKeywords.XmlId:
                    SetXmlId(val, node);
                    break;
                case TreeXmlKeywords.Borrow:
                    AddBorrowedChild(node, asElement);
                    break;
                case "_datatree":
                    {
                        XmlReader tempReader = _reader;

                        // The keyword's value text is parsed as a document of its own. The current
                        // node is popped so the embedded root attaches to the enclosing node, and
                        // that root is pushed back so the element's children and end tag act on
                        // it.
                        _reader = XmlReader.Create(new StringReader(val), ReaderSettings);
                        _nodeStack.Pop();
                        Parse();
                        _nodeStack.Push(_lastNode);
                        _reader = tempReader;
                        break;
                    }
                default:
                    // Legacy documents name subscripts _instances.
                    if (_legacy && keyword == "_instances")
                    {
                        node.SetSubscripts(val);
                        return;
                    }

                    // Any other name beginning with an underscore is rejected.
                    ParseError("Unknown keyword '" + keyword + "'");
                    break;
            }
        }

        static BitData ReadBitData(string value)
        {
            var data = new BitData();

            data.FromString(value);

            return data;
        }

        private void ParseTag(TreeXmlNode node, bool asElement)
        {
            if (!asElement)
            {
                ParseError("Keyword '_tag' cannot be used in an attribute");
            }

            // The key attribute is required. The value comes from the value attribute or, without
            // one, from the element's text or CDATA content.
            TryMoveToAttribute(TreeXmlAttributes.Key);

            string key = _reader.Value;
            string value;

            if (_reader.MoveToAttribute(TreeXmlAttributes.Value))
            {
                value = _reader.Value;
            }
            else // no value attribute
            {
                // a self-closing element has no content to read, and its Value is empty
                _reader.MoveToElement();
                if (!_reader.IsEmptyElement)
                {
                    _reader.Read();
                }

                if (_reader.NodeType == XmlNodeType.CDATA)
                {
                    value = _reader.Value;
                    _reader.Read();
                }
                else
                {
                    value = _reader.Value;
                }
            }

            node.AddTag(key, value);
        }

        private void ParseValue(TreeXmlNode node, bool asElement)
        {
            if (asElement)
            {
                TryMoveToAttribute(TreeXmlAttributes.Data);
                // The data attribute is required; a later default value replaces an earlier one.
                var data = ReadBitData(_reader.Value);

                // array value
                if (_reader.MoveToAttribute(TreeXmlAttributes.Ancestry))
                {
                    node.AddAncestralValue(_reader.Value, data);
                }
                else // default value
                {
                    node.Value = data;
                }
            }
            else // value as attribute
            {
                node.Value = ReadBitData(_reader.Value);
            }
        }

        private void ParseValEnums(TreeXmlNode node, bool asElement, string pluralKeyword, string singularKeyword, string attribute)
        {
            if (!asElement)
            {
                TreeXmlNode sharedNode;

                // The attribute form refers by xml id to a list defined earlier in the document,
                // and takes that list's entries, description and flags setting.
                if (!_nodesWithXmlIds.TryGetValue(_reader.Value, out sharedNode))
                {
                    ParseError("No val enums with xml id '" + _reader.Value + "' defined");
                }

                node.ValEnums = sharedNode.ValEnums;
                node.ValEnumsDescription = sharedNode.ValEnumsDescription;
                node.ValEnumsAreFlags = sharedNode.ValEnumsAreFlags;
                return;
            }

            // The element form fills a standalone holder that is not attached to any vertex; it
            // can be reached only through its required xml id.
            var valEnumsNode = new TreeXmlNode("ValEnums", pluralKeyword)
            {
                ValEnums = new Dictionary<BitData, ValEnumEntry>(),
                ValEnumsAreFlags = attribute == TreeXmlAttributes.Flag
            };

            TryMoveToAttribute(TreeXmlKeywords.XmlId);
            var xmlId = _reader.Value;

            // description is really optional here
            if (_reader.MoveToAttribute(TreeXmlAttributes.Description))
            {
                valEnumsNode.ValEnumsDescription = _reader.Value;
            }

            // Reads up to the matching end tag: singular entry elements are parsed, their end tags
            // and whitespace are skipped, and anything else fails.
            while (_reader.Read() && (_reader.NodeType != XmlNodeType.EndElement || _reader.Name != pluralKeyword))
            {
                if (_reader.NodeType == XmlNodeType.Element && _reader.Name == singularKeyword)
                {
                    ParseValEnum(valEnumsNode, true, singularKeyword, attribute);
                }
                else if (!(_reader.NodeType == XmlNodeType.EndElement && _reader.Name == singularKeyword)
                         && _reader.NodeType != XmlNodeType.Whitespace && _reader.NodeType != XmlNodeType.SignificantWhitespace)
                {
                    ParseError("Only '" + singularKeyword + "' elements are allowed in '" + pluralKeyword + "' elements");
                }
            }

            // The id is registered only after all entries are read, and a repeated id fails.
            SetXmlId(xmlId, valEnumsNode);
        }

        private void ParseValEnum(TreeXmlNode node, bool asElement, string keyword, string attribute)
        {
            // The entry dictionary is created by the first entry. Each entry also sets the flags
            // switch, so the last entry decides it.
            node.ValEnums = node.ValEnums ?? new Dictionary<BitData, ValEnumEntry>();

            if (!asElement)
            {
                ParseError("Keyword '" + keyword + "' cannot be used in an attribute");
            }

            // The value and the enum or flag attributes are required; a missing description
            // becomes an empty string.
            TryMoveToAttribute(TreeXmlAttributes.Value);
            var val = _reader.Value;

            TryMoveToAttribute(attribute);
            var valEnum = _reader.Value;

            var desc = string.Empty;

            if (_reader.MoveToAttribute(TreeXmlAttributes.Description))
            {
                desc = _reader.Value;
            }

            node.ValEnumsAreFlags = attribute == TreeXmlAttributes.Flag;
            // Entries are keyed by their parsed value, so two entries with equal values make Add
            // throw.
            node.ValEnums.Add(ReadBitData(val), new ValEnumEntry { EnumString = valEnum, Description = desc });
        }

        private void ParseDescription(TreeXmlNode node, bool asElement)
        {
            // attribute
            if (!asElement)
            {
                node.Description = _reader.Value;
            }
            // element
            else
            {
                if (_reader.MoveToAttribute(TreeXmlAttributes.Value))
                {
                    node.Description = _reader.Value;
                }
                else if (_reader.IsEmptyElement)
                {
                    node.Description = string.Empty;
                }
                else
                {
                    // The reader moves onto the first content node, which decides where the
                    // description comes from.
                    _reader.Read();
                    string value;
                    
                    if (_reader.NodeType == XmlNodeType.CDATA)
                    {
                        value = _reader.Value;
                        _reader.Read();
                    }
                    else
                    {
                        value = _reader.Value;

                        // Empty text means the content starts with markup: for content <b>x</b>
                        // the description becomes "<b>x</b>".
                        if (string.IsNullOrEmpty(value))
                        {
                            value = _reader.ReadOuterXml();
                            DoExtraReadOnMono();
                        }
                    }

                    node.Description = value;
                }
            }
        }

        private void ParseTextTag(TreeXmlNode node, bool asElement)
        {
            if (!asElement)
            {
                ParseError("Keyword '_text' cannot be used in an attribute");
            }

            // The key defaults to the text keyword and can be overridden by a key attribute;
            // content is read the same way as for descriptions.
            var key = TreeXmlKeywords.Text;

            if (_reader.MoveToAttribute(TreeXmlAttributes.Key))
            {
                key = _reader.Value;
            }

            // The reader moves back to the element so that IsEmptyElement reports on the element
            // rather than on an attribute.
            _reader.MoveToElement();
            string rawText;

            if (_reader.IsEmptyElement)
            {
                rawText = string.Empty;
            }
            else if (_reader.Read() && _reader.NodeType == XmlNodeType.CDATA)
            {
                rawText = _reader.Value;
                _reader.Read();
            }
            else
            {
                rawText = _reader.Value;

                if (string.IsNullOrEmpty(rawText))
                {
                    rawText = _reader.ReadOuterXml();
                    DoExtraReadOnMono();
                }
            }

            node.AddTag(key, rawText);
        }

        private void SetXmlId(string xmlId, TreeXmlNode node)
        {
            // Vertices and val-enum lists share one id space.
            _nodesWithXmlIds = _nodesWithXmlIds ?? new Dictionary<string, TreeXmlNode>();
            
            if (_nodesWithXmlIds.ContainsKey(xmlId))
            {
                ParseError("A node with XML id '" + xmlId + "' already exists");
            }

            _nodesWithXmlIds.Add(xmlId, node);
        }

        private void AddBorrowedChild(TreeXmlNode node, bool asElement)
        {
            if (!asElement)
            {
                ParseError("Keyword '_borrow' cannot be used in an attribute");
            }

            // The borrowing node is nameless and becomes a child of node only when the vertex
            // attribute is present.
            var borrowedNode = new TreeXmlNode(null, null);

            while (_reader.MoveToNextAttribute())
            {
                if (_reader.Name == TreeXmlKeywords.Vertex)
                {
                    borrowedNode.BorrowedNodeXmlId = _reader.Value;
                    node.AddChild(borrowedNode);
                    borrowedNode.Parent = node;
                }
                else
                {
                    if (!IsValidAttribute(_reader))
                    {
                        continue;
                    }

                    if (IsKeyword(_reader.Name))
                    {
                        ParseKeyword(borrowedNode, _reader.Name, false);
                    }
                    else
                    {
                        borrowedNode.AddTag(_reader.Name, _reader.Value);
                    }
                }
            }

            // A borrow element is never pushed, so its vertex is built here instead of in EndNode.
            borrowedNode.Vertex = TreeXmlNodeVertexBuilder.BuildVertex(borrowedNode, _nodesWithXmlIds);
        }

        private void DoExtraReadOnMono()
        {
            // mono has an extra </repeat> element for unknown reason so we need to extra read after ReadOuterXml.
            if (Type.GetType("Mono.Runtime") != null)
            {
                _reader.Read();
            }
        }

        void TryMoveToAttribute(string attributeName)
        {
            // On success the reader sits on the attribute, so callers read its text through
            // _reader.Value.
            if (!_reader.MoveToAttribute(attributeName))
            {
                ParseError("Attribute '" + attributeName + "' must be specified");
            }
        }

        static bool IsKeyword(string word)
        {
            // An underscore marks a keyword, except for names starting "_tdef": "_tag" is a
            // keyword, "_tdefX" is not. Checking the third character avoids calling StartsWith for
            // most names.
            return word[0] == '_' && (word[2] != 'd' || !word.StartsWith("_tdef"));
        }

        static bool IsValidAttribute(XmlReader reader)
        {
            // Only attributes without a namespace prefix count.
            return string.IsNullOrEmpty(reader.Prefix);
        }
    }
}
