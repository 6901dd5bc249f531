using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data.Common;

namespace Wildmatch
{
    /// <summary>
    /// Tracks how far into one uppercased target word a match has read; Pos is the next character
    /// to compare, and -1 means the word can take no more characters.
    /// </summary>
    internal class WildMatchWord
    {
        public String Word;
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
        /// <summary>
        /// Compares c with the character at Pos, so a finished word never matches.
        /// </summary>
        public Boolean MatchChar(Char c)
        {
            if (Pos < 0)
            {
                return false;
            }
            return Word[Pos] == c;
        }

        /// <summary>
        /// Stepping past the last character marks the word finished; for example, Next on "SQL" at
        /// Pos 2 sets Pos to -1.
        /// </summary>
        public void Next()
        {
            if (Pos >= 0)
            {
                Pos++;
                if (Pos >= Word.Length)
                {
                    Pos = -1;
                }
            }
        }

        /// <summary>
        /// Only a word already entered (Pos above 0) is closed, so a word still at its start stays
        /// available.
        /// </summary>
        public void Finish()
        {
            if (Pos > 0)
            {
                Pos = -1;
            }
        }

    }
    /// <summary>
    /// Holds the words of a target for one branch of the search; the copy constructor gives each
    /// recursive branch its own positions, so a failed branch leaves its caller's words untouched.
    /// </summary>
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

        /// <summary>
        /// Closes the first still-open word whose text equals word.
        /// </summary>
        public void FinishWord(String word)
        {
            foreach (WildMatchWord w in words)
            {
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

        /// <summary>
        /// Splits on single spaces and drops empty pieces, so repeated separators yield no empty
        /// words.
        /// </summary>
        void Process(String target)
        {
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

    internal class WildMatch
    {
        /// <summary>
        /// An empty target matches only an empty part, and an empty part matches any non-empty
        /// target. Separators in part are removed entirely, but in target they become word breaks,
        /// so "s_s" becomes "SS" and matches "sql server".
        /// </summary>
        public static bool Match(String target, String part)
        {
            if (target.Length == 0)
            {
                return part.Length == 0;
            }
            if (part.Length == 0)
            {
                return true;
            }
            String replaced = part.Replace(",", " ").Replace("-", " ").Replace("_", " ").Replace(".", " ").Replace(",", " ").Replace("/"," ")
                .Replace(" ", "").ToUpper();
            MatchState state = new MatchState(target.Replace(",", " ").Replace("-", " ").Replace("_", " ").Replace(".", " ").Replace(",", " ").Replace("/", " "));
            return new WildMatch().MatchFrom(0, replaced, 0, state);
        }

        /// <summary>
        /// Takes seek[fromPos] from some open word and recurses for the rest, returning true once
        /// every character is used. The first pass (i = -1) continues the current word, then each
        /// word is tried in turn. With target "sql server" and seek "SQS", S and Q come from SQL, L
        /// fails against S so SQL is closed, and the last S comes from SERVER.
        /// </summary>
        public Boolean MatchFrom(int wordIndex, String seek, int fromPos, MatchState state)
        {
            if (fromPos >= seek.Length)
            {
                return true;
            }
            if (state.Words.Count == 0)
            {
                return false;
            }
            Char seekChar = seek[fromPos];
            int i;
            for (i = -1; i < state.Words.Count(); i++)
            {
                if (i >= 0)
                {
                    wordIndex = i;
                }
                WildMatchWord theWord = state.Words[wordIndex];
                if (!theWord.Finished)
                {
                    if (theWord.MatchChar(seekChar))
                    {
                        theWord.Next();
                        // The copy is made after Next, so the branch starts with this word already
                        // advanced.
                        if (MatchFrom(wordIndex, seek, fromPos + 1, new MatchState(state)))
                        {
                            return true;
                        }
                    }
                }
                // move on to next word
                if (fromPos > 0)
                {
                    // A word that failed here after being entered is closed, so later characters
                    // cannot resume it.
                    theWord.Finish();
                }
                else
                {
                    // At the first character the word is reset to its start, undoing the Next
                    // above.
                    theWord.Pos = 0;
                }
            }
            return false;
        }
    }
}
