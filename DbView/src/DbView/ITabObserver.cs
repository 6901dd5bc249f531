using System;

namespace DbView
{
    /// <summary>
    /// Told by TabCollection what happens to its tabs, and asked whether a tab may be left or
    /// removed. userData is the object the tab was added with.
    /// </summary>
    public interface ITabObserver
    {
        void TabAdded(string tag, object userData);
        void TabActivated(string tag, object userData, object prevUserData);
        bool IsTabOkToLeave(string tag, object userData);
        bool IsTabOkToRemove(string tag, object userData);
        void TabRemoved(string tag, object userData, bool IsActive);
        void TabMoved(string tag, object userData, Int32 oldIndex, Int32 newIndex);
    }
}
