/*
 * Stores text values under integer keys along with a filter string, and reports which keys match
 * that filter. Subclasses supply the matching rule through SelectMatchingKeys. SplitIntoChunks
 * helps them by grouping the words of a text into joined chunks.
 */
using System;
using System.Collections.Generic;
using CollectionUtilities;
using Strings;
using TextFilterContracts;

namespace TextFiltering
{

    abstract class KeyedTextCollectionBase : ITextKeyFilter
    {
        protected string filterText;
        protected Dictionary<int, string> valuesByKey;

        protected KeyedTextCollectionBase() {
            valuesByKey = new Dictionary<int, string>();
        }

        public IEnumerable<int> GetMatchingKeys()
        {
            // With no values or a blank filter the result is empty, so SelectMatchingKeys never
            // runs on those inputs.
            if (valuesByKey.Count == 0 || String.IsNullOrWhiteSpace(filterText))
            {
                return new List<int>();
            }

            // A single stored value is always returned, whatever the filter text is, and
            // SelectMatchingKeys is skipped.
            if (valuesByKey.Count == 1)
            {
                return new List<int>(valuesByKey.Keys);
            }
            return SelectMatchingKeys();
        }

        protected abstract IEnumerable<int> SelectMatchingKeys();

        public void SetFilterText(string c)
        {
            filterText = c;
        }

        public void AddOrUpdateValue(int c, string e)
        {
            // A repeated key overwrites the earlier text instead of throwing.
            if (valuesByKey.ContainsKey(c))
            {
                valuesByKey[c] = e;
            }
            else
            {
                valuesByKey.Add(c, e);
            }
        }

        protected List<string> SplitIntoChunks(string c, int e)
        {
            // Splitting is on single spaces only, so two spaces in a row produce an empty word.
            // Each group that Batch yields for e is joined with a resource separator into one
            // chunk.
            string[] i = c.Split(new[] { ' ' });
            var k = new List<string>();
            foreach (IEnumerable<string> s in EnumerableExtensions.Batch<string>(i, e))
            {
                string m = string.Join(Resources.GetString(6220), s);
                k.Add(m);
            }
            return k;
        }
    }
}
