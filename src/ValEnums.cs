/*
 * Maps bit-pattern keys to enum entries (a name plus a description) and translates in both
 * directions between values and names. Entries are held in a SortedDictionary ordered by
 * BitDataValueComparer. When IsFlags is set, a value translates to every entry whose bits are all
 * set in it, with the names joined by commas; otherwise a value must match a key exactly.
 * EnforceSize rewrites key bit sizes in place to fit a vertex size, and Resize rebuilds the
 * dictionary when keys shrink, so keys that collide raise an exception.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using System.Text;
using System.Linq;

namespace Intel.DAL.Common.DataTree
{
  [Serializable]
  public class ValEnums
  {
    #region Construction/Description
    public ValEnums(IDictionary<BitData, ValEnumEntry> enums)
      : this(enums, string.Empty, false)
    { }

    public ValEnums(IDictionary<BitData, ValEnumEntry> enums, string description)
      : this(enums, description, false)
    { }

    public ValEnums(IDictionary<BitData, ValEnumEntry> enums, string description, bool isFlags)
    {
      // Copies the caller's dictionary into a sorted one that compares keys by value, so lookups
      // match equal bit patterns rather than the same object, and enumeration follows key order.
      _enums = new SortedDictionary<BitData, ValEnumEntry>(enums, BitDataValueComparer.Instance);
      Description = description;
      IsFlags = isFlags;
    }

    public string Description { get; private set; }
    public bool IsFlags { get; private set; }
    #endregion

    #region Translation
    /// <summary>
    /// Always an exact lookup, even when IsFlags is set; an unknown value gives an empty string,
    /// not null.
    /// </summary>
    public string TranslateValue(BitData value)
    {
      ValEnumEntry enumEntry;
      if (!_enums.TryGetValue(value, out enumEntry))
        return string.Empty;

      return enumEntry.EnumString;
    }

    public bool TryTranslateValue(BitData value, out string enumString, out string enumDescription)
    {
      // For flags the strings join every matching entry: with A=0b01 and B=0b10, value 0b11 gives
      // "A,B".
      if (IsFlags)
      {
        List<string> enumStrings, enumDescriptions;
        if (TryTranslateFlagsValue(value, out enumStrings, out enumDescriptions))
        {
          enumString = string.Join(",", enumStrings.ToArray());
          enumDescription = string.Join(",", enumDescriptions.ToArray());
          return true;
        }
      }
      else
      {
        ValEnumEntry enumEntry;
        if (_enums.TryGetValue(value, out enumEntry))
        {
          enumString = enumEntry.EnumString;
          enumDescription = enumEntry.Description;
          return true;
        }
      }

      // Both out values are null whenever the method returns false.
      enumString = null;
      enumDescription = null;
      return false;
    }
    
    public bool TryTranslateFlagsValue(BitData value, out List<string> enumStrings, out List<string> enumDescriptions)
    {
      enumStrings = new List<string>();
      enumDescriptions = new List<string>();

      if (IsFlags)
      {
        ValEnumEntry zero = null;
        foreach (KeyValuePair<BitData, ValEnumEntry> entry in _enums)
        {
          BitData enumValue = entry.Key;
          ValEnumEntry enumEntry = entry.Value;

          // filtered is value AND enumValue, sized like value, so it equals enumValue only when
          // every bit of the entry is set in value: for value 0b0110, entry 0b0100 matches and
          // entry 0b1000 does not.
          BitData filtered = new BitData(value.BitSize);
          filtered.BitwiseOp(0, filtered.BitSize, value, 0, value.BitSize,
                                 enumValue, 0, enumValue.BitSize, EBitwiseOperation.And);
          if (filtered.ValueEquals(enumValue))
          {
            // An entry equal to a default BitData passes the mask test for any value, so it is
            // held back rather than listed with the other flags.
            if (enumValue.ValueEquals(new BitData()))
              zero = enumEntry;
            else
            {
              enumStrings.Add(enumEntry.EnumString);
              enumDescriptions.Add(enumEntry.Description);
            }
          }
        }

        // The zero entry is reported only when nothing else matched: with NONE=0 and A=1, value 0
        // gives "NONE" and value 1 gives only "A".
        if (enumStrings.Count == 0 && zero != null)
        {
          enumStrings.Add(zero.EnumString);
          enumDescriptions.Add(zero.Description);
        }
      }
      else
      {
        ValEnumEntry enumEntry;
        if (_enums.TryGetValue(value, out enumEntry))
        {
          enumStrings.Add(enumEntry.EnumString);
          enumDescriptions.Add(enumEntry.Description);
        }
      }
      return enumStrings.Count > 0;
    }

    /// <summary>
    /// Linear, case-sensitive search by name; the first match in key order wins, and null means the
    /// name is absent.
    /// </summary>
    public DataStore TranslateString(string enumString)
    {
      foreach (KeyValuePair<BitData, ValEnumEntry> entry in _enums)
        if (enumString == entry.Value.EnumString)
          return entry.Key;

      return null;
    }

    public bool TryTranslateString(string enumString, out BitData value, out string enumDescription)
    {
      foreach(KeyValuePair<BitData, ValEnumEntry> entry in _enums)
        if (entry.Value.EnumString == enumString)
        {
          value = entry.Key;
          enumDescription = entry.Value.Description;
          return true;
        }

      value = null;
      enumDescription = null;
      return false;
    }

    /// <summary>
    /// Keys come out in sorted order as the same BitData objects the dictionary holds, not copies.
    /// </summary>
    public DataStore[] GetValueKeys()
    {
      return _enums.Keys.ToArray();
    }

    public string[] GetEnumStrings()
    {
      string[] enumStrings = new string[_enums.Count];
      int i = 0;
      foreach (ValEnumEntry entry in _enums.Values)
        enumStrings[i++] = entry.EnumString;
      return enumStrings;
    }

    public string[] GetEnumDescriptions()
    {
      string[] enumDescriptions = new string[_enums.Count];
      int i = 0;
      foreach (ValEnumEntry entry in _enums.Values)
        enumDescriptions[i++] = entry.Description;
      return enumDescriptions;
    }

    /// <summary>
    /// Hands out the dictionary itself rather than a snapshot.
    /// </summary>
    public IEnumerable<KeyValuePair<BitData, ValEnumEntry>> GetEntries()
    {
      return _enums;
    }
    #endregion

    #region ToString, ToList
    public override string ToString()
    {
      StringBuilder retVal = new StringBuilder();
      // Inserting at the front lists entries in reverse key order; each piece starts with ", ".
      foreach (KeyValuePair<BitData, ValEnumEntry> entry in _enums)
        retVal.Insert(0, ", ('" + entry.Value + "'," + entry.Key + ")");
      // Drops the leading ", " of the first piece, so an empty map gives an empty string.
      if (_enums.Count > 0)
        retVal.Remove(0, 2);
      return retVal.ToString();
    }

    public List<List<object>> ToList()
    {
      List<List<Object>> answer = new List<List<object>>();
      foreach (KeyValuePair<BitData, ValEnumEntry> entry in _enums)
      {
        List<Object> entryClone = new List<object>(2);
        entryClone.Add(entry.Key);
        entryClone.Add(entry.Value.EnumString);
        answer.Add(entryClone);
      }
      return answer;
    }
    #endregion

    #region Private/Internal
    /// <summary>
    /// A non-negative size forces every key to exactly that many bits. A negative size only widens
    /// keys to the largest key size: keys of 4 then 8 bits set size to 8, and the final pass sets
    /// both to 8. Keys of 8 then 4 bits widen the 4-bit key to 8 inside the loop, so size stays
    /// equal to minsize and the final pass is skipped.
    /// </summary>
    internal void EnforceSize(int size)
    {
      //negative settings are used by parsing vertices: one
      //may want to only expand the size of the val enum vector
      //rather than shrink it, in some cases
      if (size < 0)
      {
        int minsize = size;
        foreach (KeyValuePair<BitData, ValEnumEntry> entry in _enums)
        {
          if (entry.Key.BitSize == 0)
            throw new DataTreeException("Empty key found in ValEnums (BitData.Size == 0)");
          if (size != entry.Key.BitSize) // has been constraining size in loop, and therefore no longer sure it needs to take on 'size'
          {
            if (size < 0) // no constraint has been placed yet
              size = minsize = entry.Key.BitSize;
            else if (size > entry.Key.BitSize)
              entry.Key.BitSize = size;
            else
              size = entry.Key.BitSize;
          }
        }

        if (size != minsize)
        {
          foreach (BitData key in _enums.Keys)
            key.BitSize = size;
        }
      }
      else
      {
        //only contrain the size when it is bigger than we need
        //otherwise it is invalid
        foreach (BitData key in _enums.Keys)
        {
          if (key.BitSize == 0)
            throw new DataTreeException("Empty key found in ValEnums (BitData.Size == 0)");
          if (key.BitSize > size)
          {
            Resize(size);
            return;
          }
          else if (key.BitSize < size)
            key.BitSize = size;
        }
      }
    }

    /// <summary>
    /// Rebuilds the sorted dictionary because shrinking keys can change their order and equality.
    /// Add throws ArgumentException on a duplicate key, which is rethrown as DataTreeException, and
    /// _enums then keeps its old dictionary object.
    /// </summary>
    private void Resize(int size)
    {
      try
      {
        SortedDictionary<BitData, ValEnumEntry> resizedEnums = new SortedDictionary<BitData, ValEnumEntry>(BitDataValueComparer.Instance);
        foreach (KeyValuePair<BitData, ValEnumEntry> entry in _enums)
        {
          entry.Key.BitSize = size;
          resizedEnums.Add(entry.Key, entry.Value);
        }

        _enums = resizedEnums;
      }
      catch (ArgumentException)
      {
        throw new DataTreeException("Enforcing ValEnums to " + size + " bits ruined the uniqueness of the keys; doublecheck Vertex Size against the size of the ValEnums values");
      }
    }

    /// <summary>
    /// Key objects are shared with callers of GetValueKeys and GetEntries, and EnforceSize changes
    /// their BitSize in place.
    /// </summary>
    SortedDictionary<BitData, ValEnumEntry> _enums;
    #endregion Private/Internal
  }
}
