/*
 * Splits a target string at spaces into upper-cased words, each with a cursor that shows how far
 * it has been matched. WildMatchWord moves its cursor with MatchChar and Next, and a Pos of -1
 * means the word is finished. The MatchState copy constructor copies each word with its cursor, so
 * a copy can be moved on without changing the state it came from.
 */
using System;
using System.Collections.Generic;

namespace Wildmatch
{
    // WildMatchWord and MatchState: the word state that WildMatch works through (the same classes
    // as in the SQL Server driver; each assembly keeps its own copy).
    internal class WildMatchWord
    {
        public String Word;
        /// <summary>
        /// The index in Word of the next character to match, or -1 once the word is finished.
        /// </summary>
        public int Pos;
        public Boolean Finished
        {
            get
            {
                return Pos < 0;
            }
        }

        public WildMatchWord(String theWord)
        {
            Word = theWord;
            Pos = 0;
        }

        public WildMatchWord(WildMatchWord src)
        {
            Word = src.Word;
            Pos = src.Pos;
        }
        public Boolean MatchChar(Char c)
        {
            if (Pos < 0)
            {
                return false;
            }
            // Words made by MatchState are upper case, and the comparison is exact, so a
            // lower-case c never matches.
            return Word[Pos] == c;
        }

        public void Next()
        {
            if (Pos >= 0)
            {
                Pos++;
                // Example: for "AB", Pos goes 0, then 1, then -1 after the second Next.
                if (Pos >= Word.Length)
                {
                    Pos = -1;
                }
            }
        }

        public void Finish()
        {
            // A word still at position 0 has matched nothing and is left unfinished.
            if (Pos > 0)
            {
                Pos = -1;
            }
        }

    }
    internal class MatchState
    {
        List<WildMatchWord> words;

        public MatchState(String target)
        {
            Process(target);
        }

        public MatchState(MatchState src)
        {
            words = new List<WildMatchWord>();
            foreach (WildMatchWord w in src.Words)
            {
                words.Add(new WildMatchWord(w));
            }
        }

        public void FinishWord(String word)
        {
            foreach (WildMatchWord w in words)
            {
                // Only the first unfinished word with this text is looked at, so in "A A" one call
                // touches only the first A. If that word is still at 0 it stays unfinished.
                if (w.Word == word && !w.Finished)
                {
                    w.Finish();
                    break;
                }
            }
        }

        
        public List<WildMatchWord> Words
        {
            get
            {
                return words;
            }
        }

        void Process(String target)
        {
            // Repeated spaces leave empty pieces, and these are dropped: "a  b" gives A and B.
            String[] wds = target.Split(' ');
            words = new List<WildMatchWord>();
            foreach (String wd in wds)
            {
                if (wd.Length > 0)
                {
                    words.Add(new WildMatchWord(wd.ToUpper()));
                }
            }

        }
    }
}
