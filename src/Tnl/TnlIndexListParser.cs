/*
 * Parses a compact index-list text into an IndexListStandard and can swap an existing list for a
 * smaller specialised IndexList form. TryCreateSimpleIndexList scans the string once from a given
 * offset. It collects decimal or 0x-prefixed hex numbers into ranges split by ':' and separated by
 * ',', and commits each range to the result as soon as its bounds are known. Through newStrOffset
 * it reports the position after the consumed text, so a caller can keep parsing the same string.
 * TryCreateOptimalIndexList does not use the parser and only inspects an existing list's shape
 * through the CanBe predicates.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
  public static class TnlIndexListParser
  {
    /// <summary>
    /// Marks a bound that has no relative operator pending.
    /// </summary>
    internal const char NO_RELATIVE = '\0';

    /// <summary>
    /// Combines two bounds with a relative operator: '+' adds and '-' subtracts, so Resolve(10,
    /// '-', 3) gives 7. Any other character, NO_RELATIVE included, throws, which is why callers
    /// test for NO_RELATIVE before calling.
    /// </summary>
    static int Resolve(int left, char op, int right)
    {
      if (op == '+') return left + right;
      if (op == '-') return left - right;
      throw new DataTreeTnlException("Internal Error: Bad relative sign '" + op.ToString() + "' got through to inner functions");
    }

    /// <summary>
    /// Returns true with the parsed list and with newStrOffset after the consumed text. On bad
    /// syntax it throws when throwException is set, and otherwise returns false with indexList
    /// null.
    /// </summary>
    public static bool TryCreateSimpleIndexList(string str, int strOffset, bool throwException, out IndexList indexList, out int newStrOffset)
    {
      indexList = null;
      newStrOffset = strOffset;

      if(str == null)
      {
        if(throwException)
          throw new DataTreeTnlException(new ArgumentNullException("str", "The string for the IndexList is null, cannot parse."));
        return false;
      }

      IndexListStandard retList = new IndexListStandard();

      int strLength = str.Length;

      // An offset at or past the end yields an empty list but still reports failure, and
      // newStrOffset stays at strOffset.
      if(strOffset >= strLength) // at end or before list
      {
        indexList = retList;
        return false;
      }
      
      List<RangeRecord> rangeStack = new List<RangeRecord>();
      int currentValue = -1;
      bool hex = false;

      RangeRecord currentRange = new RangeRecord();

      // '#' serves as both start and end token for an undelimited list; because the end-token test
      // runs first in the loop, a '#' there ends the list instead of counting as a second opener.
      char listEndToken = '#';
      char listStartToken = str[strOffset];
      switch(listStartToken)
      {
        case '(': listEndToken = ')'; ++strOffset; break;
        case '\'': listEndToken = '\''; ++strOffset; break;
        case '[': listEndToken = ']'; ++strOffset; break;
        default: listStartToken = listEndToken; break;
      }

      // By default each range is inserted at position zero with its bounds passed in reverse, so
      // the range written last in the text ends up first. A leading comma, as in "(,3:0)",
      // switches to appending in text order.
      EIndexListFactorySide listOrder = EIndexListFactorySide.Prepend;
      if(strOffset < strLength && str[strOffset] == ',')
      {
        listOrder = EIndexListFactorySide.Append;
        ++strOffset;
      }

      int index = strOffset;
      bool abortLoop = false;
      // Only a bracketed or quoted list needs its closing token; reaching the string end without
      // it makes the final check fail.
      bool endTokenMissing = listEndToken != '#';
      for(; index < strLength; ++index)
      {
        char c = str[index];
        if(c == listEndToken)// list has ended with token
        {
          endTokenMissing = false;
          // The end token is consumed, so newStrOffset points after it.
          ++index;
          break;
        }

        // A second opener such as the one in "((" is rejected instead of being read as a nested
        // list.
        if(c == listStartToken)// we got a new start token before a list end token? BAD BAD BAD
        {
          if(throwException)
            throw new DataTreeTnlException("encountered another starting token '" + listStartToken.ToString() + "' trying to parse for a simple IndexList");
          return false;
        }

        switch(c)
        {
          // Whitespace never ends a number, so "1 2" reads as 12.
          case ' ':
          case '\t':
          case '\n':
          case '\r': continue;

          // 'x' starts a hex number only right after a lone 0, so "0x1F" reads 0, then 1, then
          // 1*16+15 = 31, while "5x" or a bare "x" fails.
          case 'x':
          case 'X':
          {
            if(currentValue == 0)
              hex = true;
            else
            {
              if(throwException)
                throw new TnlBadIndexListStringException("'" + c.ToString() + "' used without 0", str, index);
              return false;
            }
          }
          break;

          case 'A': case 'B': case 'C': case 'D': case 'E': case 'F':
          {
            if(hex)
              currentValue = (c - 'A' + 10) + (currentValue << 4);
            else
            {
              if(throwException)
                throw new TnlBadIndexListStringException("'" + c.ToString() + "' used outside hex number", str, index);
              return false;
            }
          }
          break;

          case 'a': case 'b': case 'c': case 'd': case 'e': case 'f':
          {
            if(hex)
              currentValue = (c - 'a' + 10) + (currentValue << 4);
            else
            {
              if(throwException)
                throw new TnlBadIndexListStringException("'" + c.ToString() + "' used outside hex number", str, index);
              return false;
            }
          }
          break;

          // A value of -1 means no number is pending, so the first digit starts a new one and each
          // later digit shifts the pending value by ten, or by sixteen in hex mode.
          case '0': case '1': case '2': case '3': case '4':
          case '5': case '6': case '7': case '8': case '9':
          {
            if(currentValue < 0)
            {
              currentValue = c - '0';
            }
            else
            {
              currentValue = ((c - '0')) + ((!hex) ? currentValue * 10 : (currentValue << 4));
            }
          }
          break;

          // A comma closes the current range: a lone number becomes both bounds, so "5," adds the
          // range 5 to 5. A comma with no pending number, as in "1,,2", fails.
          case ',':
          {
            if(currentValue >= 0)
            {
              // Negative fields in currentRange mean unset; text before a ':' has already filled
              // firstValue, so only the number after the colon lands in lastValue.
              if(currentRange.lastValue < 0)
              {
                currentRange.lastValue = currentValue;
                currentRange.lastSucceedingRelativeOperator = NO_RELATIVE; // first relative does not apply to last value
              }
              if(currentRange.firstValue < 0)
              {
                currentRange.firstValue = currentRange.lastValue;
                currentRange.firstSucceedingRelativeOperator = currentRange.lastSucceedingRelativeOperator; // overflow first relative if first value is not an actual value (no manual entry)
              }

              // Once the last bound is absolute, a relative first bound is resolved against it.
              // Each held range in rangeStack is then resolved in stored order against the
              // previous resolved value, and the held ranges are emitted from newest to oldest
              // before the current one.
              if(currentRange.lastSucceedingRelativeOperator == NO_RELATIVE)
              {
                int resolvedValue = currentRange.lastValue;
                if (currentRange.firstSucceedingRelativeOperator != NO_RELATIVE)
                  resolvedValue = currentRange.firstValue = Resolve(resolvedValue, currentRange.firstSucceedingRelativeOperator, currentRange.firstValue);
                
                if(rangeStack.Count > 0)// clear the stack because we know all the range values, this is a simple list after all
                {
                  for(int ri = 0; ri < rangeStack.Count; ++ri)
                  {
                    RangeRecord r = rangeStack[ri];
                    if(r.lastSucceedingRelativeOperator != NO_RELATIVE)
                      resolvedValue = r.lastValue = Resolve(resolvedValue, r.lastSucceedingRelativeOperator, r.lastValue);
                    
                    if (r.firstSucceedingRelativeOperator != NO_RELATIVE)
                      resolvedValue = r.firstValue = Resolve(resolvedValue, r.firstSucceedingRelativeOperator, r.firstValue);
                  }

                  for(int ri = rangeStack.Count - 1; ri >= 0; --ri)
                  {
                    if(listOrder == EIndexListFactorySide.Append)
                      retList.AppendRange(rangeStack[ri].firstValue, rangeStack[ri].lastValue);
                    else
                      retList.InsertRangeAtZero(rangeStack[ri].lastValue, rangeStack[ri].firstValue);
                  }

                  rangeStack.Clear();
                }
              }

              if (listOrder == EIndexListFactorySide.Append)
                retList.AppendRange(currentRange.firstValue, currentRange.lastValue);
              else
                retList.InsertRangeAtZero(currentRange.lastValue, currentRange.firstValue);

              currentRange.Clear();
              currentValue = -1;
              // Resetting hex keeps a 0x prefix from carrying into the next number.
              hex = false;
            }
            else
            {
              if(throwException)
                throw new TnlBadIndexListStringException("unexpected comma", str, index);
              return false;
            }
          }
          break;

          case ':':
          {
            // A colon right at the start offset or right after the opener, followed by the string
            // end or the end token, as in "(:)", is a special form. It returns true with indexList
            // left null and newStrOffset two past the colon.
            if(index == newStrOffset || str[index - 1] == listStartToken)// end of a sample, special case
            {

              if(index + 1 >= strLength || str[index + 1] == listEndToken)
              {
                newStrOffset = index + 2;
                return true;
              }
            }

            // Otherwise the pending number becomes the range's first bound, as 7 does in "7:4". A
            // colon with no number before it fails unless the first bound already carries a
            // relative operator.
            if(currentValue >= 0)
            {
              currentRange.firstValue = currentValue;
              currentValue = -1;
              hex = false;
            }
            else if(currentRange.firstSucceedingRelativeOperator == NO_RELATIVE)
            {
              if(throwException)
                throw new TnlBadIndexListStringException("unexpected colon", str, index);
              return false;
            }
          }
          break;

          // Any other character stops the scan without being consumed. In an undelimited list that
          // character's position becomes newStrOffset, while in a delimited list the missing end
          // token makes the parse fail.
          default: abortLoop = true; break;
        }

        if(abortLoop)
          break;
      }

      // Success needs a pending number when the scan stops, so an empty "()" or a trailing comma
      // as in "(1,2,)" fails. The final range then goes through the same steps as in the comma
      // case.
      if(currentValue >= 0 && !endTokenMissing)
      {
        if(currentRange.lastValue < 0)
        {
          currentRange.lastValue = currentValue;
          currentRange.lastSucceedingRelativeOperator = NO_RELATIVE;
        }
        if(currentRange.firstValue < 0)
        {
          currentRange.firstValue = currentRange.lastValue;
          currentRange.firstSucceedingRelativeOperator = currentRange.lastSucceedingRelativeOperator; // overflow first relative if first value is not an actual value (no manual entry)
        }

        if(currentRange.lastSucceedingRelativeOperator == NO_RELATIVE)
        {
          int resolvedValue = currentRange.lastValue;
          if (currentRange.firstSucceedingRelativeOperator != NO_RELATIVE)
            resolvedValue = currentRange.firstValue = Resolve(resolvedValue, currentRange.firstSucceedingRelativeOperator, currentRange.firstValue);
                
          if(rangeStack.Count > 0)// clear the stack because we know all the range values, this is a simple list after all
          {
            for(int ri = 0; ri < rangeStack.Count; ++ri)
            {
              RangeRecord r = rangeStack[ri];
              if(r.lastSucceedingRelativeOperator != NO_RELATIVE)
                resolvedValue = r.lastValue = Resolve(resolvedValue, r.lastSucceedingRelativeOperator, r.lastValue);
                    
              if (r.firstSucceedingRelativeOperator != NO_RELATIVE)
                resolvedValue = r.firstValue = Resolve(resolvedValue, r.firstSucceedingRelativeOperator, r.firstValue);
            }

            for(int ri = rangeStack.Count - 1; ri >= 0; --ri)
            {
              if(listOrder == EIndexListFactorySide.Append)
                retList.AppendRange(rangeStack[ri].firstValue, rangeStack[ri].lastValue);
              else
                retList.InsertRangeAtZero(rangeStack[ri].lastValue, rangeStack[ri].firstValue);
            }

            rangeStack.Clear();
          }
        }

        if (listOrder == EIndexListFactorySide.Append)
          retList.AppendRange(currentRange.firstValue, currentRange.lastValue);
        else
          retList.InsertRangeAtZero(currentRange.lastValue, currentRange.firstValue);

        currentRange.Clear();
        indexList = retList;
        // For an undelimited list this is the index of the character that stopped the scan, or the
        // string length.
        newStrOffset = index;
        return true;
      }
      else
      {
        if(throwException)
          throw new TnlBadIndexListStringException("Bad IndexList Syntax: unexpected end of string", str, str.Length - 1);
        return false;
      }
    }

    /// <summary>
    /// A list that starts at zero with no gaps is fully described by its count.
    /// </summary>
    public static bool CanBeSizeBased(IndexList list)
    {
      return list.StartsWithZero && list.IsContiguous;
    }

    /// <summary>
    /// A gap-free ascending list is described by its first value and its count.
    /// </summary>
    public static bool CanBeOffsetSizeBase(IndexList list)
    {
      return list.IsContiguous && list.IsAscending;
    }

    public static bool CanBeSingleton(IndexList list)
    {
      return list.Count == 1;
    }

    /// <summary>
    /// Tries the compact forms in order, and a null source throws with no flag to suppress it. A
    /// list reporting contiguous and ascending with first 4 and count 3 yields
    /// IndexListOffsetSize(4, 3); when no form fits, the source itself is returned with false.
    /// </summary>
    public static bool TryCreateOptimalIndexList(IndexList srcIndexList, out IndexList optimalIndexList)
    {
      if(srcIndexList == null)
        throw new DataTreeTnlException(new ArgumentNullException("srcIndexList"));

      // Checked first, so a one-element list becomes IndexListSingle even when its element is 0.
      if(CanBeSingleton(srcIndexList))
      {
        optimalIndexList = new IndexListSingle(srcIndexList.First);
        return true;
      }
      
      if(CanBeSizeBased(srcIndexList))
      {
        optimalIndexList = new IndexListSizeBased(srcIndexList.Count);
        return true;
      }

      if(CanBeOffsetSizeBase(srcIndexList))
      {
        optimalIndexList = new IndexListOffsetSize(srcIndexList.First, srcIndexList.Count);
        return true;
      }

      optimalIndexList = srcIndexList;
      return false;
    }
  }
}
