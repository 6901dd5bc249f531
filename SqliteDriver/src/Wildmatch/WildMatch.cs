/*
 * Decides whether a query can be spelled out by characters taken in order from the words of a
 * target string, using a recursive search with backtracking. Match normalizes both strings and
 * builds a MatchState of words from the target, then MatchFrom consumes one query character per
 * call.
 */
using System;

namespace Wildmatch
{
    class WildMatch
    {


        public static bool Match(String target, String part)
        {
            if (target.Length == 0)
            {
                // An empty target matches only an empty query; this is checked before the
                // empty-query case, so two empty strings return true.
                return part.Length == 0;
            }
            if (part.Length == 0)
            {
                return true;
            }
            // Separators are dropped from the query and it is uppercased, so "a-b.c" becomes
            // "ABC"; in the target, separators become spaces instead.
            string seek = part.Replace(",", " ").Replace("-", " ").Replace("_", " ").Replace(".", " ").Replace(",", " ").Replace("/", " ").Replace(" ", "").ToUpper();
            MatchState state = new MatchState(target.Replace(",", " ").Replace("-", " ").Replace("_", " ").Replace(".", " ").Replace(",", " ").Replace("/"," "));
            return new WildMatch().MatchFrom(0, seek, 0, state);

        }

        public bool MatchFrom(int wordIndex, string seek, int fromPos, MatchState state)
        {
            if (fromPos >=seek.Length)
            {
                return true;
            }
            if (state.Words.Count == 0)
            {
                return false;
            }
            char ch=seek[fromPos];
            // The pass with i = -1 first retries the word that the previous character matched in,
            // so a run of characters can continue inside one word before other words are tried.
            for (int i = -1; i < state.Words.Count; i++)
            {
                if (i >= 0)
                {
                    wordIndex = i;
                }

                WildMatchWord wildMatchWord = state.Words[wordIndex];
                if (!wildMatchWord.Finished && wildMatchWord.MatchChar(ch))
                {

                    wildMatchWord.Next();

                    if (MatchFrom(wordIndex, seek, fromPos + 1, new MatchState(state)))
                    {
                        return true;
                    }
                }
                // After an attempt fails at a later character, the word is finished so it is not
                // used again; at the first character its position is reset to the start instead.
                if (fromPos > 0)
                {
                    wildMatchWord.Finish();
                }
                else
                {
                    wildMatchWord.Pos = 0;
                }
            }
            return false;
        }
    }
}
