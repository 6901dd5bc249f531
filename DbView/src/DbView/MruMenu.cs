/*
 * Keeps a newest-first list of values, each with a label, and shows it as numbered menu items
 * whose clicks report the entry's index and value. Values and labels are held in parallel lists.
 * Every change rebuilds the menu, so each item's Tag matches its index. Entries live under a
 * current-user registry key as values File0, File1 and so on; they are loaded in the constructor
 * and saved only by SaveToRegistry. MruMenuInline overrides the rebuild to put the entries beside
 * the placeholder instead of in its submenu.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.Win32;

namespace DbView
{
    /// <summary>
    /// A most-recently-used list of names (here connection names), newest first, kept in the
    /// current user's registry and shown as numbered menu items that report their click.
    /// </summary>
    public class MruMenu
    {
        public delegate void ClickedHandler(int number, string filename);

        private const string ENTRY_PREFIX = "File";

        protected MenuItem recentFileMenuItem;
        protected ClickedHandler clickedHandler;
        protected string registryKeyName;
        protected int maxEntries;
        /// <summary>
        /// files and labels always share length and index; every change adds to or removes from
        /// both together.
        /// </summary>
        protected List<string> files = new List<string>();
        protected List<string> labels = new List<string>();

        /// <summary>
        /// The entries are loaded from registryKeyName straight away.
        /// </summary>
        public MruMenu(MenuItem recentFileMenuItem, ClickedHandler clickedHandler, string registryKeyName, int maxEntries)
        {
            this.recentFileMenuItem = recentFileMenuItem;
            this.clickedHandler = clickedHandler;
            this.registryKeyName = registryKeyName;
            this.maxEntries = maxEntries;
            LoadFromRegistry();
        }

        public int NumEntries
        {
            get { return files.Count; }
        }

        public string GetFileAt(int number)
        {
            return files[number];
        }

        /// <summary>
        /// Puts the file at the top, removing an older entry for it and any entry past the limit.
        /// </summary>
        public void AddFile(string filename, string label)
        {
            // Example with maxEntries 4 and files A, B, C, D: adding C gives C, A, B, D. Adding E
            // then gives E, C, A, B, trimming D. Matching is exact string equality.
            int index = files.IndexOf(filename);
            if (index >= 0)
            {
                files.RemoveAt(index);
                labels.RemoveAt(index);
            }
            files.Insert(0, filename);
            labels.Insert(0, label);
            while (files.Count > maxEntries)
            {
                files.RemoveAt(files.Count - 1);
                labels.RemoveAt(labels.Count - 1);
            }
            RebuildMenu();
        }

        public void RemoveFile(string filename)
        {
            int index = files.IndexOf(filename);
            if (index >= 0)
            {
                files.RemoveAt(index);
                labels.RemoveAt(index);
                RebuildMenu();
            }
        }

        /// <summary>
        /// Moves entry number to the top.
        /// </summary>
        public void SetFirstFile(int number)
        {
            // Entry 0 is already first, and out-of-range numbers are ignored.
            if (number > 0 && number < files.Count)
            {
                AddFile(files[number], labels[number]);
            }
        }

        public void LoadFromRegistry()
        {
            files.Clear();
            labels.Clear();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKeyName))
            {
                if (key != null)
                {
                    // Reading stops at the first missing value, so entries after a gap are
                    // dropped.
                    for (int i = 0; i < maxEntries; ++i)
                    {
                        string filename = key.GetValue(ENTRY_PREFIX + i) as string;
                        if (filename == null)
                        {
                            break;
                        }
                        files.Add(filename);
                        // Only values are stored, so a loaded entry's label is its value.
                        labels.Add(filename);
                    }
                }
            }
            RebuildMenu();
        }

        public void SaveToRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKeyName))
            {
                for (int i = 0; i < maxEntries; ++i)
                {
                    if (i < files.Count)
                    {
                        key.SetValue(ENTRY_PREFIX + i, files[i]);
                    }
                    else
                    {
                        // Clearing slots past the count keeps a shorter list from reloading stale
                        // entries; false avoids an exception when a value is absent.
                        key.DeleteValue(ENTRY_PREFIX + i, false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the entries in a submenu of the placeholder item, disabled when empty.
        /// </summary>
        protected virtual void RebuildMenu()
        {
            recentFileMenuItem.MenuItems.Clear();
            for (int i = 0; i < files.Count; ++i)
            {
                recentFileMenuItem.MenuItems.Add(MakeMenuItem(i));
            }
            recentFileMenuItem.Enabled = files.Count > 0;
        }

        protected MenuItem MakeMenuItem(int number)
        {
            // The ampersand makes the shown number the item's access key, one more than the index
            // kept in Tag.
            MenuItem item = new MenuItem(string.Format("&{0} {1}", number + 1, labels[number]), OnMenuItemClick);
            item.Tag = number;
            return item;
        }

        private void OnMenuItemClick(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            int number = (int)item.Tag;
            clickedHandler(number, files[number]);
        }
    }

    /// <summary>
    /// An MruMenu whose entries stand in the placeholder's own menu, in its place; the
    /// placeholder shows, disabled, only while the list is empty.
    /// </summary>
    public class MruMenuInline : MruMenu
    {
        /// <summary>
        /// This initializer runs before the base constructor, whose load already calls the override
        /// below.
        /// </summary>
        private List<MenuItem> inlineItems = new List<MenuItem>();

        public MruMenuInline(MenuItem recentFileMenuItem, ClickedHandler clickedHandler, string registryKeyName, int maxEntries)
            : base(recentFileMenuItem, clickedHandler, registryKeyName, maxEntries)
        {
        }

        protected override void RebuildMenu()
        {
            // The placeholder must already belong to a menu when the object is built, because the
            // base constructor reaches this method.
            Menu parent = recentFileMenuItem.Parent;
            foreach (MenuItem item in inlineItems)
            {
                parent.MenuItems.Remove(item);
            }
            inlineItems.Clear();
            // Example: with the placeholder at index 5, three entries go to 6, 7 and 8. The last
            // rebuild's items are removed first, so they never pile up.
            int position = recentFileMenuItem.Index;
            for (int i = 0; i < files.Count; ++i)
            {
                MenuItem item = MakeMenuItem(i);
                parent.MenuItems.Add(position + 1 + i, item);
                inlineItems.Add(item);
            }
            recentFileMenuItem.Enabled = false;
            recentFileMenuItem.Visible = files.Count == 0;
        }
    }
}
