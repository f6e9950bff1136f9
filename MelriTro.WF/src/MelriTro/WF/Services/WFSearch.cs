/*
 * Finds a fixed pattern inside a StringBuilder using Boyer-Moore. The constructor precomputes a
 * bad-character table, a suffix table and a good-suffix table from the pattern, in that order,
 * because the good-suffix table is built from the suffixes. Match slides a window over the text,
 * compares right to left, and returns the absolute index of the first match or -1.
 * Case-insensitive matching cannot use the exact-character tables, so it advances one position at
 * a time.
 */
using System;
using System.Text;

namespace MelriTro.WF.Services
{
	/// <summary>
	/// An object to perform searches within a StringBuilder instance using an algorithm
	/// known as the Boyer-Moore search algorithm.
	/// </summary>
	public class WFSearch
    {
        /// <summary>
        /// Indexed by character code, with char.MaxValue + 1 entries, so any char can be looked up.
        /// </summary>
        private int[] m_badCharacterShift;
        private int[] m_goodSuffixShift;
        /// <summary>
        /// m_suffixes[i] is the length of the longest substring ending at i that is also a suffix
        /// of the pattern.
        /// </summary>
        private int[] m_suffixes;
        private string m_pattern;

        /// <summary>
        /// The pattern must be non-empty: FindSuffixes writes result[len - 1], which throws for
        /// length zero.
        /// </summary>
        public WFSearch(string pattern)
        {
            m_pattern = pattern;
            m_badCharacterShift = BuildBadCharacterShift(pattern);
            m_suffixes = FindSuffixes(pattern);
            m_goodSuffixShift = BuildGoodSuffixShift(pattern, m_suffixes);
        }

        /// <summary>
        /// Characters absent from the pattern shift by the full length. Each character in the
        /// pattern, except its last, records its distance to the end. Example "abcab": a=1, b=3
        /// (the final b is excluded), c=2, everything else 5.
        /// </summary>
        private int[] BuildBadCharacterShift(string pattern)
        {
            int[] badCharacterShift = new int[char.MaxValue + 1];
            for (int i = 0; i < badCharacterShift.Length; i++)
                badCharacterShift[i] = pattern.Length;
            for (int i = 0; i < pattern.Length - 1; i++)
                badCharacterShift[pattern[i]] = pattern.Length - i - 1;
            return badCharacterShift;
        }
        /// <summary>
        /// Reuses the earlier match window [g, f] to copy known values instead of recomparing.
        /// Example "abcab" gives 0,2,0,0,5; the extra trailing slot stays 0.
        /// </summary>
        private int[] FindSuffixes(string pattern)
        {
            int f = 0;
            int g;
            int len = pattern.Length;
            int[] result = new int[pattern.Length + 1];
            result[len - 1] = len;
            g = len - 1;
            for (int i = len - 2; i >= 0; i--)
            {
                if (i > g && result[i + len - 1 - f] < i - g)
                    result[i] = result[i + len - 1 - f];
                else
                {
                    if (i < g)
                        g = i;
                    f = i;
                    while (g >= 0 && pattern[g] == pattern[g + len - 1 - f])
                        g--;
                    result[i] = f - g;
                }
            }
            return result;
        }
        /// <summary>
        /// The first pass fills shifts for suffixes that are also prefixes (suff[i] == i + 1, or i
        /// == -1 for none). The second pass overrides them with internal reoccurrences. Example
        /// "abcab" yields 3,3,3,4,1.
        /// </summary>
        private int[] BuildGoodSuffixShift(string pattern, int[] suff)
        {
            int len = pattern.Length;
            int[] shifts = new int[pattern.Length + 1];
            int j;
            for (int i = 0; i < len; i++)
                shifts[i] = len;
            j = 0;
            for (int i = len - 1; i >= -1; i--)
                if (i == -1 || suff[i] == i + 1)
                    for (; j < len - 1 - i; j++)
                        if (shifts[j] == len)
                            shifts[j] = len - 1 - i;
            for (int i = 0; i <= len - 2; i++)
                shifts[len - 1 - suff[i]] = len - 1 - i;
            return shifts;
        }
        public int Match(StringBuilder theStringBuilder, int theStartingIndex, int theLength)
        {
            return Match(theStringBuilder, theStartingIndex, theLength, false);
        }
        /// <summary>
        /// Searches only within [theStartingIndex, theStartingIndex + theLength), clipped to the
        /// text. A match must fit completely inside that range.
        /// </summary>
        public int Match(StringBuilder theStringBuilder, int theStartingIndex, int theLength, bool caseInsensitive)
        {
            int result = -1;
            int len = m_pattern.Length;
            int realLength = Math.Min(theStartingIndex + theLength, theStringBuilder.Length);
            for (int startingIndex = theStartingIndex;
                 startingIndex <= realLength - len;
                /* NOP */)
            {
                int currentCharacterIndex;
                if (caseInsensitive)
                {
                    for (currentCharacterIndex = len - 1;
                        currentCharacterIndex >= 0
                            && char.ToLower(m_pattern[currentCharacterIndex])
                            == char.ToLower(theStringBuilder[currentCharacterIndex + startingIndex]);
                        currentCharacterIndex--)
                    {
                        // NOP
                    }
                }
                else
                {
                    for (currentCharacterIndex = len - 1; currentCharacterIndex >= 0 &&
                        m_pattern[currentCharacterIndex] == theStringBuilder[currentCharacterIndex + startingIndex];
                        currentCharacterIndex--)
                    {
                        // NOP
                    }
                }
                // All pattern characters matched, so the window start is the answer.
                if (currentCharacterIndex < 0)
                {
                    result = startingIndex;
                    break;
                }
                int badCharValue = len;
                if (theStringBuilder[currentCharacterIndex + startingIndex] < m_badCharacterShift.Length)
                {
                    badCharValue = m_badCharacterShift[(int)theStringBuilder[currentCharacterIndex + startingIndex]];
                }
                // The case-sensitive shift takes the larger of the good-suffix and bad-character
                // rules. Example "abcab" mismatching at j=4 on 'x': max(1, 5 - 5 + 1 + 4) = 5.
                startingIndex += caseInsensitive ? 1 : Math.Max(m_goodSuffixShift[currentCharacterIndex], badCharValue - len + 1 + currentCharacterIndex);
            }
            return result;
        }
    }
}
