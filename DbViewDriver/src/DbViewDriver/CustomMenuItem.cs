using System;
using System.Collections.Generic;

namespace DbViewDriver
{
    /// <summary>
    /// An object used by the driver to describe a menu action and attach a command
    /// to it.
    /// </summary>
    public class CustomMenuItem
    {
        private ItemType type;
        private string name = "";
        private string tag = "";
        private string help = "";
        private List<CustomMenuItem> items;

        /// <summary>
        /// the different type of menu or menu item we can create
        /// </summary>
        public enum ItemType
        {
            /// <summary>
            /// a menu entry to hold various items or submenus
            /// </summary>
            menu,

            /// <summary>
            /// an item directly attached to a command action
            /// </summary>
            item,

            /// <summary>
            /// either a horizontal or vertical separator
            /// </summary>
            separator
        };

        /// <summary>
        /// declares a menu or item for the user to try
        /// </summary>
        /// <param name="type">the sort of item we're doing</param>
        /// <param name="name">the name to appear if its type MENU or ITEM</param>
        /// <param name="commandTag">the driver defined command tag driver to run for ITEM</param>
        public CustomMenuItem(ItemType type, string name, string commandTag)
        {
            this.type = type;
            this.name = name;
            this.tag = commandTag;
            // Every entry starts row-dependent; the driver must set IsRowIndependent itself to
            // have it enabled with no rows.
            IsRowIndependent = false;

            // Only menu entries get a list; for items and separators Items stays null.
            if (this.type == ItemType.menu)
                items = new List<CustomMenuItem>();
        }

        /// <summary>
        /// creates a separator line
        /// </summary>
        /// <param name="type"></param>
        public CustomMenuItem(ItemType type)
            : this(type, "", "")
        {
        }

        /// <summary>
        /// create a menu entry to hold items or submenus
        /// </summary>
        /// <param name="name"></param>
        public CustomMenuItem(ItemType type, string name)
            : this(type, name, "")
        {
        }

        /// <summary>
        /// the declared user visible name of this item
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// the declared name of command to attach if this is a single menu item
        /// </summary>
        public string CommandTag { get { return tag; } }

        /// <summary>
        /// the declared help (maybe written at runtime by the driver)
        /// </summary>
        public string Help { get { return help; } set { help = value; } }

        /// <summary>
        /// what sort of thing is this menu entry
        /// </summary>
        public ItemType Type { get { return type; } }

        /// <summary>
        /// true if we'd like this menu item to be enabled (possibly)
        /// even if no rows are present.
        /// 
        /// For obvious reasons, if the menu is row independent and the data is
        /// delivered with a as a selected row set, there might be difficulties
        /// in delivering the row selected as a parameter to the menu item command.
        /// </summary>
        public bool IsRowIndependent { get; set; }

        /// <summary>
        /// a list of items constituting this submenu if this is a MENU item - all other items
        /// are null. We're not managing what sort of sub-items these can meaningfully allow,
        /// we're just maintaining the tree structure.
        /// </summary>
        public List<CustomMenuItem> Items { get { return items; } }

        /// <summary>
        /// if its a menu, add the item
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(CustomMenuItem item)
        {
            // AddItem throws for non-menu entries, which also keeps it from touching their null
            // Items list.
            if (Type != ItemType.menu)
            {
                throw new Exception
                (     "Cannot add items type a non-menu type menu item");
            }

            Items.Add(item);
        }
    }
}
