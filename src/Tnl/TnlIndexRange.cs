using System;
using System.Collections;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
  /// <summary>
  /// A monotonic integer range created when using the Range (":") token.
  /// 
  /// May be used as a simple IList of BitData.  The Contains() and IndexOf() functions
  /// are intelligent, and may be used to more efficiently test membership or find an index
  /// in a range.
  /// 
  /// This implementation of IList is static sized.  All calls to add or remove members
  /// will throw exceptions
  /// </summary>
  [Serializable]
  public class TnlIndexRange : TnlResult, IList, IIndexRange
  {
    public int First { get; set; }
    public int Last { get; set; }

    public override ETnlType ResultType { get { return ETnlType.Range; } }
    
    /// <summary>
    /// Returns a string representation of the form Last:First, an inclusive range.
    /// This means that a range formed by 3:0 contains four elements: 0, 1, 2 and 3.
    /// </summary>
    public override string AsStr { get { return ToString(); } }

    /// <summary>
    /// Returns the value of the TnlIndexRange as an object type, which 
    /// may be cast to an IList of BitData
    /// </summary>
    public override Object AsObj { get { return this; } }

    public override string ToString()
    {
      return Last.ToString() + ":" + First.ToString();
    }

    #region IList<object> Members
    
    public IEnumerator GetEnumerator()
    {
      return new TnlRangeEnumerator(this);
    }

    public class TnlRangeEnumerator : IEnumerator
    {
      TnlIndexRange range;
      int last;
      int index = -1;

      internal TnlRangeEnumerator(TnlIndexRange r)
      {
        range = r;
        last = range.Count - 1;
      }
      
      #region IEnumerator Members

      public bool MoveNext()
      {
        if(index < last)
        {
          ++index;
          return true;
        }
        return false;
      }

      public void Reset()
      {
        index = -1;
      }

      public object Current
      {
        get
        {
          if(index < 0 || index > last)
            return null;

          return new BitData(32L, range[index]);
        }
      }

      #endregion
    }

    public void CopyTo(Array array, int index)
    {
      foreach(object bd in this)
      {
        array.SetValue(bd, index++);
      }
    }

    public int Count
    {
      get
      {
        int count = Last - First;
        return ( count < 0 ) ? (1 - count) : (count + 1);
      }
    }

    public object SyncRoot
    {
      get { throw new NotSupportedException(); }
    }

    public bool IsSynchronized
    {
      get { throw new NotSupportedException(); }
    }

    #endregion
    #region ICollection<object> Members

    public int Add(object value)
    {
      throw new DataTreeTnlException(new NotSupportedException("Cannot Add items to a TNL Range"));
    }

    public bool Contains(object value)
    {
      if(value == null)
        return false;
      
      int index = GetInteger(value);

      if(First > Last) // check mirrored case
      {
        return index <= First && index >= Last;
      }
      else
      {
        return index >= First && index <= Last;
      }
    }

    int GetInteger(object value)
    {
      try
      {
        BitData bd = value as BitData;
        return ( bd != null) ? (int)bd.ToUInt32() : (int)value;
      }
      catch(InvalidCastException ex)
      {
        throw new DataTreeTnlException(new NotSupportedException("TNL IndexRange Operation requires a value of type BitData or other (int) castable typeInteger: " + ex.ToString()));
      }
    }

    public void Clear()
    {
      throw new DataTreeTnlException(new NotSupportedException("Cannot Clear a TNL Range"));
    }

    #endregion
    #region IList<object> Members

    public int IndexOf(object value)
    {
      if(value == null || !Contains(value))
        return -1;
      
      int index = GetInteger(value);
      return ( First > Last ) ? ( First - index ) : ( index - First );
    }

    public void Insert(int index, object value)
    {
      throw new DataTreeTnlException(new NotSupportedException("Cannot Insert into a TNL Range"));
    }

    public void Remove(object value)
    {
      throw new DataTreeTnlException(new NotSupportedException("Cannot Remote from a TNL Range"));
    }

    public void RemoveAt(int index)
    {
      throw new DataTreeTnlException(new NotSupportedException("Cannot Remote from a TNL Range"));
    }

    public object this[int index]
    {
      get { return new BitData(32, (First <= Last) ? First + index : First - index); }
      set { throw new DataTreeTnlException(new NotSupportedException("Cannot Remote from a TNL Range")); }
    }

    public bool IsReadOnly
    {
      get { return true; }
    }

    public bool IsFixedSize
    {
      get { return true; }
    }
    #endregion

    public object ToBitDataList()
    {
      List<BitData> list = new List<BitData>(Count);

      if(First <= Last)
      {
        for(int i = First; i <= Last; ++i)
          list.Add(new BitData(32, (uint)i));
      }
      else
      {
        for(int i = First; i >= Last; --i)
          list.Add(new BitData(32, (uint)i));
      }
      return list;
    }

    public TnlResult ToTnlResult()
    {
      return new TnlResultListIndexList(new IndexListStandard(new IndexRange(First, Last)));
    }
  }
}
