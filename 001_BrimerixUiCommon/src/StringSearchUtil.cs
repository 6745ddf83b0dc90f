using System.Text.RegularExpressions;
using System.Linq;
using System;
using System.Collections.Generic;

namespace Brimerix.UiCommon
{
    public class StringSearchUtil
    {
        /// <summary>
        /// Split string to phrases or single word
        /// </summary>
        /// <param name="input">The string to split to phrases or words</param>
        /// <returns>phrases or words list</returns>
        public static string[] SplitToSeperatedWords(string input)
        {
            // Prepare the software for international users https://msdn.microsoft.com/en-us/library/xstyd8xf(v=vs.110).aspx
            string[] splitedString = Regex.Split(input, @"[^\p{L}\p{N}]", RegexOptions.CultureInvariant)
                                                  .Where(s => s != string.Empty).ToArray();

            // Input with no letters or digits, such as "--", falls back to a split on spaces. That
            // can return empty entries, for example "" gives [""].
            if(splitedString.Length == 0)
            {
                splitedString = input.Split(' ');
            }
            return splitedString;
        }

        /// <summary>
        /// Split string to phrases or single word and numbers
        /// </summary>
        /// <param name="input">The string to split to phrases or words and numbers</param>
        /// <returns>phrases or words and numbers list</returns>
        public static string[] splitToSeperateWordsNumbers(string input)
        {
            // Letter runs and digit runs are collected separately, and Union drops duplicates.
            // Example: "ab12cd" gives ["ab","cd","12"].
            return Regex.Split(input, @"[^\p{L}]", RegexOptions.CultureInvariant).Union(Regex.Split(input, @"[^\p{N}]", RegexOptions.CultureInvariant))
                                                  .Where(s => s != string.Empty).ToArray();
        }

        /// <summary>
        /// Check if string contains serach words
        /// </summary>
        /// <param name="target">The target string checked</param>
        /// <param name="searchWords">The search words list</param>
        /// <returns> true if string contains all search words, orderless; false if target doesn't contain all search words.</returns>
        public static bool ContainsAllWords(string target, string[] searchWords, bool tryIgnoreNonLatinPrefix = false)
        {
            if (searchWords.Length == 0)
            {
                return false;
            }

            bool containsAll = true;
            string[] words = SplitToSeperatedWords(target);

            List<string> tailWords = new List<string>();
            bool hasTailWords = false;
            if (tryIgnoreNonLatinPrefix) { 
                foreach (var word in words)
                {
                    // Strips a leading run of caseless letters (category Lo). The pattern matches
                    // any word, so every word adds a tail, which may be empty.
                    Regex r = new Regex(@"^(?<nonlatinprefix>\p{Lo}*)(?<tail>.*)$");
                    Match m = r.Match(word);
                    if (m.Groups.Count > 1)
                    {
                        tailWords.Add(m.Groups["tail"].Value);
                        hasTailWords = true;
                    }
                }
            }

            foreach (var searchWordRaw in searchWords)
            {
                string searchWord = searchWordRaw.ToLower();
                // If Any Single word not found,so the name can't satisfy, no need to continue.
                if (!Array.Exists(words, w => w.StartsWith(searchWord)) && !target.StartsWith(searchWord))
                {
                    if (!hasTailWords || !tailWords.Exists(w => w.StartsWith(searchWord)))
                    {
                        containsAll = false;
                        break;
                    }
                }
            }

            if (containsAll) { 
                return true;
            }

            // Fallback for search words split across word boundaries, compared without
            // lowercasing. Example: words ["new","york"] and search ["ne","wyo"] compare "newyork"
            // with "newyo", which gives true.
            var concatWordString = string.Join("", words);
            return concatWordString.StartsWith(string.Join("", searchWords));
        }


        public static bool IsChineseCharacter(char chr)
        {
            // The CJK ideographs a char can hold: the unified block and the compatibility block.
            if ((chr >= 0x4E00 && chr <= 0x9FFF) || (chr >= 0xF900 && chr <= 0xFAFF))
                return true;
            return false;
        }

        public static bool IsKoreanCharacter(char chr)
        {
            // Hangul compatibility jamo (0x3131-0x318E) and precomposed syllables (0xAC00-0xD7A3).
            if ((chr >= 0x3131 && chr <= 0x318E) || (chr >= 0xAC00 && chr <= 0xD7A3))
                return true;
            return false;
        }
        
        /// <summary>
        /// Convert combined korean syllabels, or the like, into their 3 parts, each part in a unicode range. good to match prefix search in korean 
        /// letters that do not comprhend a full syllable.
        /// </summary>
        /// <param name="unicodeString">characters at Hangul compatibility jamo block</param>
        /// <returns>a string containing the unicode characters for the 3 (or 2) parts of each syllable represented in the original word.</returns>
        public static string DecomposeKoreanSyllabels(string unicodeString)
        {
            try
            {
                String[] cho = { "ㄱ", "ㄲ", "ㄴ", "ㄷ", "ㄸ", "ㄹ", "ㅁ", "ㅂ", "ㅃ", "ㅅ", "ㅆ", "ㅇ", "ㅈ", "ㅉ", "ㅊ", "ㅋ", "ㅌ", "ㅍ", "ㅎ" };
                String[] jung = { "ㅏ", "ㅐ", "ㅑ", "ㅒ", "ㅓ", "ㅔ", "ㅕ", "ㅖ", "ㅗ", "ㅘ", "ㅙ", "ㅚ", "ㅛ", "ㅜ", "ㅝ", "ㅞ", "ㅟ", "ㅠ", "ㅡ", "ㅢ", "ㅣ" };
                String[] jong = { "", "ㄱ", "ㄲ", "ㄳ", "ㄴ", "ㄵ", "ㄶ", "ㄷ", "ㄹ", "ㄺ", "ㄻ", "ㄼ", "ㄽ", "ㄾ", "ㄿ", "ㅀ", "ㅁ", "ㅂ", "ㅄ", "ㅅ", "ㅆ", "ㅇ", "ㅈ", "ㅊ", "ㅋ", "ㅌ", "ㅍ", "ㅎ" };

                double hanglaUnicode = 44032.0; // ga
                // 19 initials × 21 medials × 28 finals; 588 is 21 × 28.
                long numberOfHangls = 11172; // 가-힣
                int numOfFinalConsonant = 28;
                int numOfMiddField = 588;

                var decomposed = string.Empty;
                for (int i = 0; i < unicodeString.Length; i++)
                {
                    var currentUniChar = unicodeString[i];
                    double sindex = currentUniChar - hanglaUnicode;
                    if (0 > sindex || sindex >= numberOfHangls)
                    {
                        decomposed += currentUniChar.ToString();
                        continue;
                    }
                    // Example: 한 is 0xD55C, so sindex is 10588. 10588 / 588 gives 18 (ㅎ), (10588 %
                    // 588) / 28 gives 0 (ㅏ), and 10588 % 28 gives 4 (ㄴ).
                    int index1 = (int)Math.Floor(sindex / numOfMiddField);
                    int index2 = (int)Math.Floor((sindex % numOfMiddField) / numOfFinalConsonant);
                    int index3 = (int)(sindex % numOfFinalConsonant);

                    // jong[0] is empty, so a syllable with no final consonant yields two parts.
                    decomposed = decomposed + cho[index1] + jung[index2] + jong[index3];
                }

                return decomposed;
            }
            catch
            {
                return unicodeString;
            }
        }
    }
}
