using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree.Tnl;

namespace Intel.DAL.Common.DataTree.Serialization.Xml
{
    /// <summary>
    /// The Xml representation of a DataCore vertex.
    /// </summary>
    internal class TreeXmlNode
    {
        private class AncestryNode
        {
            public readonly string Name;
            public readonly int Subscript;

            public AncestryNode(string name, int subscript)
            {
                Name = name;
                Subscript = subscript;
            }
        }

        private class AncestralValue
        {
            public List<AncestryNode> Ancestry;
            public DataStore Value;
        }

        private string _description;
        private int _customId;
        private DataStore _value;
        private List<AncestralValue> _ancestralValues;
        /// <summary>
        /// The offset of the child if the child was defined without an offset in a parent that has size
        /// </summary>
        public long ImpliedChildOffset;

        /// <summary>
        /// Initializes a new instance of an XmlDataNode
        /// </summary>
        public TreeXmlNode(string name, string element)
        {
            Name = name;
            Element = element;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Gets or sets the Parent of the node
        /// </summary>
        public TreeXmlNode Parent { get; set; }

        /// <summary>
        /// This list may include null entries that indicate
        /// a gap in the offsets of the children. 
        /// </summary>
        public List<TreeXmlNode> Children { get; private set; }
        
        /// <summary>
        /// Nodes with scopes will be collected here before adding to parent
        /// </summary>
        public Dictionary<string, List<TreeXmlNode>> ScopedChildren { get; private set; } 

        public Dictionary<string, string> Tags { get; private set; }

        /// <summary>
        /// Constructed vertex to use when resolving the node.
        /// </summary>
        public TreeVertex Vertex { get; set; }
        
        /// <summary>
        /// If this is a borrowed vertex, this is the borrowed vertex's XML id attribute
        /// </summary>
        public string BorrowedNodeXmlId { get; set; }

        /// <summary>
        /// Gets the name of the vertex
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets whether or not this vertex is defined (interior parents don't define a name, we allow these)
        /// </summary>
        public bool NameDefined { get; private set; }

        /// <summary>
        /// Gets the vertex element
        /// </summary>
        public string Element { get; private set; }

        /// <summary>
        /// Gets or sets the scope name of the vertex (namespace prefix).
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Gets or sets the description of the node.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (DescriptionDefined)
                {
                    throw new DataTreeException("Description is already defined");
                }

                _description = value;
                DescriptionDefined = true;
            }
        }

        /// <summary>
        /// Gets whether or not the description property has been defined
        /// </summary>
        public bool DescriptionDefined { get; private set; }

        /// <summary>
        /// Gets or sets the custom ID of the vertex.
        /// </summary>
        public int CustomId
        {
            get
            {
                return _customId;
            }
            set
            {
                if (CustomIdDefined)
                {
                    throw new DataTreeException("Custom ID is already defined");
                }

                _customId = value;
                CustomIdDefined = true;
            }
        }

        /// <summary>
        /// Gets whether or not this vertex is a shortcut gate
        /// </summary>
        public bool IsShortcutGate { get; set; }

        /// <summary>
        /// Gets whether or not the customId property has been defined
        /// </summary>
        public bool CustomIdDefined { get; private set; }

        /// <summary>
        /// Gets or sets a DataStore to use for binding to this vertex
        /// </summary>
        public DataStore Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (value != null && _value != null)
                {
                    throw new DataTreeException("Value is already defined");
                }

