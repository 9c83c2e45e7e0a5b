using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree.Tnl;

namespace Intel.DAL.Common.DataTree.Vertex
{
  /// <summary>
  /// Nuclear-strength dumb blob that serves as a workhorse for TreeDef reading
  /// when the caller does not need the complexity of geo complexity of the more
  /// specialized verticies: just directory tree, nothing else.
  /// </summary>
  class VertexDefault : TreeVertex
  {
    public VertexDefault(string name, string element)
      : base()
    {
      _name = name;
      _element = element;
    }

    VertexDefault(VertexDefault copy, string name)
    {
      _name = name ?? copy._name;
      CopyProperties(copy);
    }
    #region Public Overrides
    public override string Name
    {
      get { return _name; }
      set {
        if (IsPetrified)
          throw new DataTreePetrifiedException("Name");
        _name = value;
      }
    }

    public override string Element
    {
      get { return _element; }
      set 
      {
        if (IsPetrified)
          throw new DataTreePetrifiedException("Element");
        _element = value;
      }
    }

    public override IndexList Subscripts
    {
      get { return null; }
      set
      {
        if (IsPetrified)
          throw new DataTreePetrifiedException("Subscripts");
        throw new DataTreeException("Vertex was not created with subscript support");
      }
    }

    public override long Size
    {
      get { return _size; }
      set 
      {
        if (IsPetrified)
          throw new DataTreePetrifiedException("Size");
        if (value >= 0)
        {
          _size = (int)value;
        }
        else
        {
          throw new DataTreeException("Cannot set Vertex size to a negative number");
        }
      }
    }

    public override string Indices
    {
      get
      {
        IndexList indices = GetIndices();
        if (indices == null)
        {
          if (_size > 1)
            return (_size - 1) + ":0";
          else if (_size == 1)
            return "0";
          else
            return string.Empty; 
        }
        return indices.ToString();
      }
    }

    public override IndexList Map
    {
      get { return null; }
      set {
        if (_parent != null && _parent.IsPetrified)
          throw new DataTreePetrifiedException("Map");
        if (value != null)
        {
          if (value.IsContiguous && value.IsAscending)
            _offset = value.First;
          else
            throw new DataTreeException("Vertex was not created with non-trivial map support");
        }
      }
    }

    public override long Offset
    {
      get { return _offset; }
      set
      {
        if (_parent != null && _parent.IsPetrified)
          throw new DataTreePetrifiedException("Offset");
        _offset = value;
      }
    }

    public override int CustomId
    {
      get { return _customId; }
      set
      {
        if (IsPetrified)
          throw new DataTreePetrifiedException("CustomId");
        _customId = value;
      }
    }

    public override ValEnums ValEnums
    {
      get { return null; }
      set {
        if (IsPetrified)
          throw new DataTreePetrifiedException("ValEnums");
        if (value != null)
          throw new DataTreeException("Vertex was not created with val enum support");
      }
    }

    public override string Description
    {
      get
      {
        string desc;
        return _tags != null && _tags.TryGetValue("_description", out desc) ? desc : string.Empty;
      }
      set 
      {
        if (IsPetrified)
          throw new DataTreePetrifiedException("Description");
        if (value != null)
        {
          if (_tags == null)
            _tags = new TagsDictionary();
          _tags["_description"] = value;
        }
        else
        {
          if (_tags != null && _tags.Remove("_description") && _tags.Count == 0)
            _tags = null;
        }
      }
    }

    public override bool IsDimension
    {
      get { return Subscripts != null; }
    }

    public override bool IsAdopted
    {
      get { return _offset < 0 && Parent != null; }
    }

    public override bool IsPetrified
    {
      get { return (_flags & EMetaFlags.IsPetrified) != 0; }
    }

    public override bool IsShortcutGate
    {
      get { return (_flags & EMetaFlags.IsShortcutGate) != 0; }
      internal set {
        if (value)
          _flags = _flags | EMetaFlags.IsShortcutGate;
        else
          _flags = _flags & ~EMetaFlags.IsShortcutGate;
      }
    }

