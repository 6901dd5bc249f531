using System;

namespace DbView
{
    /// <summary>
    /// A generic history stack and history collection.  The history list keeps each
    /// visited item only once, the stack holds indices into the history for the
    /// navigable items and the stack pointer points at the current item to be returned.
    /// The visit order keeps the history indices with the most recently returned item first.
    /// </summary>
    class History<T>
    {
        public enum IndexType
        {
            /// <summary>
            /// direct indexes the history list, stack goes through the stack's indices, and
            /// visitorder goes through the visit-order list.
            /// </summary>
            direct,
            stack,
            visitorder
        }
 
        public History()
        {
            theHistory = new System.Collections.Generic.List<T>();
            theStack = new System.Collections.Generic.List<int>();
            visitOrder = new System.Collections.Generic.List<int>();
            // GetCurrent needs the pointer on a stack entry, so it throws while the stack is
            // empty.
            theStackPointer = -1;
            this.lastItemWasWanted = true;
        }

        public bool IsEmpty
        {
            get { return this.theStack.Count == 0; }
        }

        public int StackPointer
        {
            get { return theStackPointer; }
        }

        public int Count(IndexType idxtype)
        {
            switch (idxtype)
            {
                case IndexType.direct:
                    return theHistory.Count;
                // Visit order holds each history index once, so its length equals the history's.
                case IndexType.visitorder:
                    return theHistory.Count;
                case IndexType.stack:
                    return theStack.Count;
            }

            return this.theStack.Count;
        }

        public T GetAt(int index, IndexType idxtype)
        {
            if (index < 0)
            {
                throw new System.IndexOutOfRangeException(
                    string.Format("Index {0} is out of range", index));
            }

            // visitorder gets no upper-bound check here, so an index past the end throws
            // ArgumentOutOfRangeException from the list.
            if ((IndexType.direct == idxtype) && (index >= this.theHistory.Count))
            {
                throw new System.IndexOutOfRangeException(
                        string.Format("Index {0} is out of range for history", index));
            }

            if ((IndexType.stack == idxtype) && (index >= this.theStack.Count))
            {
                throw new System.IndexOutOfRangeException(
                        string.Format("Index {0} is out of range for the history stack", index));
            }

            if (IndexType.direct == idxtype)
            {
                return this.theHistory[index];
            }
            else if (IndexType.visitorder == idxtype)
            {
                return this.theHistory[this.visitOrder[index]];
            }
            else
            {
                return this.theHistory[this.theStack[index]];
            }
        }

        public int Add(T o)
        {
            // IndexOf uses T.Equals, so an equal item reuses its existing slot. Nothing is pushed
            // onto the stack here.
            int index = theHistory.IndexOf(o);
            if (index == -1) // if the object is new then add to the history
            {
                theHistory.Add(o);
                // A new item sits last in visit order until it is first returned.
                visitOrder.Add(this.theHistory.Count - 1);
                index = theHistory.Count - 1;
            }
            return index;
        }
        
        /// <summary>
        /// Records a visit. A wanted item goes on top of the stack, replacing any entries above the
        /// current one, and becomes current. An unwanted item is kept in the history only, and the
        /// next Back returns the current item.
        /// </summary>
        public void UpdateHistory(T item, bool isWanted)
        {
            int index = Add(item);
            this.lastItemWasWanted = isWanted;
            if (!isWanted)
            {
                return;
            }

            if (theStackPointer > 0)
            {
                theStack.RemoveRange(0, theStackPointer);
            }

            if (theStack.Count == 0 || theStack[0] != index)
            {
                theStack.Insert(0, index);
            }
            theStackPointer = 0;
        }

        public T Back()
        {
            // After an unwanted item, one Back returns the current item without moving and resets
            // the flag.
            if (this.lastItemWasWanted == false)
            {
                this.lastItemWasWanted = true;
                return this.GetCurrent();
            }

            // The pointer moves toward the end of the stack and stays on the last entry.
            if (theStackPointer < theStack.Count - 1)
            {
                theStackPointer++;
            }

            return this.GetCurrent();
        }

        public T NavigateTo(int stackIndex)
        {
            // An out-of-range index leaves the pointer where it is.
            if ((stackIndex >= 0) && (stackIndex < this.theStack.Count))
            {
                this.theStackPointer = stackIndex;
            }

            return this.GetCurrent();
        }

        private T GetCurrent()
        {
            int hidx = theStack[theStackPointer];
            T tempo = this.theHistory[hidx];

            // Every returned item moves to the front of visit order.
            visitOrder.Remove(hidx);
            visitOrder.Insert(0, hidx);

            return tempo;
        }

        public T[] GetHistory()
        {
            // Returns copies, so changing the array does not change the history.
            return theHistory.ToArray();
        }

        public int[] GetStack()
        {
            return theStack.ToArray();
        }

        private System.Collections.Generic.List<T> theHistory;
        private System.Collections.Generic.List<int> theStack;
        private System.Collections.Generic.List<int> visitOrder;
        private int theStackPointer;
        private bool lastItemWasWanted;
    }
}
