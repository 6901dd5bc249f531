/*
 * Formats integers with a comma every three digits. The base IntegerConverter strips commas when
 * parsing, so the formatted text parses back to the same number.
 */
using System.Collections.Generic;

namespace SimpleEntry
{
    public class CommaDisplayIntegerConverter : IntegerConverter
    {

        protected override string internalFormat(object o)
        {
            if (IsObjectNull(o)) return NullText;
            
            string retVal = o.ToString();
            // Unboxing requires o to be a boxed int, otherwise it throws.
            int theNumber = (int)o;
            int negativeSignCorrection = (theNumber < 0) ? 1 : 0;
            int length = retVal.Length;

            if (length > 3 + negativeSignCorrection)
            {
                List<int> insertIndexes = new List<int>();

                // Positions are collected right to left, so each insert lands left of earlier ones
                // without moving them. For 1234567 (length 7) the positions are 4 and 1, giving
                // 1234,567 and then 1,234,567. For -1234 the sign adds 1 to the threshold, giving
                // one position, 2, and the result -1,234.
                for (; length > (3 + negativeSignCorrection); length -= 3)
                {
                    insertIndexes.Add(length-3);
                }

                foreach (int i in insertIndexes)
                {
                    retVal = retVal.Insert(i, ",");
                }
            }
           
            return retVal;
        }

        protected override string GetParseErrorMessage()
        {
            // Appends the runtime class name to the base message on a new line.
            return base.GetParseErrorMessage() + string.Format("\n(Error courtesy of class: {0})", this.GetType());
        }
    }
}
