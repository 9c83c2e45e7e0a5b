/*
 * Writes a tree as nested XML, one element per vertex named by its stored element name or "V".
 * Each element carries keyword attributes for name, layout, subscripts, custom id and gate, then
 * optional tag attributes, value elements, tag elements and val-enum elements, then its children.
 * All of an element's attributes are written before any child element, which fixes the order of
 * steps in WriteToXml. The legacy switch picks older spellings: indices derived from size instead
 * of a size attribute, _instances for subscripts, and no shortcut gate. Tags split three ways:
 * plain keys become attributes, underscore keys become tag elements, and the text key is written
 * as raw content.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using Intel.DAL.Common.DataTree.Tnl;
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;


namespace Intel.DAL.Common.DataTree.Serialization.Xml
{
    internal class TreeXmlWriter
    {
        /// <summary>
        /// These settings give no declaration, two-space indentation, and line breaks in text
        /// normalized to the platform newline.
        /// </summary>
        private static readonly XmlWriterSettings SaveToXmlWriterSettings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            Indent = true,
            IndentChars = "  ",
            NewLineChars = Environment.NewLine,
            NewLineHandling = NewLineHandling.Replace
        };

        private readonly bool _legacy;

        public TreeXmlWriter()
            : this (legacy: false)
        {
            
        }

        public TreeXmlWriter(bool legacy)
        {
            _legacy = legacy;
        }

        public string WriteToXmlString(TreeNav nav, bool includeValues, bool includeMetadata)
        {
            var result = new StringBuilder();

            // The XmlWriter appends into result; flushing and closing before ToString puts every
            // pending end tag into the string.
            using (XmlWriter writer = XmlWriter.Create(result, SaveToXmlWriterSettings))
            {
                WriteToXml(nav, writer, includeValues, includeMetadata);
                
                writer.Flush();
    
                writer.Close();

                return result.ToString();
            }
        }

        public void WriteToXml(TreeNav nav, XmlWriter writer, bool includeValues, bool includeMetadata)
        {
            // need to clone so that the navigator under save doesn't move
            nav = nav.CloneNav();
            List<KeyValuePair<string, string>> elementTags = null;
            List<KeyValuePair<string, string>> rawTextTags = null;
            
            var element = !string.IsNullOrEmpty(nav.Element) ? nav.Element : "V";
            writer.WriteStartElement(element);
            
            // Names that TnlFindLib doesn't accept are wrapped as _node('name'), so the attribute
            // still holds them.
            if (TnlFindLib.IsValidName(nav.Name))
            {
                writer.WriteAttributeString(TreeXmlKeywords.Name, nav.Name);
            }
            else
            {
                writer.WriteAttributeString(TreeXmlKeywords.Name, "_node('" + nav.Name + "')");
            }

            // write indices if exist
            if (nav.BindingVertex.GetIndices() != null)
            {
                writer.WriteAttributeString(TreeXmlKeywords.Indices, nav.BindingVertex.GetIndices().ToString());
            }
            else if (!string.IsNullOrEmpty(nav.Indices))
            {
                writer.WriteAttributeString(TreeXmlKeywords.Indices, nav.Indices);
            }
            else if (_legacy && nav.Size > 0)
            {
                writer.WriteAttributeString(TreeXmlKeywords.Indices, ((nav.Size - 1) + ":0"));
            }
            else if (_legacy && nav.Size == 0)
            {
                writer.WriteAttributeString(TreeXmlKeywords.Indices, string.Empty);
            }
            else if (!_legacy && nav.Size > 0)
            {
                writer.WriteAttributeString(TreeXmlKeywords.Size, nav.Size.ToString());
            }
            
            // A map wins over the offset. The offset is written only when it is non-negative, and
            // an adopted vertex with neither gets an empty map.
            if (nav.Map != null)
            {
                writer.WriteAttributeString(TreeXmlKeywords.Map, nav.Map.ToString());
            }
            else if (nav.Offset >= 0)
            {
                writer.WriteAttributeString(TreeXmlKeywords.Offset, nav.Offset.ToString());
            }
            else if (nav.IsAdopted)
            {
                writer.WriteAttributeString(TreeXmlKeywords.Map, string.Empty);
            }
            
            if (nav.Subscripts != null)
            {
                writer.WriteAttributeString(_legacy ? "_instances" : TreeXmlKeywords.Subscripts, nav.Subscripts.ToString());
            }

            if (nav.CustomId != 0)
            {
                // The custom id is written in hex, with 255 becoming "0xFF"; zero is omitted.
                writer.WriteAttributeString(TreeXmlKeywords.CustomId, "0x" + nav.CustomId.ToString("X"));
            }

            if (!_legacy && nav.IsShortcutGate)
            {
                writer.WriteAttributeString(TreeXmlKeywords.ShortcutGate, "true");
            }

            if (includeMetadata)
            {
                // Element-form tags are collected here and written after the values, since
                // attributes cannot follow child elements.
                WriteTagAttributes(nav, writer, out elementTags, out rawTextTags);
            }

            // Values and object bindings are written only when the navigator has a context; an
            // object binding is written even when includeValues is false.
            if (nav.CurrentContext != null)
            {
                if (includeValues)
                {
                    WriteValue(nav, writer);
                }

                if (nav.HasBinding == EBindingType.Obj)
                {
                    WriteObj(nav, writer);
                }
            }

            if (includeMetadata)
            {
                if (elementTags != null)
                {
                    WriteTagElements(elementTags, writer);
                }

                if (rawTextTags != null)
                {
                    WriteTagElementsRawText(rawTextTags, writer);
                }
            }

            // Val enums are written whatever includeMetadata says.
            if (nav.ValEnums != null)
            {
                WriteValEnums(nav, writer);
            }

            // Each recursive call clones again, so a child's traversal never moves this loop's
            // position. This clone isn't returned to its parent, since it is discarded.
            if (nav.MoveToFirstChild())
            {
                do {
                    WriteToXml(nav, writer, includeValues, includeMetadata);
                } while(nav.MoveToNextSiblingVertex());
            }

            // EndElement

            writer.WriteEndElement();
        }

        private static void WriteTagAttributes(TreeNav nav, XmlWriter writer, out List<KeyValuePair<string, string>> elementTags, out List<KeyValuePair<string, string>> rawTextTags)
        {
            // Both lists stay null when no tag needs them, and the caller checks for that before
            // writing.
            rawTextTags = null;
            elementTags = null;

            foreach (var tagPair in nav.GetTagsAsKeyValuePairs())
            {
                if (tagPair.Key == TreeXmlKeywords.Text)
                {
                    rawTextTags = rawTextTags ?? new List<KeyValuePair<string, string>>();
                    rawTextTags.Add(tagPair);
                }
                else if (tagPair.Key[0] != '_')
                {
                    writer.WriteAttributeString(tagPair.Key, tagPair.Value);
                }
                else
                {
                    elementTags = elementTags ?? new List<KeyValuePair<string, string>>();
                    elementTags.Add(tagPair);
                }
            }
        }

        private static void WriteTagElements(IEnumerable<KeyValuePair<string, string>> elementTags, XmlWriter writer)
        {
            foreach (var tag in elementTags)
            {
                writer.WriteStartElement(TreeXmlKeywords.Tag);
                writer.WriteAttributeString(TreeXmlAttributes.Key, tag.Key);
                writer.WriteAttributeString(TreeXmlAttributes.Value, tag.Value);
                writer.WriteEndElement();
            }
        }

        private static void WriteTagElementsRawText(IEnumerable<KeyValuePair<string, string>> rawTextTags, XmlWriter writer)
        {
            foreach (var tag in rawTextTags)
            {
                writer.WriteStartElement(tag.Key);
                // The value is written unescaped as the element's content, so it must already be
                // well-formed markup.
                writer.WriteRaw(tag.Value);
                writer.WriteEndElement();
            }
        }

        private static void WriteValEnums(TreeNav nav, XmlWriter writer)
        {
            var valEnums = nav.ValEnums;

            string keyword;
            string attribute;
            
            // Flags and enums differ only in the element and attribute names used.
            if (valEnums.IsFlags)
            {
                keyword = TreeXmlKeywords.ValFlag;
                attribute = TreeXmlAttributes.Flag;
            }
            else
            {
                keyword = TreeXmlKeywords.ValEnum;
                attribute = TreeXmlAttributes.Enum;
            }

            foreach (var key in valEnums.GetValueKeys())
            {
                string enumString;
                string description;
                
                // Every key must translate back to its entry; otherwise the write fails with
                // DataTreeException.
                if (!valEnums.TryTranslateValue(key as BitData, out enumString, out description))
                {
                    throw new DataTreeException("Invalid val enums");
                }

                writer.WriteStartElement(keyword);
                // Each key is written in hex as the value attribute.
                writer.WriteAttributeString(TreeXmlAttributes.Value, key.ToHex());
                writer.WriteAttributeString(attribute, enumString);
                writer.WriteAttributeString(TreeXmlAttributes.Description, description);
                writer.WriteEndElement();
            }
        }

        private static bool WriteValue(TreeNav nav, XmlWriter writer)
        {
            // an array holds a value for each bound subscript, written with its ancestry
            nav = nav.CloneNav();
            // Without subscripts, or when the first subscript can't be reached, the loop runs once
            // at the current position.
            bool isArray = nav.Subscripts != null && nav.MoveToFirstSubscript();
            bool written = false;

            do
            {
                // Only data bindings are read; any other binding writes nothing.
                var val = nav.HasBinding == EBindingType.Data ? nav.Read() : null;

                if (val != null)
                {
                    writer.WriteStartElement(TreeXmlKeywords.Value);
                    writer.WriteAttributeString(TreeXmlAttributes.Data, val.ToHex());
                    if (isArray)
                    {
                        // The navigator's Id identifies the subscript position the value belongs
                        // to.
                        writer.WriteAttributeString(TreeXmlAttributes.Ancestry, nav.Id);
                    }
                    writer.WriteEndElement();
                    written = true;
                }
            }
            while (isArray && nav.MoveToNextSubscript());

            return written;
        }

        private static void WriteObj(TreeNav nav, XmlWriter writer)
        {
            // Only the object's type name is recorded, as a tag with key "obj", not the object's
            // contents.
            object obj = nav.ReadObj();

            if (obj != null)
            {
                writer.WriteStartElement(TreeXmlKeywords.Tag);
                writer.WriteAttributeString(TreeXmlAttributes.Key, "obj");
                writer.WriteAttributeString(TreeXmlAttributes.Value, obj.GetType().ToString());
                writer.WriteEndElement();
            }
        }
    }
}
