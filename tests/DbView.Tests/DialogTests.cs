/*
 * Tests single dialogs, and the helpers behind them, without the main window. Each dialog is built
 * around a small ViewDefinition or a Model and driven with DialogDriver.Run; the object it edits
 * is checked afterwards. PeopleView supplies a view configured from a three-column table (id,
 * name, town). Condition.FormatRhs, range validation and entry binding are called directly, since
 * they decide the SQL text and the values the dialogs accept.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Xunit;
using static DbView.Tests.DialogDriver;

namespace DbView.Tests
{
    public class DialogTests
    {
        static ViewDefinition PeopleView()
        {
            DataTable dt = new DataTable("people");
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("town", typeof(string));
            ViewDefinition view = new ViewDefinition();
            view.ConfigureFromTable(dt);
            return view;
        }

        [Fact]
        public void SourceWindowShowsTheTextWithTheSearchTermHighlighted()
        {
            // The third argument is the search term; matching ignores case, as both select and
            // SELECT appear in the text.
            using (SourceForm2 form = new SourceForm2("proc1", "select 1\nSELECT 2", "select"))
            {
                form.Show();
                RichTextBox text = Get<RichTextBox>(form, "textSource");
                Assert.Equal("Source of proc1", form.Text);
                Assert.Equal("select 1\nSELECT 2", text.Text);
                // "select 1" and its newline take 9 characters, so SELECT starts at offset 9;
                // offset 7 is the 1, which lies outside any match.
                text.Select(9, 6);
                Assert.Equal(Color.Red, text.SelectionColor);
                text.Select(7, 1);
                Assert.NotEqual(Color.Red, text.SelectionColor);
            }
        }

        [Fact]
        public void EditingAViewChangesItsFieldsClausesNameAndPermanence()
        {
            ViewDefinition view = PeopleView();
            using (ViewEditForm form = new ViewEditForm(view, new Model()))
            {
                DialogResult result = Run(form, () =>
                {
                    Get<TextBox>(form, "textName").Text = "By name";
                    Get<CheckBox>(form, "checkPermanent").Checked = true;
                    // Item 2 is town, so the displayed fields keep id and name.
                    Get<CheckedListBox>(form, "listDisplay").SetItemChecked(2, false);
                    CheckedListBox sort = Get<CheckedListBox>(form, "listSort");
                    // Sort item 1 is name; selecting it as well makes checkDescending apply to it,
                    // stored as the order D.
                    sort.SetItemChecked(1, true);
                    sort.SelectedIndex = 1;
                    Get<CheckBox>(form, "checkDescending").Checked = true;
                    // Unchecking search item 0, id, leaves name and town searchable.
                    Get<CheckedListBox>(form, "listSearch").SetItemChecked(0, false);
                    Get<TextBox>(form, "textFilter").Text = "[id] > 5";
                    Get<TextBox>(form, "textExtra").Text = "town is not null";
                    Get<Button>(form, "btnOk").PerformClick();
                });
                Assert.Equal(DialogResult.OK, result);
            }
            Assert.Equal("By name", view.Name);
            Assert.True(view.IsPermanent);
            Assert.Equal(new[] { "id", "name" }, view.DisplayFields.Select(f => f.Name));
            Assert.Equal(new[] { "name" }, view.SortFields.Select(f => f.Name));
            Assert.Equal("D", view.SortFields[0].Ord);
            Assert.Equal(new[] { "name", "town" }, view.SearchFields.Select(f => f.Name));
            Assert.Equal("[id] > 5", view.FilterClause);
            Assert.Equal("town is not null", view.ExtraClause);
        }

        [Fact]
        public void FilterByAValueThenAndAConditionOnAnotherField()
        {
            ViewDefinition view = PeopleView();
            using (ViewFilterForm form = new ViewFilterForm(view, "name", "O'Brien"))
            {
                Assert.Equal(DialogResult.OK, Run(form, () => Get<Button>(form, "btnOk").PerformClick()));
            }
            // The text value is quoted, and its apostrophe is doubled.
            Assert.Equal("[name] = 'O''Brien'", view.FilterClause);

            // A second filter is combined with the first: the old clause is wrapped in parentheses
            // and joined to the new one with and.
            using (ViewFilterForm form = new ViewFilterForm(view, "id", "10 and 20"))
            {
                Run(form, () =>
                {
                    // The combo's index is set from the Condition.op value, so its items follow
                    // that enum's order.
                    Get<ComboBox>(form, "comboCondition").SelectedIndex = (int)Condition.op.Between;
                    Get<Button>(form, "btnOk").PerformClick();
                });
            }
            Assert.Equal("([name] = 'O''Brien') and [id] between 10 and 20", view.FilterClause);
        }

        [Fact]
        public void ConditionsQuoteTextValuesAndLeaveNumbersBare()
        {
            SchemaField text = new SchemaField("name", "S");
            SchemaField number = new SchemaField("id", "I");
            // List values are split on commas, with spaces after commas dropped; text items are
            // quoted with apostrophes doubled, while numbers stay bare. Empty ignores the typed
            // value and gives NULL.
            Assert.Equal("('a','b''c')", new Condition(Condition.op.InList).FormatRhs("a,b'c", text));
            Assert.Equal("(1,2)", new Condition(Condition.op.NotInList).FormatRhs("1,2", number));
            Assert.Equal("('a','b')", new Condition(Condition.op.InList).FormatRhs("a, b", text));
            Assert.Equal("'%ab%'", new Condition(Condition.op.DoesNotContain).FormatRhs("ab", text));
            Assert.Equal("'ab%'", new Condition(Condition.op.StartsWith).FormatRhs("ab", text));
            Assert.Equal("NULL", new Condition(Condition.op.Empty).FormatRhs("x", text));
            Assert.Equal("5", new Condition(Condition.op.GreaterThan).FormatRhs("5", number));
        }

        [Fact]
        public void BetweenSplitsOnAndThenCommaThenASingleSpace()
        {
            Condition between = new Condition(Condition.op.Between);
            // the upper text bound is extended so values starting with it fall inside
            Assert.Equal("'A' and 'Cz'", between.FormatRhs("A AND C", new SchemaField("name", "S")));
            Assert.Equal("10 and 20", between.FormatRhs("10,20", new SchemaField("id", "I")));
            // Two spaces between the numbers still give exactly two bounds.
            Assert.Equal("1 and 2", between.FormatRhs("1  2", new SchemaField("id", "I")));
            // no single separator: the value stays as typed
            Assert.Equal("1 2 3", between.FormatRhs("1 2 3", new SchemaField("id", "I")));
        }

        [Fact]
        public void EntryFieldsRefuseValuesOutOfRangeOrThatTheirDataCannotHold()
        {
            // 9 lies outside the range 1 to 5, so Validate returns false.
            Assert.False(new SimpleEntry.RangeValidater<short>(1, 5).Validate((short)9));
            DataTable dt = new DataTable();
            dt.Columns.Add("code", typeof(string)).MaxLength = 2;
            DataRow row = dt.Rows.Add("ab");
            SimpleEntry.EntryBinding bind = new SimpleEntry.EntryBinding(new SimpleEntry.DataRowElement(row, 0),
                new SimpleEntry.TextEditControl(new TextBox { Text = "abc" }));
            // The column's MaxLength of 2 cannot hold the control's three-character text, so
            // copying from the control into the row throws an ArgumentException or a subclass of
            // it.
            Assert.ThrowsAny<ArgumentException>(() => bind.DataExchange(SimpleEntry.EntryBinding.BindingDirection.FromControl));
        }

        [Fact]
        public void SelectWithNoDriverChosenLeavesTheDialogOpen()
        {
            Model model = new Model();
            model.SetDriver(new SqliteDriver.SqliteDataSource());
            using (SelectDriverForm form = new SelectDriverForm(model))
            {
                bool open = false;
                DialogResult result = Run(form, () =>
                {
                    Get<ListBox>(form, "listDrivers").ClearSelected();
                    Get<Button>(form, "btnOk").PerformClick();
                    // With no driver selected, OK leaves DialogResult at None, so the dialog stays
                    // open; Cancel then closes it and lets Run return.
                    open = form.DialogResult == DialogResult.None;
                    Get<Button>(form, "btnCancel").PerformClick();
                });
                Assert.True(open);
                Assert.Equal(DialogResult.Cancel, result);
            }
        }

        [Fact]
        public void AboutShowsTheProgramsNameAndVersion()
        {
            using (AboutBox form = new AboutBox())
            {
                Assert.Equal(DialogResult.OK, Run(form, () => Get<Button>(form, "btnOk").PerformClick()));
                Assert.Equal("DbView", Get<Label>(form, "lblProduct").Text);
                // The label is built from the program assembly's own version.
                Assert.Equal("Version " + typeof(AboutBox).Assembly.GetName().Version, Get<Label>(form, "lblVersion").Text);
            }
        }
    }
}
