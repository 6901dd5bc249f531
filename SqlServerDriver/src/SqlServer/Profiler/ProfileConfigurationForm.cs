/*
 * Lets the user build a profiler report configuration in a dialog with three tabs: events to
 * trace, report columns, and per-column filters, plus a configuration name. The constructor copies
 * the given name, events and columns into the list boxes. The Add, Remove, Clear and Up/Down
 * buttons then edit the selected lists, while typing in the available-columns list narrows it
 * through a type-ahead match string. Filters are not kept in a list of their own: each one is
 * written as a string into the Filter property of the same column objects shown in the
 * selected-columns list, so SelectedColumns carries them back out. The caller reads ConfigName,
 * SelectedEvents and SelectedColumns afterwards, and OK closes the dialog only once ValidatesOk
 * passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SqlServer.Profiler
{
    public partial class ProfileConfigurationForm : Form
    {
        /// <summary>
        /// Columns passed in by the caller; InitialiseControls puts them into the selected-columns
        /// list.
        /// </summary>
        private ProfilerColumnConfiguration[] columns;

        /// <summary>
        /// Current type-ahead text, already stripped and upper-cased by MakeSearchText. It starts
        /// null, so the first SetMatchString("") call sees a change and fills the available-columns
        /// list.
        /// </summary>
        private string matchString;

        private const string FILTER_HELP =
            "Enter the search condition and hit enter or press [Set]." +
            " For multiple string conditions" +
            " separate them with , to match any word; && to match all words.";
        /// <summary>
        /// The member order must follow the tab pages (events, columns, filters), because the
        /// values are cast straight to and from tabControl1.SelectedIndex.
        /// </summary>
        public enum Tab
        {
            events, columns, filters
        }

        /// <summary>
        /// Builds the controls first, then fills them; passing null to OnChangeColumnSelection
        /// blanks the filter editor. When the filter tab is the starting tab, it is filled here
        /// directly instead of waiting for a tab switch.
        /// </summary>
        public ProfileConfigurationForm(string name, ProfilerEventsConfiguration[] events, ProfilerColumnConfiguration[] columns, Tab initialTab)
        {
            InitializeComponent();
            this.ConfigName = name;
            this.columns = columns;
            InitialiseControls(name, this.columns, events);
            OnChangeColumnSelection(null);
            tabControl1.SelectedIndex = (int)initialTab;
            if (initialTab == Tab.filters)
            {
                InitialiseFilterControls();
            }
        }

        public string ConfigName { get; set; }

        /// <summary>
        /// Copies the selected-events list, in display order, into a new array each time it is
        /// read; any item that is not a ProfilerEventsConfiguration becomes null.
        /// </summary>
        public ProfilerEventsConfiguration[] SelectedEvents
        {
            get
            {
                ProfilerEventsConfiguration[] selected =
                    new ProfilerEventsConfiguration[listSelectedEvents.Items.Count];
                int i = 0;
                foreach (Object o in listSelectedEvents.Items)
                {
                    selected[i++] = o as ProfilerEventsConfiguration;
                }

                return selected;
            }
        }

        /// <summary>
        /// Same copy as SelectedEvents. The returned objects are the ones the filter tab edits, so
        /// their Filter strings hold any filters set in the dialog.
        /// </summary>
        public ProfilerColumnConfiguration[] SelectedColumns
        {
            get
            {
                ProfilerColumnConfiguration[] selected = new ProfilerColumnConfiguration[listSelectedColumns.Items.Count];
                int i = 0;
                foreach (Object o in listSelectedColumns.Items)
                {
                    selected[i++] = o as ProfilerColumnConfiguration;
                }

                return selected;
            }
        }
        /// <summary>
        /// An empty or null name shows "Default" and disables the box, which also stops ValidatesOk
        /// from renaming; a name starting with "Preset" shows the red hint. Categories are gathered
        /// from the global event config, and selecting index 0 raises the combo's change event,
        /// which fills the available-events list.
        /// </summary>
        private void InitialiseControls(string name, ProfilerColumnConfiguration[] columns, ProfilerEventsConfiguration[] events)
        {
            if (String.IsNullOrEmpty(name))
            {
                textConfigName.Text = "Default";
                textConfigName.Enabled = false;
            }
            else
            {
                textConfigName.Text = name;
                if (name.IndexOf("Preset") == 0)
                {
                    lblNameHint.Visible = true;
                }
            }
            //
            // Restore help text that is erased by VS Forms Designer.
            // 
            lblFilterHelp.Text = FILTER_HELP;

            //
            // Load events from config.
            //
            Dictionary<String, bool> seenItem = new Dictionary<String, bool>();
            foreach (ProfilerEventsConfiguration config in ProfilerConfiguration.EventConfig)
            {
                #region populate the category list
                // The dictionary keeps only the first occurrence of each category, so the combo
                // lists every category once, in config order.
                if (!seenItem.ContainsKey(config.CategoryName))
                {
                    comboEventCategory.Items.Add(config.CategoryName);
                    seenItem.Add(config.CategoryName, true);
                }
                #endregion
            }

            comboEventCategory.SelectedIndex = 0;

            if (events != null)
            {
                foreach (ProfilerEventsConfiguration e in events)
                {
                    listSelectedEvents.Items.Add(e);
                }
            }

            //
            // Load columns from config.
            //

            SetMatchString("");

            if (columns != null)
            {
                foreach (ProfilerColumnConfiguration c in columns)
                {
                    listSelectedColumns.Items.Add(c);
                }
            }
        }
        /// <summary>
        /// Rebuilds the filter tab from the current selected columns each time it is shown, so
        /// columns added or removed on the Columns tab appear here. The first column that already
        /// has a filter is selected; otherwise the first column, or nothing if the list is empty.
        /// Each selection change runs OnFilterComboChanged through the list's event, which loads
        /// that column into the editor.
        /// </summary>
        private void InitialiseFilterControls()
        {
            listFilterColumns.Items.Clear();
            foreach (Object o in listSelectedColumns.Items)
            {
                listFilterColumns.Items.Add(o);
                // Once an item is selected, later columns with filters are no longer considered.
                if (listFilterColumns.SelectedItem == null)
                {
                    ProfilerColumnConfiguration conf = o as ProfilerColumnConfiguration;
                    if (!String.IsNullOrEmpty(conf.Filter))
                    {
                        listFilterColumns.SelectedItem = o;
                    }
                }
            }

            if (listFilterColumns.SelectedItem == null)
            {
                listFilterColumns.SelectedIndex = (listFilterColumns.Items.Count == 0) ? -1 : 0;
            }

            UpdateFilterDisplay(listFilterColumns, textFilter);
        }

        #region event handlers.

        /// <summary>
        /// Refreshing on every switch to the filter tab keeps it in step with edits made on the
        /// other tabs.
        /// </summary>
        private void TabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedIndex == (int)Tab.filters)
            {
                InitialiseFilterControls();
            }
        }

        /// <summary>
        /// ValidatesOk shows its own message on failure, and the dialog then stays open.
        /// </summary>
        private void BtnOk_Click(object sender, EventArgs e)
        {
            if (ValidatesOk())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void BtnAddEvent_Click(object sender, EventArgs e)
        {
            OnAdd(listEvents, listSelectedEvents);
        }
        private void BtnDeleteEvent_Click(object sender, EventArgs e)
        {
            OnDelete(listSelectedEvents);
        }
        private void BtnClearEvents_Click(object sender, EventArgs e)
        {
            OnClear(listSelectedEvents);
        }

        private void BtnAddColumn_Click(object sender, EventArgs e)
        {
            OnAddColumn();
        }
        /// <summary>
        /// Nothing happens when no selected column is chosen.
        /// </summary>
        private void BtnDeleteColumn_Click(object sender, EventArgs e)
        {
            ProfilerColumnConfiguration colConfig = listSelectedColumns.SelectedItem as ProfilerColumnConfiguration;
            if (colConfig == null)
            {
                return;
            }

            OnDeleteColumn(listSelectedColumns);
        }
        private void BtnColumnUp_Click(object sender, EventArgs e)
        {
            // -1 moves the selected column one place up, 1 one place down.
            OnMoveColumn(-1);
        }
        private void BtnColumnDown_Click(object sender, EventArgs e)
        {
            OnMoveColumn(1);
        }
        private void BtnColumnsClear_Click(object sender, EventArgs e)
        {
            OnClear(listSelectedColumns);
        }

        private void BtnClearAllFilters_Click(object sender, EventArgs e)
        {
            OnClearAllFilters();
        }
        private void BtnClearFilter_Click(object sender, EventArgs e)
        {
            OnClearFilter();
        }
        private void BtnFilter_Click(object sender, EventArgs e)
        {
            AddFilter();
        }

        /// <summary>
        /// Wired to both SelectedIndexChanged and TextChanged, so typing in the category box also
        /// refilters the events.
        /// </summary>
        private void ComboEventCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnCategorySelectionChanged();
        }
        private void ListEvents_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OnAdd(listEvents, listSelectedEvents);
        }
        /// <summary>
        /// Shows the chosen column's description in the help label, or clears the label when
        /// nothing is selected.
        /// </summary>
        private void ListColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox lbx = sender as ListBox;

            ProfilerColumnConfiguration col = lbx.SelectedItem as ProfilerColumnConfiguration;
            lblHelp.Text = col == null ? "" : col.Description;
        }
        /// <summary>
        /// Picking a selected column loads its stored filter into the filter editor controls.
        /// </summary>
        private void ListSelectedColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox lbx = sender as ListBox;

            ProfilerColumnConfiguration col = lbx.SelectedItem as ProfilerColumnConfiguration;
            OnChangeColumnSelection(col);
        }
        private void ListColumns_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OnAddColumn();
        }

        private void ListFilterColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnFilterComboChanged();
        }


        #endregion


        /// <summary>
        /// While the value box has focus, Enter presses Set instead of OK, which applies the
        /// filter.
        /// </summary>
        private void TextRHS_Enter(object sender, EventArgs e)
        {
            AcceptButton = btnAddFilter;
        }

        private void TextRHS_Leave(object sender, EventArgs e)
        {
            AcceptButton = null;
        }

        #region controller

        /// <summary>
        /// Both lists must be non-empty; when both are empty, only the column message is shown,
        /// because it is assigned second. The name is copied only when there is no error and the
        /// box is enabled. On the filter tab, an edit still in the editor is applied if its
        /// operator or value differs from the column's stored filter, even when validation fails,
        /// so the edit survives until the user presses OK again. Returns true only when no message
        /// was set.
        /// </summary>
        private bool ValidatesOk()
        {
            string err = "";
            if (SelectedEvents.GetLength(0) == 0)
            {
                err = "Please select at least one event to include in the trace\n" +
                    "Recommended: TSQL:SQL:BatchCompleted.";
            }

            if (SelectedColumns.GetLength(0) == 0)
            {
                err = "Please select at least one column to include in the trace report.\n" +
                    "Recommended: TextData, EventClass or LoginName.";
            }

            if (err.Length > 0)
            {
                MessageBox.Show(err, "Error in configuration", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else if(textConfigName.Enabled && !String.IsNullOrEmpty(textConfigName.Text))
            {
                //
                // Apply the new name, but only if there are no errors here.
                //
                this.ConfigName = textConfigName.Text;
            }

            if (tabControl1.SelectedIndex == (int)Tab.filters)
            {
                ProfileFilter newFilter = MakeFilterFromControls();
                ProfilerColumnConfiguration conf = listFilterColumns.SelectedItem as ProfilerColumnConfiguration;
                if (conf != null)
                {
                    ProfileFilter currentFilter = new ProfileFilter();
                    ProfileFilter.TryParse(conf.Filter, out currentFilter);
                    // The compare is skipped when there is neither a stored filter nor a typed
                    // value, so an untouched column does not get an empty filter.
                    if (!String.IsNullOrEmpty(conf.Filter) || !String.IsNullOrEmpty(newFilter.Rhs))
                    {
                        if (currentFilter.Rhs != newFilter.Rhs || currentFilter.Operator != newFilter.Operator)
                        {
                            AddFilter();
                        }
                    }
                }
            }

            return (err.Length == 0);
        }

        /// <summary>
        /// Copies rather than moves: the source keeps the item, and the same object goes into the
        /// destination and is left selected there. Returns the added item, or null when nothing is
        /// selected or the item is already present.
        /// </summary>
        private object OnAdd(ListBox src, ListBox dst)
        {
            Object o = src.SelectedItem;
            if (o == null)
            {
                return null;
            }

            if (dst.Items.Contains(o))
            {
                //
                // Don't add dupes.
                //
                return null;
            }

            dst.Items.Add(o);
            dst.SelectedItem = o;
            return o;
        }
        /// <summary>
        /// After removal the same index stays selected, which is now the following item; if the
        /// removed item was last, nothing is selected. For example, deleting index 2 of 3 items
        /// leaves 2 items, index 2 is out of range and the selection becomes -1, while deleting
        /// index 0 selects the new item 0.
        /// </summary>
        private void OnDelete(ListBox src)
        {
            Object o = src.SelectedItem;
            if (o == null)
            {
                return;
            }

            int selectedIndex = src.SelectedIndex;
            src.Items.Remove(o);
            src.SelectedIndex = (src.Items.Count == 0) ? -1 : ((selectedIndex >= src.Items.Count) ? -1 : selectedIndex);
        }
        private void OnClear(ListBox src)
        {
            src.Items.Clear();
        }

        /// <summary>
        /// Uses the combo text rather than the selected item, so a partly typed category works.
        /// Matching is a case-insensitive substring test on each event's ToString: "tsql" becomes
        /// "TSQL" and keeps every event whose string contains it, and empty text keeps all events.
        /// </summary>
        private void OnCategorySelectionChanged()
        {
            string seekCategory = comboEventCategory.Text.ToUpper();
            listEvents.Items.Clear();

            foreach (ProfilerEventsConfiguration gp in ProfilerConfiguration.EventConfig)
            {
                if (EventMatches(gp, seekCategory))
                {
                    listEvents.Items.Add(gp);
                }
            }
        }
        private bool EventMatches(ProfilerEventsConfiguration evt, string seek)
        {
            if (evt.ToString().ToUpper().IndexOf(seek) != -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks that the selection is a column before handing off to OnAdd, which also rejects
        /// duplicates.
        /// </summary>
        private void OnAddColumn()
        {
            ProfilerColumnConfiguration col = listColumns.SelectedItem as ProfilerColumnConfiguration;
            if (col == null)
            {
                return;
            }

            OnAdd(listColumns, listSelectedColumns);
        }
        private void OnDeleteColumn(ListBox listSelectedColumns)
        {
            OnDelete(listSelectedColumns);
        }
        /// <summary>
        /// The first row cannot move up and the last cannot move down. The item is removed and
        /// reinserted at currentIndex + dir: with five rows, moving index 2 down removes it,
        /// leaving four rows, inserts it at 3, which is still a valid insert position, and then
        /// selects 3.
        /// </summary>
        private void OnMoveColumn(int dir)
        {
            ProfilerColumnConfiguration col = listSelectedColumns.SelectedItem as ProfilerColumnConfiguration;
            if (col == null)
                return;

            int currentIndex = listSelectedColumns.SelectedIndex;
            if (currentIndex == 0 && dir == -1)
                return;
            if (currentIndex == listSelectedColumns.Items.Count - 1 && dir == 1)
                return;

            listSelectedColumns.Items.Remove(col);
            listSelectedColumns.Items.Insert(currentIndex + dir, col);
            listSelectedColumns.SelectedIndex = currentIndex + dir;
        }


        /// <summary>
        /// Writes the editor's filter as a string into the column object itself. Because that
        /// object is shared with the selected-columns list, SelectedColumns returns the change.
        /// </summary>
        private void AddFilter()
        {
            ProfilerColumnConfiguration col = listFilterColumns.SelectedItem as ProfilerColumnConfiguration;
            if (col == null)
            {
                return;
            }
            ProfileFilter filter = MakeFilterFromControls();
            col.Filter = filter.ToString();
            UpdateFilterDisplay(listFilterColumns, textFilter);
        }
        /// <summary>
        /// Returns an empty ProfileFilter when no column is selected; otherwise it takes the column
        /// id, the typed value as entered, and the operator parsed back from the chosen combo text.
        /// </summary>
        private ProfileFilter MakeFilterFromControls()
        {
            ProfileFilter filter = new ProfileFilter();
            ProfilerColumnConfiguration col = listFilterColumns.SelectedItem as ProfilerColumnConfiguration;
            if (col != null)
            {
                filter.ColumnId = col.Id;
                filter.Rhs = textRHS.Text;
                ProfileFilter.Op op;
                ProfileFilter.TryParse(comboCondition.SelectedItem.ToString(), out op);
                filter.Operator = op;

            }
            return filter;


        }

        /// <summary>
        /// Blanks only the selected column's filter, then resets the editor and rebuilds the
        /// summary text.
        /// </summary>
        private void OnClearFilter()
        {
            ProfilerColumnConfiguration col = listFilterColumns.SelectedItem as ProfilerColumnConfiguration;
            if (col == null)
            {
                return;
            }

            col.Filter = "";
            SetFilterControls(col, false);
            UpdateFilterDisplay(listFilterColumns, textFilter);
        }
        /// <summary>
        /// Clears the Filter of every column listed on the filter tab, which are the same objects
        /// as the selected columns.
        /// </summary>
        private void OnClearAllFilters()
        {
            foreach (Object o in listFilterColumns.Items)
            {
                ProfilerColumnConfiguration pc = o as ProfilerColumnConfiguration;
                pc.Filter = "";
            }

            UpdateFilterDisplay(listFilterColumns, textFilter);
            listFilterColumns.SelectedIndex = (listFilterColumns.Items.Count == 0) ? -1 : 0;
            // The index may not change, so the editor is refilled here from the cleared column.
            OnFilterComboChanged();
        }
        /// <summary>
        /// Rebuilds the summary from scratch, with one "Title operator value" term per column
        /// joined by " AND ". Columns with no filter, or with a string that does not parse, are
        /// skipped, so two filtered columns A and B give "A op1 v1 AND B op2 v2".
        /// </summary>
        private void UpdateFilterDisplay(ListBox lb, TextBox tb)
        {
            tb.Text = "";
            bool first = true;
            foreach (Object o in lb.Items)
            {
                ProfilerColumnConfiguration col = o as ProfilerColumnConfiguration;
                if (col == null || String.IsNullOrEmpty(col.Filter))
                {
                    continue;
                }

                ProfileFilter filter;
                if (!ProfileFilter.TryParse(col.Filter, out filter))
                {
                    continue;
                }

                if (first)
                {
                    first = false;
                }
                else
                {
                    tb.Text += " AND ";
                }

                tb.Text += col.Title + " " + filter.OperatorName + " " + filter.Rhs;
            }
        }
        /// <summary>
        /// Runs on each filter-list selection change; it loads the newly chosen column into the
        /// editor, or blanks the editor when none is chosen.
        /// </summary>
        private void OnFilterComboChanged()
        {
            ProfilerColumnConfiguration col = listFilterColumns.SelectedItem as ProfilerColumnConfiguration;
            SetFilterControls(col, false);
        }

        private void OnChangeColumnSelection(ProfilerColumnConfiguration column)
        {
            SetFilterControls(column, true);
        }
        /// <summary>
        /// Refills the operator list for the column's type: "S" gets like, not like, equal and not
        /// equal, and any other type gets greater-or-equal, less-or-equal, equal and not equal.
        /// Index 0 is chosen first, then replaced by the item whose text equals the stored filter's
        /// operator name, if there is one. A null column clears the label and value and leaves the
        /// operator list empty.
        /// </summary>
        private void SetFilterControls(ProfilerColumnConfiguration column, bool resetComboIndex)
        {
            comboCondition.Items.Clear();

            if (column == null)
            {
                lblSelected.Text = "";
                textRHS.Text = "";
                return;
            }

            lblSelected.Text = column.Title;

            ProfileFilter filter;
            bool filterExists = ProfileFilter.TryParse(column.Filter, out filter);
            textRHS.Text = (filterExists) ? filter.Rhs : "";

            switch (column.Type)
            {
                case "S":
                    comboCondition.Items.Add(ProfileFilter.GetOpCode(ProfileFilter.Op.like, false));
                    comboCondition.Items.Add(ProfileFilter.GetOpCode(ProfileFilter.Op.notlike, false));
                    comboCondition.Items.Add(ProfileFilter.GetOpCode(ProfileFilter.Op.eq, false));
                    comboCondition.Items.Add(ProfileFilter.GetOpCode(ProfileFilter.Op.noteq, false));
                    break;
                default:
                    comboCondition.Items.Add(ProfileFilter.GetOpCode(ProfileFilter.Op.gteq, false));
                    comboCondition.Items.Add(ProfileFilter.GetOpCode(ProfileFilter.Op.lteq, false));
                    comboCondition.Items.Add(ProfileFilter.GetOpCode(ProfileFilter.Op.eq, false));
                    comboCondition.Items.Add(ProfileFilter.GetOpCode(ProfileFilter.Op.noteq, false));
                    break;
            }

            comboCondition.SelectedIndex = 0;
            if (filterExists)
            {
                int n = 0;
                foreach (Object o in comboCondition.Items)
                {
                    if (o.ToString() == filter.OperatorName)
                    {
                        comboCondition.SelectedIndex = n;
                        break;
                    }
                    ++n;
                }
            }
        }
        #endregion

        #region general type-ahead.

        /// <summary>
        /// The raw new text is compared with the already normalised match, so a keystroke that
        /// normalisation removes, such as an underscore, still repopulates the list, with the same
        /// result.
        /// </summary>
        private void SetMatchString(string newMatch)
        {
            //
            // Someone alerted us to selection changes, but nothing actually changed.
            //

            if (newMatch.CompareTo(matchString) == 0)
                return;

            //
            // The match string has changed. It might have grown or shrunk.
            //
            matchString = MakeSearchText(newMatch);

            PopulateColumns(matchString);

        }
        /// <summary>
        /// Removes underscores, hyphens and spaces and upper-cases the rest, so "Login_Name" and
        /// "login name" both become "LOGINNAME"; Matches applies it to titles as well as to the
        /// typed text.
        /// </summary>
        private static string MakeSearchText(string source)
        {
            return source.Replace("_", "").Replace("-", "").Replace(" ", "").ToUpper();
        }
        /// <summary>
        /// An empty pattern matches every title; otherwise the normalised title must contain the
        /// pattern anywhere, not only at its start.
        /// </summary>
        private bool Matches(string target, string pattern)
        {

            if (pattern.Length == 0)
            {
                //
                // When there is no type-ahead then everything matches.
                //
                return true;
            }

            if (MakeSearchText(target).IndexOf(pattern) >= 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// While a match is active the list is shown red and sorted; with no match it shows the
        /// config order in the normal colour. The previous selection is kept when it still passes
        /// the match; otherwise the first item is selected, or nothing.
        /// </summary>
        private void PopulateColumns(string strMatch)
        {
            Object thisItem = listColumns.SelectedItem;
            listColumns.Items.Clear();

            if (strMatch.Length > 0)
            {
                listColumns.ForeColor = Color.Red;
                listColumns.Sorted = true;
            }
            else
            {
                listColumns.ForeColor = SystemColors.WindowText;
                listColumns.Sorted = false;
            }

            foreach (ProfilerColumnConfiguration col in ProfilerConfiguration.ColumnConfig)
            {
                string buf = col.Title;

                if (this.Matches(buf, strMatch))
                {
                    listColumns.Items.Add(col);
                }
            }

            // try to get back to the item selected before.

            if (thisItem != null && listColumns.Items.Contains(thisItem))
            {
                listColumns.SelectedItem = thisItem;
            }
            else
            {
                listColumns.SelectedIndex = (listColumns.Items.Count == 0) ? -1 : 0;
            }
        }
        /// <summary>
        /// Letters, digits and underscore extend the match, Backspace drops its last character,
        /// Escape clears it, and Space adds the selected column and then clears it. Marking a key
        /// handled stops the list box's own key handling for it.
        /// </summary>
        private void ListColumns_KeyPress(Object sender, KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            int matchLen;

            if (
                (c >= '0' && c <= '9')
                || (c >= 'A' && c <= 'Z')
                || (c >= 'a' && c <= 'z')
                || c == '_'
                )
            {
                SetMatchString(matchString + c);
                e.Handled = true;
                return;
            }

            //
            // Backspace
            //
            if (c == 8)
            {
                matchLen = matchString.Length;
                // With an empty match, Backspace is left unhandled and falls through to the later
                // checks, none of which match it.
                if (matchLen > 0)
                {
                    SetMatchString(matchString.Substring(0, matchLen - 1));
                    e.Handled = true;
                    return;
                }
            }

            //
            // ESC
            // 
            if (c == 27)
            {
                SetMatchString("");
                e.Handled = true;
                return;
            }

            //
            // Space
            //

            if (c == ' ')
            {
                OnAddColumn();
                SetMatchString("");
                e.Handled = true;
                return;
            }
        }

        #endregion

    }
}