                _value = value;
            }
        }

        /// <summary>
        /// Gets the offset of this vertex relative to its parent.
        /// </summary>
        public long Offset
        {
            get; private set;
        }

        /// <summary>
        /// Gets true if the offset property has been defined
        /// </summary>
        public bool OffsetDefined
        {
            get; private set;
        }

        /// <summary>
        /// Gets the total size in bits of this vertex.
        /// </summary>
        public long Size
        {
            get; private set;
        }

        /// <summary>
        /// Gets whether or not the size property has been defined
        /// </summary>
        public bool SizeDefined
        {
            get; private set;
        }

        public IndexList Indices
        {
            get;
            private set;
        }

        public bool IndicesDefined
        {
            get;
            private set;
        }

        public IndexList Map
        {
            get;
            private set;
        }

        public bool MapDefined
        {
            get;
            private set;
        }

        public IndexList Subscripts
        {
            get;
            private set;
        }

        public bool SubscriptsDefined
        {
            get
            {
                return Subscripts != null;
            }
        }

        public bool ImpliedIndices
        {
            get;
            private set;
        }

        public Dictionary<BitData, ValEnumEntry> ValEnums { get; set; }

        public string ValEnumsDescription { get; set; }

        public bool ValEnumsAreFlags { get; set; }

        public bool IsAdopted
        {
            get
            {
                return (MapDefined && Map == null) || (OffsetDefined && Offset == -1);
            }
        }

        public bool IsBorrowing
        {
            get
            {
                return !string.IsNullOrEmpty(BorrowedNodeXmlId);
            }
        }

        public bool IsInImpliedFabric
        {
            get
            {
                return ImpliedIndices || (Parent != null && Parent.IsInImpliedFabric);
            }
        }

        public bool IsParent
        {
            get
            {
                return Children != null || ScopedChildren != null;
            }
        }

        public bool IsLeaf
        {
            get
            {
                return !IsParent;
            }
        }

        public bool IsSingletonSubscript
        {
            get
            {
                return Subscripts != null && Subscripts.Count == 1;
            }
        }

        public int SubscriptCount
        {
            get
            {
                if (Subscripts == null)
                {
                    return 1;
                }
                else
                {
                    return Subscripts.Count;
                }
            }
        }

        public bool HasParent
        {
            get
            {
                return Parent != null;
            }
        }

        public bool HasSize
        {
            get
            {
                return SizeDefined
                    || Indices != null
                    || Map != null
                    || IsInImpliedFabric
                    || (Parent != null && Parent.HasSize);
            }
        }

        public bool HasSizeOrImplied
        {
            get
            {
                return ImpliedIndices || HasSize;
            }
        }

        /// <summary>
        /// Parses a vertex name using shorthand notation:
        /// [..] and (..) after a node name indicates subscript(s). Subscript syntax is identical
        /// to indices syntax.
        ///  -	Indices may only be defined via (..) syntax, and are incompatible with defining
        /// size attributes.
        ///  -	Subscripts may only be defined via [..] syntax
        ///  -	Node names are qualified. The available syntaxes for this are
        ///  -	name (no explicit scope; scope will default to containment tree structure)
        ///  -	scope.name (scope is a dot-separated string)
        ///  -	_node('scope.name') - Explicit node name string. This is helpful 
        /// if the node name cannot conform to the normal naming syntax due to language restrictions (Example: rule names in uC assembly)
        ///  -	Subscripts and indices may be applied to any vertex, including
        /// vertices scoped with syntax "scope.name",
        ///  -	Instance names must conform to names that follow the rules for TNL names. See
        /// constraint [C05]		
        ///  -	Multiple subscripts (name[5][2]) is not supported. To do a 2 subscript
        /// system, create a two level containment hierarchy with a subscript on the
        /// parent vertex.
        ///  -	Mulitple indices (name(1)(2)) is not supported.
        /// </summary>
        public void SetNameWithShorthand(string text)
        {
            if (NameDefined)
            {
                throw new DataTreeException("Name is already defined");
            }

            // Handle the _node('scope.name') special case
            // This is used by uC assembly, since names can include
            // characters not valid for TNL names. This special case
            // means a name never has subscripts/indices (which there is
            // no use for in Asm, anyway)
            if (text.StartsWith("_node('") && text.EndsWith("')"))
            {
                Name = text.Substring(7, text.Length - 9);
                NameDefined = true;
                return;
            }

            // Ensure a valid name prefix exists
            int firstSubscriptOrIndicesIx = 0;
            while (firstSubscriptOrIndicesIx < text.Length && text[firstSubscriptOrIndicesIx] != '[' && text[firstSubscriptOrIndicesIx] != '(') firstSubscriptOrIndicesIx++; // empty body
            string namePrefix = text.Substring(0, firstSubscriptOrIndicesIx);

            SetScopedName(namePrefix);

            string namePostfix = text.Substring(firstSubscriptOrIndicesIx, text.Length - firstSubscriptOrIndicesIx);

            SetShorthandSubscriptsAndIndices(namePostfix);
        }

        /// <summary>
        /// Sets the offset value of the vertex
        /// </summary>
        public void SetOffset(string value)
        {
            if (OffsetDefined)
            {
                throw new DataTreeException("Offset is already defined");
            }

            if (MapDefined)
            {
                throw new DataTreeException("Offset cannot be defined on vertex with a map");
            }

            long intValue = 0L;

            if (string.IsNullOrEmpty(value))
            {
                intValue = -1;
            }
            else if (!long.TryParse(value, out intValue))
            {
                throw new DataTreeException("Invalid offset");
            }

            if (intValue < -1)
            {
                throw new DataTreeException("Offset cannot be negative");
            }

            Offset = intValue;
            OffsetDefined = true;
        }

        /// <summary>
        /// Set the size in bits of this vertex.
        /// </summary>
        public void SetSize(string value)
        {
            if (SizeDefined)
            {
                throw new DataTreeException("Size is already defined");
            }

            if (IndicesDefined)
            {
                throw new DataTreeException("Cannot define size when indices are already defined");
            }

            long intSize;
            if (!long.TryParse(value, out intSize))
            {
                throw new DataTreeException("Invalid size");
            }

            if (intSize < 0)
            {
                throw new DataTreeException("Size cannot be negative");
            }

            if (IndicesDefined && Indices.Count != intSize)
            {
                throw new DataTreeException("Size differs from indices");
            }

            if (MapDefined && Map != null && Map.Count != intSize)
            {
                throw new DataTreeException("Size differs from map");
            }
            
            Size = intSize;
            SizeDefined = true;
        }

        public void SetIndices(string value)
        {
            if (IndicesDefined)
            {
                throw new DataTreeException("Indices are already defined");
            }

            if (SizeDefined)
            {
                throw new DataTreeException("Cannot define indices when a size is already defined");
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (value == ":")
                {
                    ImpliedIndices = true;
                }
                else
                {
                    try
                    {
                        Indices = new IndexListStandard(value); 
                    }
                    catch
                    {
                        throw new DataTreeException("Invalid indices");
                    }
                }
            }

            IndicesDefined = true;
        }

        public void SetMap(string value)
        {
            if (MapDefined)
            {
                throw new DataTreeException("Map is already defined");
            }

            if (OffsetDefined)
            {
                throw new DataTreeException("Map cannot be defined on vertex with an offset");
            }

            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    Map = new IndexListStandard(value);
                }
                catch
                {
                    throw new DataTreeException("Invalid map");
                }
            }

            MapDefined = true;
        }

        public void SetSubscripts(string value)
        {
            if (Subscripts != null)
            {
                throw new DataTreeException("Subscripts are already defined");
            }

            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    Subscripts = new IndexListStandard(value);
                }
                catch
                {
                    throw new DataTreeException("Invalid subscripts");
                }
            }
        }
        
        /// <summary>
        /// Add the specified subnode to this node.
        /// </summary>
        public void AddChild(TreeXmlNode node)
        {
            Children = Children ?? new List<TreeXmlNode>();
            Children.Add(node);
        }

        /// <summary>
        /// Remove the specified node from this node
        /// </summary>
        public void RemoveChild(TreeXmlNode node)
        {
            Children.Remove(node);
        }

        /// <summary>
        /// Remove the specified nodes from this node
        /// </summary>
        public void RemoveChildren(IEnumerable<TreeXmlNode> nodes)
        {
            foreach (TreeXmlNode node in nodes)
            {
                Children.Remove(node);
            }
        }

        /// <summary>
        /// Add the specified child to this node's set of scoped children
        /// </summary>
        public void AddScopedChild(string scope, TreeXmlNode node)
        {
            ScopedChildren = ScopedChildren ?? new Dictionary<string, List<TreeXmlNode>>();

            List<TreeXmlNode> scopeChildren;
            if (!ScopedChildren.ContainsKey(node.Scope))
            {
                scopeChildren = new List<TreeXmlNode>();
                ScopedChildren.Add(node.Scope, scopeChildren);
            }
            else
            {
                scopeChildren = ScopedChildren[node.Scope];
            }

            scopeChildren.Add(node);
        }

        public void AddTag(string key, string value)
        {
            if (!TnlFindLib.IsValidName(key))
            {
                throw new DataTreeException("Tag key is invalid.");
            }

            Tags = Tags ?? new Dictionary<string, string>();
            Tags.Add(key, value);
        }

        public void AddTags(string tags)
        {
            Tags = Tags ?? new Dictionary<string, string>();

            string[] pairs = tags.Split(new char[] { ',' });
            foreach (string pair in pairs)
            {
                string[] keyValue = pair.Split(new char[] { '=' });

                if (!TnlFindLib.IsValidName(keyValue[0]))
                {
                    throw new DataTreeException("Tag key is invalid.");
                }

                Tags.Add(keyValue[0], keyValue.Length != 2 ? string.Empty : keyValue[1]);            
            }
        }

        public void AddAncestralValue(string ancestry, DataStore value)
        {
            AddAncestralValue(ParseAncestry(ancestry), value);
        }

        public void AddAncestralValue(string name, int subscript, DataStore value) 
        {
            AddAncestralValue(new List<AncestryNode>() { new AncestryNode(name, subscript) }, value);
        }

        private void AddAncestralValue(List<AncestryNode> ancestry, DataStore value)
        {
            _ancestralValues = _ancestralValues ?? new List<AncestralValue>();

            var ancestralValue = new AncestralValue() { Ancestry = ancestry, Value = value };

            _ancestralValues.Add(ancestralValue);
        }

        /// <summary>
        /// Bind any values declared in Xml nodes
        /// </summary>
        /// <returns>Returns true if bindings were made, false otherwise.</returns>
        public bool BindValues(TreeNavContext context)
        {
            var nav = new TreeNav(this.Vertex) { CurrentContext = context };
            bool bindCompleted = false;

            if (Value != null)
            {
                bindCompleted = true;
                nav.Bind(Value, 0);
            }
            else if (_ancestralValues != null)
            {
                bindCompleted = true;
                foreach (var ancestralValue in _ancestralValues)
                {
                    nav = SwitchToSubscript(nav, ancestralValue.Ancestry);
                    if (nav == null)
                    {
                        throw new DataTreeException("Invalid ancestry for '" + Name + "'");
                    }
                    nav.Bind(ancestralValue.Value, 0);
                }
            }

            if (Children != null)
            {
                foreach (TreeXmlNode child in Children)
                {
                    bindCompleted = child.BindValues(context) || bindCompleted;
                }
            }

            return bindCompleted;
        }

        private void SetScopedName(string name)
        {
            var nameParts = name.Split('.');
            
            if (nameParts.Length >= 2)
            {
                Name = nameParts[nameParts.Length - 1];
                Scope = String.Join(".", nameParts.Take(nameParts.Length - 1).ToArray());
            }
            else if (nameParts.Length == 1)
            {
                Name = name;
            }

            if (!TnlFindLib.IsValidName(Name))
            {
                throw new DataTreeException("Invalid vertex name");
            }

            NameDefined = true;
        }

        private void SetShorthandSubscriptsAndIndices(string text)
        {
            bool hasSubscripts = false;
            bool hasIndices = false;

            for (int i = 0; i < text.Length; i++)
            {
                char type = text[i];               
                char endChar = (type == '[') ? ']' : ')';
                int curIx = i++;
                while (i < text.Length && text[i] != endChar) i++; // empty body

                if (i == text.Length) throw new DataTreeException("Invalid vertex name");

                if (type == '[')
                {
                    if (hasIndices)
                    {
                        throw new DataTreeException("Subscripts must come before indices in names");
                    }
                    if (hasSubscripts)
                    {
                        throw new DataTreeException("Multiple subscripts defined in name");
                    }

                    this.SetSubscripts(text.Substring(curIx + 1, i - curIx - 1));
                    hasSubscripts = true;
                }
                else if (type == '(')
                {
                    if (hasIndices)
                    {
                        throw new DataTreeException("Multiple subscripts defined in name");
                    }

                    this.SetIndices(text.Substring(curIx + 1, i - curIx - 1));
                    hasIndices = true;
                }
            }
        }

        private static List<AncestryNode> ParseAncestry(string text)
        {
            var ancestry = new List<AncestryNode>();
            foreach (var component in text.Split('.'))
            {
               ancestry.Add(ParseAncestryNode(component));
            }
            return ancestry;
        }

        private static AncestryNode ParseAncestryNode(string text)
        {
            int subscriptIx = 0;
            while (subscriptIx < text.Length && text[subscriptIx] != '[') subscriptIx++; // empty body
            string name = text.Substring(0, subscriptIx);

            int subscript = Constants.SubscriptNull; // a name without brackets has no subscript
            if (subscriptIx < text.Length)
            {
                int startIx = subscriptIx;
                while (subscriptIx < text.Length && text[subscriptIx] != ']') subscriptIx++; // empty body
                if (subscriptIx == text.Length)
                { 
                    throw new DataTreeException("Invalid ancestry");
                }

                if (!int.TryParse(text.Substring(startIx + 1, subscriptIx - startIx - 1), out subscript))
                {
                    throw new DataTreeException("Invalid ancestry");
                }
            }

            return new AncestryNode(name, subscript);
        }

        private static TreeNav SwitchToSubscript(TreeNav nav, List<AncestryNode> ancestry)
        {
            int ancestryCount = ancestry.Count;

            if (ancestryCount < 1) return nav;

            // the navigator starts at the top of the ancestry, so it can come down through it
            TreeVertex top = nav.BindingVertex;
            for (int i = 0; i < ancestryCount - 1; i++)
            {
                if ((top = top.Parent) == null) return null;
            }
            nav = new TreeNav(top) { CurrentContext = nav.CurrentContext };

            if (ancestry[0].Name != nav.Name) return null;
            if (!nav.TrySetCurrentSubscript(ancestry[0].Subscript)) return null;

            for (int i = 1; i < ancestryCount; i++)
            {
                if (!nav.MoveToChild(ancestry[i].Name, ancestry[i].Subscript)) return null;
            }

            return nav;
        }
    }

    internal static class TreeXmlNodeVertexBuilder
    {
        private static readonly ITreeFactory Factory = TreeFactory.Default;

        public static TreeVertexDescriptor BuildVertexDescriptor(TreeXmlNode node, TreeVertex baseVertex)
        {
            var descriptor = new TreeVertexDescriptor() { Name = node.Name, Element = node.Element, Subscripts = node.Subscripts };

            if (node.CustomIdDefined)
            {
                descriptor.CustomId = node.CustomId;
            }
            
            descriptor.IsShortcutGate = node.IsShortcutGate;

            if (node.DescriptionDefined)
            {
                descriptor.Description = node.Description;
            }

            if (node.ValEnums != null)
            {
                descriptor.ValEnums = new ValEnums(node.ValEnums, node.ValEnumsDescription, node.ValEnumsAreFlags);
            }

            if (node.Tags != null)
            {
                descriptor.Tags = node.Tags;
            }

            if (node.MapDefined && node.Map != null)
            {
                descriptor.Map = node.Map;
            }

            if (node.IndicesDefined && node.Indices != null)
            {
                descriptor.Indices = node.Indices;
            }

            ResolveOffsetAndSize(node, descriptor, baseVertex);

            return descriptor;
        }

        public static TreeVertex BuildVertex(TreeXmlNode node, Dictionary<string, TreeXmlNode> nodesWithXmlIds)
        {
            TreeVertex vertex;

            if (node.IsBorrowing)
            {
                TreeXmlNode borrowedNode;
                if (nodesWithXmlIds != null && nodesWithXmlIds.TryGetValue(node.BorrowedNodeXmlId, out borrowedNode))
                {
                    vertex = Factory.CreateBorrowedVertex(borrowedNode.Vertex, BuildVertexDescriptor(node, borrowedNode.Vertex));
                }
                else
                {
                    throw new DataTreeException("No node with XML id '" + node.BorrowedNodeXmlId + "' exists");
                }
            }
            else
            {
                vertex = Factory.CreateVertex(BuildVertexDescriptor(node, null));
            }

            if (node.ScopedChildren != null)
            {
                ResolveScopedChildren(node, vertex);
            }

            if (node.Children != null)
            {
                CollapseCommonSubscripts(node);

                foreach (TreeXmlNode childNode in node.Children)
                {
                    vertex.AddChild(childNode.Vertex);
                }
            }

            return vertex;
        }

        private static void ResolveOffsetAndSize(TreeXmlNode node, TreeVertexDescriptor descriptor, TreeVertex baseVertex)
        {
            //Resolve offset
            if (node.OffsetDefined)
            {
                descriptor.Offset = node.Offset;
            }
            else if (!node.HasParent || node.IsAdopted)
            {
                // Offsets default to -1 for children missing offsets in
                // a parent of implied size
                descriptor.Offset = -1;
            }
            else if (node.Parent.HasSize)
            {
                descriptor.Offset = node.Parent.ImpliedChildOffset;
            }

            //Resolve size
            if (node.SizeDefined)
            {
                descriptor.Size = node.Size;
            }
            else if (descriptor.Map != null)
            {
                descriptor.Size = descriptor.Map.Count;
            }
            else if (descriptor.Indices != null)
            {
                descriptor.Size = descriptor.Indices.Count;
            }
            else if (node.IsInImpliedFabric && node.Children != null)
            {
                descriptor.Size = TotalChildrenSize(node);
            }
            else if (!node.IsAdopted && node.HasParent && node.Parent.HasSize)
            {
                descriptor.Size = node.IsBorrowing ? baseVertex.Size : 1;
            }

            if (!node.IsAdopted && node.HasParent && node.Parent.HasSizeOrImplied)
            {
                node.Parent.ImpliedChildOffset += descriptor.Size.Value * node.SubscriptCount;
            }
        }

        private static void ResolveScopedChildren(TreeXmlNode node, TreeVertex vertex)
        {
            var scopeVertices = new Dictionary<string, TreeVertex>();
            long rootIncrementalSize = 0;

            foreach (var scopedChildren in node.ScopedChildren)
            {
                IList<string> scope = scopedChildren.Key.Split('.');
                IList<TreeXmlNode> scopedNodes = scopedChildren.Value;
                bool createdVertex = false;
                long lastSize = 0;

                TreeVertex rootScopeVertex;
                if (scopeVertices.TryGetValue(scope[0], out rootScopeVertex))
                {
                    createdVertex = true;
                    lastSize = rootScopeVertex.Size;
                }

                TreeVertex outputVertex = ResolveScopedChildrenRecurse(string.Empty, scope, scopedNodes, scopeVertices);

                if (!createdVertex)
                {
                    outputVertex.Offset = rootIncrementalSize;
                    vertex.AddChild(outputVertex);
                    rootIncrementalSize += outputVertex.Size;
                }
                else
                {
                    rootIncrementalSize += (outputVertex.Size - lastSize);
                }
            }
        }

        private static TreeVertex ResolveScopedChildrenRecurse(string fullScope, IList<string> scope, IEnumerable<TreeXmlNode> children, Dictionary<string, TreeVertex> scopeVertices)
        {
            if (string.IsNullOrEmpty(fullScope))
            {
                fullScope = scope[0];
            }
            else
            {
                fullScope = fullScope + "." + scope[0];
            }

            TreeVertex vertex;
            if (!scopeVertices.TryGetValue(fullScope, out vertex))
            {
                vertex = new Vertex.VertexDefault(scope[0], null);
                scopeVertices.Add(fullScope, vertex);
            }

            if (scope.Count > 1)
            {
                // a scope vertex that an earlier group created is already placed here and only grows
                TreeVertex existingScope;
                bool createdVertex = scopeVertices.TryGetValue(fullScope + "." + scope[1], out existingScope);
                long lastSize = createdVertex ? existingScope.Size : 0;

                TreeVertex childScope = ResolveScopedChildrenRecurse(fullScope, scope.Skip(1).ToArray(), children, scopeVertices);
                
                if (!createdVertex)
                {
                    childScope.Offset = vertex.Size;
                }

                vertex.Size += childScope.Size - lastSize;

                if (!createdVertex)
                {
                    vertex.AddChild(childScope);
                }
            }
            else
            {
                long scopeIncrementalSize = 0;

                foreach (var node in children)
                {
                    long nodeSize = node.Vertex.Size * node.SubscriptCount;

                    if (node.Vertex.HasTrivialMap)
                    {
                        node.Vertex.Offset = scopeIncrementalSize;
                    }
                    else
                    {
                        throw new DataTreeException("Non-contiguous maps not supported in scoped vertices");
                    }

                    vertex.AddChild(node.Vertex);

                    scopeIncrementalSize += nodeSize;
                }

                vertex.Size += scopeIncrementalSize;
            }
            return vertex;
        }

        /// <summary>
        /// Detect branches that are defined once per each subscript in the enclosing
        /// vertex, with otherwise identical definitions, and collapse them into one branch
        /// with implied available subscripts
        /// </summary>
        private static void CollapseCommonSubscripts(TreeXmlNode node)
        {
            var ancestralValues = new Dictionary<long, DataStore>();
            var nodesToRemove = new List<TreeXmlNode>();
            foreach (TreeXmlNode referenceNode in node.Children)
            {
                // Only need to consider subscript == 1 nodes
                // since this algorithm has side-effects that
                // make it unsafe to iterate all singleton subscripts
                if (!referenceNode.IsSingletonSubscript || nodesToRemove.Contains(referenceNode)) continue;

                if (referenceNode.Value != null)
                {
                    referenceNode.AddAncestralValue(referenceNode.Name, referenceNode.Subscripts.First, referenceNode.Value);
                    referenceNode.Value = null;
                }

                foreach (TreeXmlNode candidateNode in node.Children)
                {
                    if (!IsNodeCollapsable(referenceNode, candidateNode)) continue;

                    int candidateSubscript = candidateNode.Subscripts.First;
                    referenceNode.Vertex.Subscripts.AppendIndex(candidateSubscript);

                    if (candidateNode.Value != null)
                    {
                        ancestralValues.Add(candidateSubscript, candidateNode.Value);
                    }

                    nodesToRemove.Add(candidateNode);
                }

                var nav = new TreeNav(referenceNode.Vertex);
                do
                {
                    DataStore value;
                    if (ancestralValues.TryGetValue(nav.BindingSubscript, out value))
                    {
                        referenceNode.AddAncestralValue(referenceNode.Name, nav.BindingSubscript, value);
                    }
                }
                while (nav.MoveToNextSubscript());

                ancestralValues.Clear();
            }

            node.RemoveChildren(nodesToRemove);
        }

        private static bool IsNodeCollapsable(TreeXmlNode referenceNode, TreeXmlNode candidateNode)
        {
            if (ReferenceEquals(referenceNode, candidateNode)) return false;
            if (!candidateNode.IsSingletonSubscript
                || candidateNode.Name != referenceNode.Name
                || candidateNode.Element != referenceNode.Element
                || candidateNode.Description != referenceNode.Description
                || !Equals(candidateNode.Indices, referenceNode.Indices))
            {
                return false;
            }

            // Check if node.Tags are equal
            var candidateNodeTags = candidateNode.Tags;
            var referenceNodeTags = referenceNode.Tags;

            if (candidateNodeTags != null && referenceNodeTags != null)
            {
                if (candidateNodeTags.Count != referenceNode.Tags.Count)
                {
                    // Bail out if dictionary sizes don't match
                    return false;
                }

                foreach (var candidateTag in candidateNodeTags)
                {
                    string referenceTagValue;
                    if (!referenceNodeTags.TryGetValue(candidateTag.Key, out referenceTagValue)
                        || !string.Equals(candidateTag.Value, referenceTagValue))
                    {
                        // Bail out if key can't be matched or unmatching value
                        return false;
                    }
                }
            }
            else if (candidateNodeTags != null || referenceNodeTags != null)
            {
                return false;
            }

            return true;
        }

        private static long TotalChildrenSize(TreeXmlNode node)
        {
            long size = 0;

            foreach (var child in node.Children)
            {
                if (!child.Vertex.IsAdopted)
                {
                    size += child.Vertex.Size * child.SubscriptCount;
                }
            }

            return size;
        }
    }
}
