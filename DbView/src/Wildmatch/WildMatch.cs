using System;
using System.Collections.Generic;


namespace Wildmatch
{
	/// <summary>
	/// Cursor over one upper-cased word. Pos is the index of the next character to match; -1 means
	/// the word is used up.
	/// </summary>
	public class WildMatchWord
	{
		public string Word;
		public int Pos;

		public bool Finished 
		{ 
			get 
			{ 
				return Pos < 0; 
			} 
		}

		public WildMatchWord(string theWord)
		{
			this.Word = theWord;
			this.Pos = 0;
		}

		public WildMatchWord(WildMatchWord src)
		{
			Word = src.Word; 
			Pos = src.Pos;
		}

		/// <summary>
		/// While not finished, Pos is always below Word.Length, because moveNext turns an overrun
		/// into -1.
		/// </summary>
		public bool matchChar(char c)
		{
			if (Pos < 0)
				return false;	// out of range 

			return Word[Pos] == c;
		}

		/// <summary>
		/// A finished word stays finished; moving past the last character sets Pos to -1.
		/// </summary>
		public void moveNext() 
		{ 
			if (Pos >= 0) 
			{ 
				Pos++; 

				if (Pos >= Word.Length)
					this.Pos = -1;
			}
		}
        public void Finish() { if (this.Pos > 0) { this.Pos = -1; } }	// dont set to -1, if its 0, cuz that has to restart!
	}

    public class MatchState{

		List<WildMatchWord> m_Words;

		public MatchState(string target)
		{
			this.process(target);
		}

		/// <summary>
		/// Deep copy so each recursive branch moves its own cursors without disturbing the caller's
		/// state.
		/// </summary>
		public MatchState(MatchState src)
		{
			
			m_Words = new List<WildMatchWord>();
			foreach (WildMatchWord w1 in src.Words)
			{
				m_Words.Add(new WildMatchWord(w1));
			}
		}



        // finish the first unfinished word with the given text, so we can't match the same word twice.
        public void finishWord(string word)
        {
            foreach (WildMatchWord w1 in m_Words)
            {
                if (w1.Word == word && !w1.Finished)
                {
                    w1.Finish();
                    break;
                }
            }
        }


		public List<WildMatchWord> Words
		{
			get 
			{ 
				return m_Words; 
			}
		}

		/// <summary>
		/// Splits on spaces and upper-cases each word. An empty or all-space target gives no words.
		/// </summary>
		private void process(string target)
		{
			string[] elts = target.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            m_Words = new List<WildMatchWord>();
			foreach (string s1 in elts)
			{
				if (s1.Length > 0) 
					m_Words.Add(new WildMatchWord(s1.ToUpper()));		// check case insensitive
			}
		}

    }

	public class WildMatch
	{

		/// <summary>
		/// Case-insensitive match of typed characters against word prefixes in order. For example,
		/// target "customer_order_id" gives words CUSTOMER, ORDER, ID, and part "cusord" or
		/// "cus-ord" matches.
		/// </summary>
		public static bool Match(string target, string part)
		{
			if (target.Length == 0)
				return part.Length == 0;

			if (part.Length == 0)
				return true;			// anything is a match with an empty part.


			// normalizes what they type into something we can match against
			// any separators that they type will match the word boundaries.
			// which is done in matchFrom
            string part1 = part.Replace(",", " ").Replace("-", " ").Replace("_", " ").Replace(".", " ").Replace(",", " ").Replace("/", " ").Replace(" ", "").ToUpper();
            // Separators in the target become spaces, and so become word boundaries.
            MatchState state2 = new MatchState(target.Replace(",", " ").Replace("-", " ").Replace("_", " ").Replace(".", " ").Replace(",", " ").Replace("/", " "));

			WildMatch wm = new WildMatch();

			return wm.matchFrom(0,part1,0,state2);
		}

		/// <summary>
		/// Each remaining character of seek must continue the word it is on or begin another
		/// unfinished word. Success is tried on a copy of the state, so failed branches leave no
		/// trace.
		/// </summary>
		public bool matchFrom(int wordIndex, string seek, int fromPos, MatchState state)
		{
			if (fromPos  >= seek.Length)
				return true;		// got to the end, all chars match up.

			if (state.Words.Count == 0)
				return false;		// no words left to match against.

			char wantC = seek[fromPos];

			// try to match this char, starting with the current word
			for (int w1 = -1; w1 < state.Words.Count; w1++)
			{
				// w1 = -1 means the word passed in is tried first, before scanning all words from
				// the start.
				if (w1 >= 0)
					wordIndex = w1;
				WildMatchWord word = state.Words[wordIndex];

                // match the current char, if the word hasn'nt ended, and we can find the char
                // and if it's there, we also try the ones after it too, recursively
                // if w1 is still < 0, so it didnt move forward, it's the same word again and we havent moved forward yet.
				if (!word.Finished && word.matchChar(wantC))	// when we get called, we start afresh with each word!!!
				{
					word.moveNext();

					if (this.matchFrom(wordIndex,seek,fromPos+1,new MatchState(state)))
						return true;
				}

                // we cant reset from position 0, since that makes the first one repeat times n !!
				if (fromPos > 0)
					word.Finish();	// to insure that we scan the next word next! else we use current word forcing match.
				else
					word.Pos = 0;	// go back to the first char of the same word, at the start, in other words, we can try this word again, with a greater start.
			}


			return false;

		} 
	}
}
