/*
 * Collects a source-search request through a modal dialog. SearchSourceParams holds the search
 * text, the chosen target and the targets the caller allows. SearchSourceForm reads that object
 * once in its constructor: it fills the text box, enables only the allowed radio buttons and
 * checks a starting one. On OK it writes the text and the checked target back into the same
 * instance, so the caller reads its results from the object it passed in once the dialog closes
 * with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace DbView
{
    public class SearchSourceParams
    {
        /// <summary>
        /// Targets are plain ordinal values 0 to 6, not bit flags. All is the bitwise OR 1|2|3|4|5,
        /// which works out to 7, so it stays distinct from every other member.
        /// </summary>
        public enum SearchTarget
        {
            Undetermined = 0,
            Views = 1,
            Procs = 2,
            Funcs = 3,
            Tables = 4,
            Calcs = 5,
            JobSteps = 6,
            All = Views | Procs | Funcs | Tables | Calcs
        }


        SearchTarget  m_Target ;
        /// <summary>
        /// Targets the caller allows; the form enables the radio button for each target found here,
        /// and JobSteps has no button.
        /// </summary>
        SearchTarget[] m_Supported;

        string m_SearchText = "" ;

        public SearchSourceParams(SearchTarget initialTarget, string searchText, SearchTarget[] SupportedSearches)
        {
            m_Target = initialTarget;
            m_SearchText = searchText;
            m_Supported = SupportedSearches;
        }
        public SearchTarget Target
        {
            set { m_Target = value; }
            get { return m_Target; }
        }

        public string SearchText
        {
            set { m_SearchText = value; }
            get { return m_SearchText; }
        }

        /// <summary>
        /// Scans the supported array for an equal value, so All matches only when All itself is
        /// listed, not when each of its parts is. The array must not be null, since foreach over
        /// null throws.
        /// </summary>
        public bool SupportsSearchTarget( SearchTarget target )
        {
            foreach ( SearchTarget t in m_Supported )
            {
                if ( t == target )
                    return true;
            }
            return false;
        }
    }


    public class SearchSourceForm : Form
    {
        SearchSourceParams m_Params ;

        private Button btnOk;
        private Button btnCancel;
        private Label label1;
        private TextBox textSearch;
        private RadioButton radioViews;
        private RadioButton radioProcs;
        private RadioButton radioFuncs;
        private GroupBox groupBox1;
        private RadioButton radioTables;
        private RadioButton radioCalcs;
        private RadioButton radioAll;
        private Panel panel1;
        private Label label2;
        private System.ComponentModel.Container components = null;

        public SearchSourceForm( SearchSourceParams initialValues )
        {
            InitializeComponent();

            m_Params = initialValues;

            textSearch.Text = m_Params.SearchText;
            textSearch.SelectAll();

            radioViews.Enabled = initialValues.SupportsSearchTarget( SearchSourceParams.SearchTarget.Views );
            radioProcs.Enabled = initialValues.SupportsSearchTarget( SearchSourceParams.SearchTarget.Procs );
            radioFuncs.Enabled = initialValues.SupportsSearchTarget( SearchSourceParams.SearchTarget.Funcs );
            radioTables.Enabled = initialValues.SupportsSearchTarget( SearchSourceParams.SearchTarget.Tables );
            radioCalcs.Enabled = initialValues.SupportsSearchTarget( SearchSourceParams.SearchTarget.Calcs );
            radioAll.Enabled = initialValues.SupportsSearchTarget( SearchSourceParams.SearchTarget.All );

            // Tables is the fallback when the requested target's button is disabled or the target
            // has no button. Undetermined prefers Procedures when that button is enabled. Because
            // Target holds one value, at most one of the checks below can match.
            RadioButton defaultButton = radioTables;

            if ( m_Params.Target == SearchSourceParams.SearchTarget.Views && radioViews.Enabled )
                defaultButton = radioViews;
            if ( m_Params.Target == SearchSourceParams.SearchTarget.Procs && radioProcs.Enabled )
                defaultButton = radioProcs;
            if ( m_Params.Target == SearchSourceParams.SearchTarget.Funcs && radioFuncs.Enabled )
                defaultButton = radioFuncs;
            if ( m_Params.Target == SearchSourceParams.SearchTarget.Tables && radioTables.Enabled )
                defaultButton = radioTables;
            if ( m_Params.Target == SearchSourceParams.SearchTarget.Calcs && radioCalcs.Enabled )
                defaultButton = radioCalcs;
            if ( m_Params.Target == SearchSourceParams.SearchTarget.All  && radioAll.Enabled )
                defaultButton = radioAll;
            if ( m_Params.Target == SearchSourceParams.SearchTarget.Undetermined && radioProcs.Enabled )
                defaultButton = radioProcs;

            defaultButton.Checked = true;

        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( SearchSourceForm ) );
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.label1 = new Label();
            this.textSearch = new TextBox();
            this.radioViews = new RadioButton();
            this.radioProcs = new RadioButton();
            this.radioFuncs = new RadioButton();
            this.groupBox1 = new GroupBox();
            this.radioAll = new RadioButton();
            this.radioCalcs = new RadioButton();
            this.radioTables = new RadioButton();
            this.panel1 = new Panel();
            this.label2 = new Label();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // btnOk
            //
            this.btnOk.Location = new Point( 376, 61 );
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size( 75, 23 );
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new EventHandler( this.btnOk_Click );
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point( 376, 91 );
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size( 75, 23 );
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Click += new EventHandler( this.btnCancel_Click );
            //
            // label1
            //
            this.label1.Location = new Point( 17, 66 );
            this.label1.Name = "label1";
            this.label1.Size = new Size( 72, 16 );
            this.label1.TabIndex = 0;
            this.label1.Text = "&Search for:";
            //
            // textSearch
            //
            this.textSearch.Location = new Point( 81, 64 );
            this.textSearch.Name = "textSearch";
            this.textSearch.Size = new Size( 241, 20 );
            this.textSearch.TabIndex = 1;
            //
            // radioViews
            //
            this.radioViews.AutoSize = true;
            this.radioViews.Location = new Point( 17, 42 );
            this.radioViews.Name = "radioViews";
            this.radioViews.Size = new Size( 53, 17 );
            this.radioViews.TabIndex = 1;
            this.radioViews.TabStop = true;
            this.radioViews.Text = "&Views";
            this.radioViews.UseVisualStyleBackColor = true;
            //
            // radioProcs
            //
            this.radioProcs.AutoSize = true;
            this.radioProcs.Location = new Point( 17, 65 );
            this.radioProcs.Name = "radioProcs";
            this.radioProcs.Size = new Size( 79, 17 );
            this.radioProcs.TabIndex = 2;
            this.radioProcs.TabStop = true;
            this.radioProcs.Text = "&Procedures";
            this.radioProcs.UseVisualStyleBackColor = true;
            //
            // radioFuncs
            //
            this.radioFuncs.AutoSize = true;
            this.radioFuncs.Location = new Point( 17, 88 );
            this.radioFuncs.Name = "radioFuncs";
            this.radioFuncs.Size = new Size( 71, 17 );
            this.radioFuncs.TabIndex = 3;
            this.radioFuncs.TabStop = true;
            this.radioFuncs.Text = "&Functions";
            this.radioFuncs.UseVisualStyleBackColor = true;
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add( this.radioAll );
            this.groupBox1.Controls.Add( this.radioCalcs );
            this.groupBox1.Controls.Add( this.radioTables );
            this.groupBox1.Controls.Add( this.radioFuncs );
            this.groupBox1.Controls.Add( this.radioViews );
            this.groupBox1.Controls.Add( this.radioProcs );
            this.groupBox1.Location = new Point( 81, 90 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size( 241, 164 );
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Search the source of:";
            //
            // radioAll
            //
            this.radioAll.AutoSize = true;
            this.radioAll.Location = new Point( 17, 134 );
            this.radioAll.Name = "radioAll";
            this.radioAll.Size = new Size( 73, 17 );
            this.radioAll.TabIndex = 5;
            this.radioAll.TabStop = true;
            this.radioAll.Text = "&All Source";
            this.radioAll.UseVisualStyleBackColor = true;
            //
            // radioCalcs
            //
            this.radioCalcs.AutoSize = true;
            this.radioCalcs.Location = new Point( 17, 111 );
            this.radioCalcs.Name = "radioCalcs";
            this.radioCalcs.Size = new Size( 105, 17 );
            this.radioCalcs.TabIndex = 4;
            this.radioCalcs.TabStop = true;
            this.radioCalcs.Text = "&Calculated Fields";
            this.radioCalcs.UseVisualStyleBackColor = true;
            //
            // radioTables
            //
            this.radioTables.AutoSize = true;
            this.radioTables.Location = new Point( 17, 19 );
            this.radioTables.Name = "radioTables";
            this.radioTables.Size = new Size( 57, 17 );
            this.radioTables.TabIndex = 0;
            this.radioTables.TabStop = true;
            this.radioTables.Text = "&Tables";
            this.radioTables.UseVisualStyleBackColor = true;
            //
            // panel1
            //
            this.panel1.BackColor = SystemColors.Info;
            this.panel1.Controls.Add( this.label2 );
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point( 0, 0 );
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size( 463, 55 );
            this.panel1.TabIndex = 5;
            //
            // label2
            //
            this.label2.Dock = DockStyle.Fill;
            this.label2.Location = new Point( 0, 0 );
            this.label2.Name = "label2";
            this.label2.Padding = new Padding( 5 );
            this.label2.Size = new Size( 463, 55 );
            this.label2.TabIndex = 0;
            this.label2.Text = resources.GetString( "label2.Text" );
            //
            // SearchSourceForm
            //
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new Size( 5, 13 );
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size( 463, 284 );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.textSearch );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.btnCancel );
            this.Controls.Add( this.btnOk );
            this.Controls.Add( this.groupBox1 );
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ( (Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.Name = "SearchSourceForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Search Source";
            this.groupBox1.ResumeLayout( false );
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion

        private void btnCancel_Click( object sender, EventArgs e )
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOk_Click( object sender, EventArgs e )
        {
            m_Params.SearchText = textSearch.Text;

            // The first checked button in this order wins. Radio buttons in one group box keep at
            // most one checked, and Undetermined results only when none is checked.
            m_Params.Target = radioViews.Checked   ? SearchSourceParams.SearchTarget.Views  :
                             radioProcs.Checked    ? SearchSourceParams.SearchTarget.Procs  :
                             radioFuncs.Checked    ? SearchSourceParams.SearchTarget.Funcs  :
                             radioTables.Checked   ? SearchSourceParams.SearchTarget.Tables :
                             radioCalcs.Checked    ? SearchSourceParams.SearchTarget.Calcs  :
                             radioAll.Checked      ? SearchSourceParams.SearchTarget.All    :
                                                     SearchSourceParams.SearchTarget.Undetermined ;
            // Setting DialogResult makes ShowDialog return OK, which is the only case where
            // m_Params has been updated; Cancel leaves it as it was passed in.
            DialogResult = DialogResult.OK;
            Close() ;
        }
    }
}