    public override bool IsBorrowed
    {
      get { return false; }
    }

    public override TreeVertex BaseVertex
    {
      get { return null; }
    }

    public override bool HasTrivialIndices
    {
      get { return true; }
    }

    public override bool HasTrivialMap
    {
      get { return Map == null; }
    }

    public override bool HasAberrantAccess
    {
      get { return (_flags & EMetaFlags.HasAberrantAccess) != 0; }
    }

    public override EAberrantAccess AberrantAccess
    {
      get { return (EAberrantAccess)((uint)(_flags & (EMetaFlags.HasAberrantAccess | EMetaFlags.HasAberrantAccessWithBinding)) >> Constants.AberrantAccessBitShift); }
      set {
        if (IsPetrified)
          throw new DataTreePetrifiedException("Aberrant Access flags");

        _flags = (_flags & ~(EMetaFlags.HasAberrantAccess | EMetaFlags.HasAberrantAccessWithBinding))
                          | ((EMetaFlags)((uint)value << Constants.AberrantAccessBitShift) & (EMetaFlags.HasAberrantAccess | EMetaFlags.HasAberrantAccessWithBinding));
      }
    }

    public override EPoly Poly
    {
      get { return (EPoly)((uint)_flags >> Constants.PolyBitShift); }
      set 
      {
        if (IsPetrified)
          throw new DataTreePetrifiedException("polymorphism flags");

        const EMetaFlags polyFlags = EMetaFlags.HasPolymorphicAberrantAccess | EMetaFlags.HasPolymorphicCustomId
                          | EMetaFlags.HasPolymorphicOffset | EMetaFlags.HasPolymorphicSize | EMetaFlags.HasPolymorphicSubscripts
                          | EMetaFlags.HasPolymorphicTags | EMetaFlags.HasPolymorphicChildren;
        _flags = (_flags & ~polyFlags) | ((EMetaFlags)((uint)value << Constants.PolyBitShift) & polyFlags);
      }
    }

    public override bool HasTag(string tag)
    {
      if (_tags == null)
        return false;
      return _tags.ContainsKey(tag);
    }

    public override string GetTagValue(string tag)
    {
      string val;
      TryGetTagValue(tag, out val);
      return val;
    }

    public override bool TryGetTagValue(string tag, out string val)
    {
      if (_tags != null)
        return _tags.TryGetValue(tag, out val);
      val = null;
      return false;
    }

    public override IEnumerable<KeyValuePair<string, string>> GetTagsAsKeyValuePairs()
    {
      if (_tags != null)
      {
        KeyValuePair<string, string>[] retVal = new KeyValuePair<string, string>[_tags.Count];
        int i = 0;
        foreach (KeyValuePair<string, string> entry in _tags)
          retVal[i++] = new KeyValuePair<string, string>(entry.Key, entry.Value);
        return retVal;
      }
      return _emptyStringPairArray;
    }

    public override string[] GetTagsAsFlatArray()
    {
      if (_tags != null)
      {
        string[] ret = new string[_tags.Count << 1];
        int i = 0;
        foreach (KeyValuePair<string, string> entry in _tags)
        {
          ret[i++] = entry.Key;
          ret[i++] = entry.Value;
        }
        return ret;
      }
      return new string[0];
    }

    public override string[] GetTagKeys()
    {
      if (_tags == null)
        return new string[0];
      return TreeVertexTags.GetTagKeys(_tags);
    }

    public override void InitTags(IDictionary<string, string> tags)
    {
      if (IsPetrified)
        throw new DataTreePetrifiedException("Tags");

      // due to possible borrowing, clear the old tags rather than re-allocating a dictionary
      if (_tags != null)
        _tags.Clear();
      else
        _tags = new TagsDictionary();
      
      if (tags != null)
      {
        foreach (KeyValuePair<string, string> entry in tags)
        {
          if (entry.Value != null)
            _tags[entry.Key] = entry.Value;
        }
      }
    }

    public override void SetTag(string tag, string value)
    {
      if (IsPetrified)
        throw new DataTreePetrifiedException("Tags");

      if (value != null)
      {
        if (_tags == null)
          _tags = new TagsDictionary();
        _tags[tag] = value;
      }
      else
      {
        if (_tags != null)
          _tags.Remove(tag);
      }
    }

