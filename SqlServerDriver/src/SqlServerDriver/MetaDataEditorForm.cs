/*
 * Lets the user edit one column's extended property text and saves it to the database. The
 * constructor stores the connection and current text, chooses the property name and shows the
 * column as schema.table.column in the label. Save & Close writes only when the text has changed:
 * UpdateInfo parses that label back into its three parts, builds a script and runs it. If saving
 * fails, the message is shown and the dialog stays open. Callers read the final text through
 * FieldInfo.
 */
using System;
using DbViewDriver;
using SimpleEntry;
using System.Text;

namespace SqlServerDriver {
  public partial class MetaDataEditorForm : System.Windows.Forms.Form {
    string currentConnection;
    string fieldInfo;
    string propertyName;

    public MetaDataEditorForm(string connStr, string table_name, string field_name, string propertyNameIn, string field_info_in) {
      InitializeComponent();
      currentConnection = connStr;
      fieldInfo = field_info_in;
      // A null or empty property name falls back to MS_Description.
      if(string.IsNullOrEmpty(propertyNameIn)) {
        propertyName = "MS_Description";
      } else {
        propertyName = propertyNameIn;
      }

      // UpdateInfo later splits the label into three dot-separated parts, so a table without a
      // schema gets dbo; table "Orders" with field "Id" shows "dbo.Orders.Id".
      if(table_name.IndexOf(".") == -1) {
        table_name = "dbo." + table_name;
      }
      labelField.Text = string.Format("{0}.{1}", table_name, field_name);
      textInfo.Text = fieldInfo;
    }

    public string FieldInfo { get { return fieldInfo; } }

    bool UpdateInfo() {
      var saved = false;
      var message = "";
      try {
        // The first two groups are lazy and surrounding whitespace is trimmed, so "dbo.Orders.Id"
        // yields dbo, Orders and Id; without a match nothing is executed and saved stays false.
        var sr = new SimpleRegex(@"^\s*(.*?)\.\s*(.*?)\.(.*?)\s*$");
        if (sr.MatchText(labelField.Text)) {
          var schema = sr[1];
          var table = sr[2];
          var column = sr[3];
          var sb = new StringBuilder();
          ExtendedPropertyScripting.ScriptAddTableColumnProperty(sb, schema, table, column, propertyName, fieldInfo);
          var script = ExtendedPropertyScripting.MakeScript(sb, ExtendedPropertyScripting.ScriptOption.addColumn);
          // Success is reported through saved; the returned text is what the message box shows on
          // failure.
          message = Helper.GenericExecute(currentConnection, script, out saved);
        }
      } catch (SystemException ex) {
        message = ex.Message;
      }
      if (!saved) {
        System.Windows.Forms.MessageBox.Show(this, message, Text);
      }
      return saved;
    }

    void BtnClose_Click(object sender, EventArgs e) {
      var temp = textInfo.Text;
      // Unchanged text closes with OK without touching the database.
      if (temp.CompareTo(fieldInfo) != 0) {
        var old = fieldInfo;
        fieldInfo = temp;
        if (!UpdateInfo()) {
          // Not saved: the dialog stays open and FieldInfo keeps the old text.
          fieldInfo = old;
          return;
        }
      }
      DialogResult = System.Windows.Forms.DialogResult.OK;
    }

    void BtnCancel_Click(object sender, EventArgs e) {
      DialogResult = System.Windows.Forms.DialogResult.Cancel;
    }
  }
}
