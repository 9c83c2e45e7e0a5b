/*
 * Provides helpers for a vertex's tag dictionary, which may still be null. Readers treat null as
 * empty and return shared empty arrays, while setters take the dictionary by ref and create it
 * when needed. A null value always means removing the key, so none of these methods stores a null
 * value.
 */
namespace Intel.DAL.Common.DataTree
{
    using System.Collections.Generic ;

    internal static class TreeVertexTags
    {
        /// <summary>
        /// These shared zero-length results are returned for null tags, so callers get an empty
        /// array without a new allocation.
        /// </summary>
        internal static readonly KeyValuePair < string , string >[ ] EmptyStringPairArray = new KeyValuePair < string , string >[ 0 ] ;
        internal static readonly string[ ] EmptyStringArray =  new string[ 0 ] ;

        public static bool HasTag ( TagsDictionary tags , string tagKey )
        {
            if ( tags == null )
            {
                return false ;
            }
            return tags.ContainsKey ( tagKey ) ;
        }

        public static bool TryGetTagValue ( TagsDictionary tags , string tagKey , out string tagValue )
        {
            if ( tags != null )
            {
                return tags.TryGetValue ( tagKey , out tagValue ) ;
            }
            tagValue = null ;
            return false ;
        }

        /// <summary>
        /// Copies the pairs into a new array, so later changes to the dictionary do not show in the
        /// result.
        /// </summary>
        public static IEnumerable < KeyValuePair < string , string > > GetTagsAsKeyValuePairs ( TagsDictionary tags )
        {
            if ( tags != null )
            {
                var pairs = new KeyValuePair < string , string >[tags.Count] ;
                var i = 0 ;
                foreach ( var kvp in tags )
                {
                    pairs [ i ++ ] = new KeyValuePair < string , string > ( kvp.Key , kvp.Value ) ;
                }

                return pairs ;
            }
            return EmptyStringPairArray ;
        }

        public static string[ ] GetTagsAsFlatArray ( TagsDictionary tags )
        {
            if ( tags != null )
            {
                // The array is twice the tag count, with each key followed by its value. For
                // example, {a:1, b:2} gives a, 1, b, 2 in the dictionary's enumeration order.
                var pairs = new string[tags.Count << 1] ;
                var i     = 0 ;
                foreach ( var kvp in tags )
                {
                    pairs [ i ++ ] = kvp.Key ;
                    pairs [ i ++ ] = kvp.Value ;
                }

                return pairs ;
            }
            return EmptyStringArray ;
        }

        public static string[ ] GetTagKeys ( TagsDictionary tags )
        {
            if ( tags == null )
            {
                return EmptyStringArray ;
            }
            var keys = new string[tags.Count] ;
            tags.Keys.CopyTo ( keys , 0 ) ;
            return keys ;
        }

        /// <summary>
        /// Empties an existing dictionary in place, so the same instance stays. Entries with null
        /// values are skipped, and keys that differ only in case collapse into one entry, the last
        /// one enumerated winning.
        /// </summary>
        public static void InitTags ( ref TagsDictionary tags , Dictionary < string , string > newTags )
        {
            if ( tags != null )
            {
                tags.Clear ( ) ;
            }
            else
            {
                tags = new TagsDictionary ( ) ;
            }

            if ( newTags != null )
            {
                foreach ( var kvp in newTags )
                {
                    if ( kvp.Value != null )
                    {
                        tags [ kvp.Key ] = kvp.Value ;
                    }
                }
            }
        }

        /// <summary>
        /// A non-null value is stored, and the dictionary is created on first use. A null value
        /// removes the key, and removing from a null dictionary does nothing.
        /// </summary>
        public static void SetTag ( ref TagsDictionary tags , string tagKey , string tagValue )
        {
            if ( tagValue != null )
            {
                if ( tags == null )
                {
                    tags = new TagsDictionary ( ) ;
                }
                tags [ tagKey ] = tagValue ;
            }
            else
            {
                if ( tags != null )
                {
                    tags.Remove ( tagKey ) ;
                }
            }
        }

        /// <summary>
        /// Reads the sequence as key, value, key, value. An odd count throws after the earlier
        /// pairs are already applied, and the dictionary is created even for an empty sequence.
        /// </summary>
        public static void SetTags ( ref TagsDictionary tags , IEnumerable < string > tagCommaSepPairs )
        {
            var e = tagCommaSepPairs.GetEnumerator ();
            if ( tags == null )
            {
                tags = new TagsDictionary ( ) ;
            }
            while ( e.MoveNext ( ) )
            {
                var key = e.Current ;
                if ( ! e.MoveNext ( ) )
                {
                    throw new DataTreeException ( "TagCommaSepPairs does not have an even number of strings" ) ;
                }
                var value = e.Current ;
                if ( value != null )
                {
                    tags [ key ] = value ;
                }
                else
                {
                    if ( tags != null )
                    {
                        tags.Remove ( key ) ;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same rule per pair: a non-null value sets the key and a null value removes
        /// it.
        /// </summary>
        public static void SetTags(ref TagsDictionary tags, IEnumerable < KeyValuePair < string , string >> pairs )
        {
            if ( tags == null )
            {
                tags = new TagsDictionary ( ) ;
            }

            foreach ( var pair in pairs )
            {
                if ( pair.Value != null )
                {
                    tags [ pair.Key ] = pair.Value ;
                }
                else if ( tags != null )
                {
                    tags.Remove ( pair.Key ) ;
                }
            }
        }

        /// <summary>
        /// Pairs keys with values by position. Running out of values throws after the earlier pairs
        /// are applied, and extra values are ignored.
        /// </summary>
        public static void SetTags ( ref TagsDictionary tags , IEnumerable<string> keys, IEnumerable<string> values )
        {
            var k = keys.GetEnumerator ();
            var v = values.GetEnumerator ( );
            if ( tags == null )
            {
                tags = new TagsDictionary ( ) ;
            }
            while ( k.MoveNext ( ) )
            {
                var key = k.Current ;
                if ( ! v.MoveNext ( ) )
                {
                    throw new DataTreeException ( "TagCommaSepPairs does not have an even number of strings" ) ;
                }
                var value = v.Current ;
                if ( value != null )
                {
                    tags [ key ] = value ;
                }
                else
                {
                    if ( tags != null )
                    {
                        tags.Remove ( key ) ;
                    }
                }
            }
        }
    }
}