    public override void SetTags(IEnumerable<string> tagsFlatEnumerable)
    {
      if (IsPetrified)
        throw new DataTreePetrifiedException("Tags");

      IEnumerator<string> it = tagsFlatEnumerable.GetEnumerator();
      while (it.MoveNext())
      {
        string tag = it.Current;
        if (!it.MoveNext())
          throw new DataTreeException("Expected event number of strings");
        string val = it.Current;
        SetTag(tag, val);
      }
    }
    
    public override void SetTags(IEnumerable<KeyValuePair<string, string>> tags)
    {
      foreach(KeyValuePair<string, string> tag in tags)
        SetTag(tag.Key, tag.Value);
    }

    public override void SetTags(IEnumerable<string> tags, IEnumerable<string> values)
    {
      IEnumerator<string> tagIt = tags.GetEnumerator();
      IEnumerator<string> valueIt = values.GetEnumerator();
      while(tagIt.MoveNext())
      {
        string tag = tagIt.Current;
        if (!valueIt.MoveNext())
          throw new DataTreeException("Expected same number of keys as values");
        string value = valueIt.Current;
        SetTag(tag, value);
      }
    }
    #endregion

    #region Drama, and Other Doings of Varying Importance
    public override void Petrify()
    {
      _flags |= EMetaFlags.IsPetrified;

      // Vertex shall be petrified before it is cloned;
      // and it is cloned when it is borrowed
      // regular vertices SHALL NEVER HAVE BORROWERS
      // therefore descendents that own their children also own them privately,
      // which means that child tests for children are sufficient and correct

      // cascade the petrification by definition, the below is the only way a vertex
      // can gain more legs
      if (_children != null)
        foreach (TreeVertex child in _children)
          if (!child.IsPetrified)
            child.Petrify();
    }

    public override int Position
    {
      get { return _position; }
      internal set {
        if (IsPetrified)
          throw new DataTreePetrifiedException("Position");
        _position = value;
      } 
    }

    public override TreeVertex Parent
    {
      get { return _parent; }
    }

    public override TreeVertex[] Children
    {
      get
      {
        if (_children != null)
          return _children.ToArray();
        return null;
      }
    }

    public override TreeVertex GetChild(int position)
    {
      if (_children != null && _children.Count > position && position >= 0)
        return _children[position];
      return null;
    }

    public override TreeVertex GetFirstChild(TreeNav nav, string name, int subscript)
    {
      if (_children == null)
        return null;

      if (_childrenHashByName == null)
      {
        foreach (TreeVertex child in _children)
        {
          if (TnlNameEqualityComparer.NameEquals(name, child.Name))
            if (subscript < 0 || child.ContainsSubscript(nav, subscript))
              return child;
        }
      }
      else
      {
        TreeVertex child;
        if (_childrenHashByName.TryGetValue(name, out child))
        {
          if (child is VertexFakeList)
            return child.GetFirstChild(null, name, subscript); // weird exception for special vertex fake list
          else if (subscript < 0 || child.ContainsSubscript(nav, subscript))
            return child;
        }
      }
      return null;
    }

    public override TreeVertex[] GetChildren(TreeNav nav, string name, int subscript)
    {
      List<TreeVertex> answer = new List<TreeVertex>();

      if (_children != null)
      {
        if (_childrenHashByName == null)
        {
          foreach (TreeVertex child in _children)
          {
            if (TnlNameEqualityComparer.NameEquals(name, child.Name))
              if (subscript < 0 || child.ContainsSubscript(nav, subscript))
                answer.Add(child);
          }
        }
        else
        {
          TreeVertex child;
          if (_childrenHashByName.TryGetValue(name, out child))
          {
            if (child is VertexFakeList)
              answer.AddRange(child.GetChildren(null, name, subscript)); // weird exception for special vertex fake list
            else if (subscript < 0 || (child.Subscripts != null && child.Subscripts.ContainsIndex(subscript)))
              answer.Add(child);
          }
        }
      }
      return answer.ToArray();
    }

