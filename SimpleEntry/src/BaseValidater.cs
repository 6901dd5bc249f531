/*
 * Validators form a singly linked chain. Validate first runs this link's InternalValidate check,
 * and only if that passes does it hand the same object to the next link, copying that link's
 * LastError when it fails. SetNext appends to the end of the chain and returns the link it was
 * called on, so nested calls build one chain. Subclasses override InternalValidate. The length and
 * value range checks let empty input (null, DBNull or empty text) pass, so only NonEmptyValidater
 * rejects it.
 */
using System;

namespace SimpleEntry
{
    public class BaseValidater : IValidater
    {   
        public bool Validate(object o)
        {
            // On failure the out parameter has already put this link's message in m_LastError, and
            // later links are not run.
            if (!InternalValidate(o, out m_LastError))
                return false;
            // Cleared even though the check passed, so a message an override wrote while returning
            // true is not reported.
            m_LastError = "";
            if (m_Next != null)
            {
                if (!m_Next.Validate(o))
                {
                    m_LastError = m_Next.LastError;
                    return false;
                }
            }
            return true;
        }

        public string LastError
        {
            get { return m_LastError;}
        }

        public IValidater SetNext(IValidater nextValidater)
        {
            // Recursion walks to the last link. For a chain A then B, calling A.SetNext(C) gives
            // A, B, C, and validation runs in that order.
            if (m_Next == null) m_Next = nextValidater;
            else {m_Next.SetNext(nextValidater);}
            return this;
        }

        /// <summary>
        /// The default check accepts anything, so a plain BaseValidater only runs the links after
        /// it.
        /// </summary>
        protected virtual bool InternalValidate(object o, out string errorMessage)
        {
            errorMessage = "";
            return true;
        }

        protected bool IsEmpty(object o)
        {
            // Empty means null, DBNull, or a value whose ToString is zero length. Whitespace-only
            // text counts as not empty.
            if (o != null && o.GetType() != typeof(DBNull) && o.ToString().Length > 0)
                return false;
            return true;
        }

        private IValidater m_Next;
        private string m_LastError = "";
    }

    public class NonEmptyValidater : BaseValidater
    {
        protected override bool InternalValidate(object o, out string errorMessage)
        {
            errorMessage = "";
            // The same emptiness test as IsEmpty, inverted. A value passes only if it is neither
            // null nor DBNull and has non-empty text.
            if (o != null && o.GetType() != typeof(DBNull) && o.ToString().Length > 0)
                return true;
            errorMessage = "Input cannot be empty. Please supply a value";
            return false;
        }
    }

    public class TextRangeValidater : BaseValidater
    {
        int m_Min, m_Max;

        public TextRangeValidater(int minLength, int maxLength)
        {
            m_Min = minLength;
            m_Max = maxLength;
        }

        protected override bool InternalValidate(object o, out string errorMessage)
        {
            errorMessage = "";
            // Empty input passes. Chain a NonEmptyValidater to require a value.
            if (IsEmpty(o)) return true;

            int length = o.ToString().Length;
            // Both bounds are inclusive. With (2, 5), "ab" and "abcde" pass, while "a" and
            // "abcdef" fail.
            if (length < m_Min || length > m_Max)
            {
                errorMessage = string.Format("input length should be between {0} and {1} characters", m_Min, m_Max);
                return false;
            }
            return true;
        }
    }

    public class RangeValidater<T> : BaseValidater
        where T : IComparable
    {
        T m_Min;
        T m_Max;

        public RangeValidater(T minValue, T maxValue)
        {
            m_Min = minValue;
            m_Max = maxValue;
        }

        protected override bool InternalValidate(object o, out string errorMessage)
        {
            errorMessage = "";
            if (IsEmpty(o)) return true;

            // Unboxing needs o to be exactly a boxed T. For example, a boxed int given to a
            // RangeValidater<long> throws InvalidCastException.
            T val = (T)o;

            // Only the sign is tested, as CompareTo of char, byte or short returns the difference.
            if (val.CompareTo(m_Min) < 0 || val.CompareTo(m_Max) > 0)
            {
                errorMessage = string.Format("input should be between {0} and {1}.", m_Min, m_Max);
                return false;
            }
            return true;
        }
    }
}