    public override IEnumerable<string> GetChildUniqueNames(TreeNav nav)
    {
      if (_children != null)
      {
        ICollection<string> names;
        if (_childrenHashByName == null)
        {
          names = new HashSet<string>();
          foreach (TreeVertex child in _children)
            names.Add(child.Name);
        }
        else
          names = _childrenHashByName.Keys;

        return names;
      }
      return new string[0];
    }

    public override void AddChild(TreeVertex vertex)
    {
      AddChild(vertex, this);
    }

    public override void AddBorrowedChild(TreeVertex vertex)
    {
      TreeVertex borrowed = TreeFactory.Default.CreateBorrowedVertex(vertex);
      AddChild(borrowed, this);
    }

    public override void AddBorrowedChild(TreeVertex baseVertex, TreeVertexDescriptor descriptor)
    {
      TreeVertex borrowed = TreeFactory.Default.CreateBorrowedVertex(baseVertex, descriptor);
      AddChild(borrowed, this);
    }

    public override bool RemoveChild(TreeVertex child)
    {
      return RemoveChild(child, this);
    }

    public override bool ReplaceChild(int position, TreeVertex vertex)
    {
      return ReplaceChild(position, vertex, this);
    }

    public override TreeVertex CloneVertex(string name, bool subtree)
    {
      VertexDefault clonedVertex = new VertexDefault(this, name);
      if (subtree)
        CloneChildren(clonedVertex);
      return clonedVertex;
    }

    internal override void AddChild(TreeVertex child, TreeVertex self)
    {
      if (!self.IsPetrified)
      {
        if (_children == null)
          _children = new List<TreeVertex>();

        child.BecomeChild(self, _children.Count);
        _children.Add(child);

        if (_childrenHashByName != null)
          AddChildToHash(child);
        else if (_children.Count >= Constants.StartHashingChildrenThreshold)
        {
          _childrenHashByName = new Dictionary<string, TreeVertex>(StringComparer.OrdinalIgnoreCase);
          foreach (TreeVertex vertex in _children)
            AddChildToHash(vertex);
        }
      }
      else
        throw new DataTreePetrifiedException("Children");
    }

    internal override bool RemoveChild(TreeVertex child, TreeVertex self)
    {
      if (!self.IsPetrified)
      {
        // find the child
        if (_children != null && _children.Remove(child))
        {
          // remove it from the name dictionary
          if (_childrenHashByName != null)
          {
            TreeVertex hashValue = _childrenHashByName[child.Name];
            if (hashValue is VertexFakeList) // note that fake list means there are multiple children with the same name; so don't nuke the key value child if child still exists in fakelist
            {
              if (hashValue.RemoveChild(child))
              {
                // if the fake list has only one entry, trash the fakelist
                if (hashValue.GetChildCount(null) <= 1)
                {
                  // the fake list has only one child in it now, so push that child up to fill the hashtable value
                  TreeVertex singularChild = hashValue.GetChild(0);
                  _childrenHashByName[child.Name] = singularChild;
                }
              }
              else
                throw new DataTreeException("Vertex's duplicate children are out of sync in its hash table");
            }
            else if (!_childrenHashByName.Remove(child.Name))
              throw new DataTreeException("Vertex's hash table was missing entry for child " + child.Name);
          }

          // renumerate
          for (int i = child.Position; i < _children.Count; i++)
            _children[i].BecomeChild(self, i);

          // unleash the child
          child.BecomeChild(null, 0);

          return true;
        }
      }
      else
        throw new DataTreePetrifiedException("Children");
      return false;
    }

    internal override bool ReplaceChild(int position, TreeVertex child, TreeVertex self)
    {
      if (self.IsPetrified)
        throw new DataTreePetrifiedException("Children"); // petrification check sufficient b/c the only way for else to have a child that is not in your children
      
      if (_children == null || position >= _children.Count)
        return false; // return false if replace at a location past the end of our vector; we won't make room between for skipped positions

      TreeVertex vertexToBeReplaced = _children[position];
      _children[position] = child;
      child.BecomeChild(self, position);
      vertexToBeReplaced.BecomeChild(null, 0);
      _childrenHashByName = null; // names are looked up in the list until the next AddChild hashes them again
      return true;
    }

    internal override void BecomeChild(TreeVertex parent, int position)
    {
      _parent = parent;
      _position = position;
    }

    internal override IndexList GetIndices()
    {
      return null; // 'no subscripts' is a valid return; everything has a -1 subscript (see ContainsSubscript)
    }

    internal override void SetIndices(IndexList indices)
    {
      throw new DataTreeException("Vertex was not constructed with non-trivial logical indices functionality.");
    }

    internal override bool CheckIndices(IndexList indices)
    {
      return indices == null || indices.GetMaxIndex() < this.Size;
    }

    internal override IndexList GetSubscripts(TreeNav nav)
    {
      return null;
    }

    internal override int GetNextSubscript(TreeNav nav)
    {
      return Constants.SubscriptNull;
    }

    internal override int GetFirstSubscript(TreeNav nav)
    {
      return Constants.SubscriptNull;
    }

    internal override bool ContainsSubscript(TreeNav nav, int subscript)
    {
      return subscript == Constants.SubscriptNull;
    }

    internal override int GetCustomId(TreeNav nav)
    {
      return _customId;
    }

    internal override long GetSize(TreeNav nav)
    {
      return _size;
    }

    internal override long GetOffset(TreeNav nav)
    {
      return this.Offset;
    }

    internal override IndexList GetMap(TreeNav nav)
    {
      return this.Map;
    }

    internal override bool GetHasChildren(TreeNav nav)
    {
      return _children != null;
    }

    internal override int GetChildCount(TreeNav nav)
    {
      return _children == null ? 0 : _children.Count;
    }

    internal override ITreeVertexTags GetTags(TreeNav nav)
    {
      return this;
    }

    // data io: nav dictates for borrowers: we are literally pass-thrus, because
    // borrowers on otherwise homogeneous tree can change stream offsets

    internal override DataStore Read(TreeNav nav)
    {
      return nav.Read();
    }

    internal override DataStore Read(TreeNav nav, IndexList indices)
    {
      return nav.Read(indices);
    }

    internal override void Write(TreeNav nav, DataStore data)
    {
      nav.Write(data);
    }

    internal override void Write(TreeNav nav, DataStore data, IndexList indices)
    {
      nav.Write(data, indices);
    }

    internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex)
    {
      leavingVertex.ExitBelow(nav);
      nav.RawVertexOverride = this;
      nav.RawSubscriptOverride = Constants.SubscriptNull;
      if (nav.IsDataPortValid)
        AdjustDataPortEnter(nav);
      return true;
    }

    internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex)
    {
      leavingVertex.ExitAcross(nav);
      nav.RawVertexOverride = this;
      nav.RawSubscriptOverride = Constants.SubscriptNull;
      if (nav.IsDataPortValid)
        AdjustDataPortEnter(nav);
      return true;
    }

    internal override void ExitAbove(TreeNav nav)
    {
      // sequence for nav entering a vertex can be described as:
      // ExitDirection.Entrance(, nav, enteringVertex)
      if (nav.IsDataPortValid && !nav.InvalidateDataPortIfAtBindingNode()) // if it became valid, it has replaced this call for ExitBelow (kind of) and DID NOT get an EnterBelow call
        AdjustDataPortExit(nav);
    }

    internal override void ExitBelow(TreeNav nav)
    {
      nav.Push();
    }

    internal override void ExitAcross(TreeNav nav)
    {
      // sequence for nav entering a vertex can be described as:
      // ExitDirection.Entrance(, nav, enteringVertex)
      if (nav.IsDataPortValid && !nav.InvalidateDataPortIfAtBindingNode()) // if it became valid, it has replaced this call for ExitBelow (kind of) and DID NOT get an EnterBelow call
        AdjustDataPortExit(nav);
    }
    #endregion

    #region Internals
    void AdjustDataPortEnter(TreeNav nav)
    {
      // entering a vertex that is regular, indices are trivial, but we can still adjust the port
      long offset = GetOffset(nav); // note that once it is time to deal with non-trivial maps
      // here will be the place to resolve them; we may need to invalidate or choose between
      if (offset >= 0)
      {
        if (nav.DataPortMap == null)
          nav.DataPortOffset += offset;
        else
          nav.DataPortMap = nav.DataPortMap.Slice(offset, offset + GetSize(nav) - 1);
      }
      else if (offset < 0)
        nav.InvalidateDataPort(); //adopted data can't use the port at all;
    }

    void AdjustDataPortExit(TreeNav nav)
    {
      // leaving a vertex that is regular, and indices are trivial, but we can still adjust the port
      long offset = GetOffset(nav); // note that once it is time to deal with non-trivial maps
      // here will be the place to resolve them; we may need to invalidate or choose between

      if (nav.DataPortMap == null)
      {
        if (offset > 0)
        {
          nav.DataPortOffset -= offset;
          if (nav.DataPortOffset < 0)
            throw new DataTreeException("Data port offset went negative");
        }
        else if (offset < 0)
          nav.InvalidateDataPort(); //adopted data can't use the port at all;
      }
      else
        // leaving a vertex that is not regular while the port is valid...
        // the following check is NOT necessary, but we want to elide the instantiation of dataport offsets
        // for all nav stack frames when a single complex map happens to be set
        nav.InvalidateDataPort();
    }

    internal override bool TrySubscriptFirst(TreeNav nav)
    {
      // subscripts are not defined: there is only one subscript and it is trivial
      return true;
    }
    internal override bool TrySubscriptNext(TreeNav nav)
    {
      // there's never more than 1 subscript
      return false;
    }

    internal override bool TrySubscriptNew(TreeNav nav, int newSubscript, bool throwException)
    {
      // only valid value for newSubscript is -1 [trivial subscripts]
      return newSubscript == Constants.SubscriptNull;
    }

    internal override bool TrySubscriptJump(TreeNav nav, int relativePositionJump)
    {
      return relativePositionJump == 0;
    }

    void CopyProperties(VertexDefault copy)
    {
      _element = copy._element;
      _customId = copy._customId;
      _size = copy._size;
      _offset = copy._offset;
      _flags = copy._flags & ~(EMetaFlags.IsPetrified | EMetaFlags.IsDataBorrowed);
      InitTags(copy._tags);
    }

    void CloneChildren(TreeVertex clonedParent)
    {
      if (_children != null)
      {
        int numChildren = _children.Count;
        for (int i = 0; i < numChildren; i++)
        {
          TreeVertex clonedChild = _children[i].CloneVertex(null, true);
          clonedParent.AddChild(clonedChild);
        }
      }
    }

    // build or update the hash table
    void AddChildToHash(TreeVertex child)
    {
      TreeVertex existing;
      if (!_childrenHashByName.TryGetValue(child.Name, out existing))
      {
        _childrenHashByName.Add(child.Name, child);
      }
      else
      {
        // shorthand case: if there's a fake list in the hashtable, just toss the new child in there
        if (existing is VertexFakeList)
        {
          existing.AddChild(child); // fake lists only need addchild, not add block
        }
        // first duplicate child case: create a fake list
        else
        {
          VertexFakeList fakeList = new VertexFakeList();
          fakeList.AddChild(existing);
          fakeList.AddChild(child);
          _childrenHashByName[child.Name] = fakeList;
        }
      }
    }
    #endregion
    #region Debug Help
    public override string ToString()
    {
      if (Name == null)
        return "#null name#";
      return Name;
    }
    #endregion

    #region Fields
    string _name;
    string _element;
    int _size;
    long _offset;
    EMetaFlags _flags;
    int _customId;
    List<TreeVertex> _children;
    Dictionary<string, TreeVertex> _childrenHashByName;
    TreeVertex _parent;
    int _position;
    TagsDictionary _tags;
    readonly KeyValuePair<string, string>[] _emptyStringPairArray = new KeyValuePair<string, string>[0];
    #endregion
  }
}
