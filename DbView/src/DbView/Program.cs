using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using DbView.Resources;
using System.IO;


namespace DbView
{
    /// <summary>
    /// Startup order: paths, config folder, upgrade, data load, driver load and check, main window,
    /// then driver disposal. The config file name also marks portable mode in the program folder
    /// and is the file looked for in older version folders.
    /// </summary>
    static class Program
    {

        // These are constants used throughout the application to determine where things are installed
        const string XML_CONFIG_FILE    = "DbViewData4.xml";  // current version I know
        const string TEMPLATE_FILE      = "DbViewTemplates4.txt";  // CSV template file
        const string LOOKUP_CONFIG_FILE = "DbViewLookups.xml";

        const string DBVIEW_FOLDER_NAME     = "DbView";
        const string DBVIEW_DOC_FOLDER_NAME = "Documentation";

        // for plugins
        const string PLUGIN_INTERFACE   = "DbViewDriver.IDataSource";



        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            // Runs first so ApplicationEnvironment is filled in before any form or loader reads
            // it.
            InitialiseEnvironment();


            // getting what was the first command-line argument into program - might want to specify which configuration to use later
            string configName = "";
            // Only the first argument is used; MainForm gets an empty name when none is given.
            if (args.GetLength(0) > 0)   
            {
                configName = args[0];
            }

            // Both calls must come before the first window is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Program entry points for catching any UI/other exceptions which have not been handled elsewhere
            Application.ThreadException += new ThreadExceptionEventHandler(Form1_UIThreadException);
            // Must be set before any control exists; UI-thread exceptions then go to
            // Form1_UIThreadException instead of ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
 
            String msg = "";

            // InitialiseResources ends the process itself on failure; other failures land in the
            // catches below and the main window still opens.
            try
            {
                // config files are in one of two possible places
                // <userprofile>\AppData\roaming\DbView
                // or portable: same as program path

                String ConfigFilePath = GetConfigFilePath();

                // Runs before InitialiseResources so a config copied from an older version folder
                // is the one that gets loaded.
                DoUpgradeCheck(ConfigFilePath);

                InitialiseResources(ConfigFilePath);


                // Creates one instance of each class implementing PLUGIN_INTERFACE, matched by
                // full name, and registers it. SelectDriverForm repeats the same string.
                PluginLoader.LoadPlugins(PLUGIN_INTERFACE);


                // attempt each driver before launching
                foreach (object p in PluginManager.Instance.GetPlugins(PLUGIN_INTERFACE))
                {
                    // A failed check only warns; the driver stays registered.
                    DbViewDriver.IDataSource ds = p as DbViewDriver.IDataSource;

                    // check driver ok
                    if (!ds.PerformDriverCheck( out msg))
                    {
                        Console.WriteLine(msg);
                        msg = string.Format("\r\nA driver has failed to load properly and is unlikely to work. Please check \r\nthe message below for instructions on how to fix this or how to remove the \r\ncomponent if you do not wish to use it\r\n\r\n{0}", msg);
                        MessageBox.Show(msg, "Driver Check Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                        Console.WriteLine("!!! Loaded: {0}", ds.DriverName);

                }

            }
            catch (FileNotFoundException ef)
            {

                // Whether this was thrown while loading or while checking, later drivers are
                // neither loaded nor checked.
                msg = string.Format("\r\nA driver has failed to load properly and is unlikely to work. Please check \r\nthe message below to determine which driver it is likely to be. Check the\r\nDbViewSharp website for what to install if you wish to use it or how to remove\r\nthe component if you do not wish to use it.\r\n\r\n{0}", ef.Message);
                MessageBox.Show(msg, "Driver Failed to Load", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {

                String s = ex.Message;
                MessageBox.Show(s, "Startup Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            // Create and run the main window
            MainForm mf = new MainForm (configName);

            // Fixed 1000 x 700 on every start.
            SetMainWindowSize(mf);

            Application.Run (mf);

            // Reached only after the main window closes, so drivers outlive every form that uses
            // them.
            ReleasePlugins();


        }


        /// <summary>
        /// DataFolder is always the roaming DbView folder, even in portable mode.
        /// </summary>
        private static void InitialiseEnvironment ()
        {


            ApplicationEnvironment.ConfigFileName   = XML_CONFIG_FILE;
            ApplicationEnvironment.TemplateFileName = TEMPLATE_FILE;


            // set up data folder 
            string pathUserAppData = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData);
            string pathUserDataFolder = Path.Combine(pathUserAppData, DBVIEW_FOLDER_NAME);
            ApplicationEnvironment.DataFolder = pathUserDataFolder;

            Assembly assem = Assembly.GetExecutingAssembly();
            string progFile = assem.Location;
            ApplicationEnvironment.ProgramFolder = Path.GetDirectoryName (progFile);
            ApplicationEnvironment.ProgramName = Path.GetFileName(progFile);
            ApplicationEnvironment.DocumentFolder = Path.Combine(ApplicationEnvironment.ProgramFolder, DBVIEW_DOC_FOLDER_NAME);

        }



        private static void SetMainWindowSize(Form mainForm)
        {
            mainForm.Height = 700;
            mainForm.Width = 1000;
        }

		/// <summary>
		/// Any failure here shows the repair dialog and ends the process.
		/// </summary>
		private static void InitialiseResources (string ConfigFilePath)
		{
			
			// Load and initialise the data
			string op = "";
			try
			{

                // op names the step about to run so the error dialog can say which one failed.
                // These strings hard-code the file name and do not follow XML_CONFIG_FILE.
                op = "Load new config from DbViewData4.xml";
                string configFileName = Path.Combine(ConfigFilePath, XML_CONFIG_FILE);
                ConfigDoc.Instance.LoadConfig(configFileName);

				op = "Load connections from DbViewData4.xml";
				ConnectionListMgr.Instance.Load();


                op = "Load settings fromDbViewData4.xml";
                SettingsMgr.Instance.Load();

                op = "Init Favourites";

                op = "Load Lookups from DbViewLookups.xml";

                string lookupFileName = Path.Combine(ConfigFilePath, LOOKUP_CONFIG_FILE);
                LookupInfo.Instance.LoadConfig(lookupFileName);

            }

			catch (Exception ex)
			{
                StartupErrorExit(op, ex.Message);
			}

		}

        /// <summary>
        /// Returns a folder, not a file. The program folder is used, and PortableMode set, only
        /// when it holds the config file. Otherwise the roaming DbView folder is used, and created
        /// when missing.
        /// </summary>
        private static string GetConfigFilePath ()
        {
            // Check path of the progam - if the config file is in the program folder then we assume it is portable mode
            // which means the program with it's config is to be runnable from eg: A removable USB stick
            // whereever it is mounted.

            string ConfigFilePath = null;

            Assembly assem = Assembly.GetExecutingAssembly();
            string progFile = assem.Location;
            
            string progPath = Path.GetDirectoryName (progFile);

            string localConfigFile = Path.Combine(progPath, XML_CONFIG_FILE);
            if (File.Exists (localConfigFile) )
            {
                // local files are there so portable mode is activated
                // and all config comes from program folder.

                ConfigDoc.Instance.PortableMode = true;
                return progPath;

            }

            // otherwise use the DbView folder in the user's roaming application data
            ConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DBVIEW_FOLDER_NAME);
            Directory.CreateDirectory(ConfigFilePath);
            return ConfigFilePath;

        }

        /// <summary>
        /// Little utility routine for dealing with the death of the app on startup
        /// as a result of some really bad file not being formatted properly
        /// </summary>
        /// <param name="errorOp"></param>
        /// <param name="exceptionMessage"></param>
        private static void StartupErrorExit(string errorOp, string exceptionMessage)
        {
            // {0} is the config file name, {1} the failed step and {2} the exception message. Any
            // literal brace added to this text must be doubled.
            String message =
                "\r\nWhat's Happened? " +
                "\r\nThere's been a start-up error." +
                "\r\nThe most likely cause is a corrupted Xml configuration file. " +
                "\r\nThe most important file is {0} as it contains " +
                "\r\nyour connection information. " +
                "\r\n\r\nSo what now?" +
                "\r\nIt's not a difficult file to edit so please try yourself. " +
                "\r\nAn explorer window should be displaying the file after " +
                "\r\nthis application closes. To help you the failing operation was" +
                "\r\n[  {1}  ]" +
                "\r\nand the error was" +
                "\r\n[  {2}  ]" +
                "\r\n\r\nI don't get it or it's still not working?" +
                "\r\nThen I should move the broken file in the configuration" +
                "\r\nfolder to a hold folder and restart DbViewSharp. It does" +
                "\r\nnot require the files to be present to work. You will need " +
                "\r\nto add your connection info again though. " +
                "\r\n  Once the system is working again though you can" +
                "\r\ntry to manually add back the data from the old file" +
                "\r\npiece by piece. * NOTE: Exit DBViewSharp before making" +
                "\r\nmanual edits as the running program will overwrite" +
                "\r\nchanges." +
                "\r\n\r\nAny other advice?" +
                "\r\nOther files contain less important information which " +
                "\r\nyou can probably get by without. Follow the " +
                "\r\nmove / add back gradually strategy for these as well." +
                "\r\nFor now however the system is unable to continue until " +
                "\r\nyou take some steps to repair it." +
                "\r\n" +
                "\r\nGood Luck!";

            message = String.Format(message, XML_CONFIG_FILE, errorOp, exceptionMessage);
		
			// Error when loading info from the system, so tell the user and close down.
			MessageBox.Show(message, "DbViewSharp: Fatal Error on Start-up",
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

            // open explorer at the config folder
            String explorerName = "explorer.exe";
            // Opens the folder holding the config document, not the file itself.
            String arg = Path.GetDirectoryName(ConfigDoc.Instance.FileName);

            ProcessRunner p = new ProcessRunner(explorerName);
            p.ShellExec(arg);
            if (p.LastProcessErrored)
            {
                message = string.Format("The command:\n {0} {1}\n caused the following error:\n{2}"
                        , explorerName, arg, p.Output);
                MessageBox.Show(message, "Oh no. More trouble"
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Warning
                        );
            }

            // Exit code 1; the main window is never created after this.
            Environment.Exit(1);

        }

        /// <summary>
        /// Runs only when the current folder has no config. Versions are tried newest first, and
        /// the first folder holding a config wins. Its template is copied too if present.
        /// </summary>
        private static void DoUpgradeCheck(string ConfigFilePath)
        {
            // look for upgrade
            string[] upgrades = { "1.2.0.0",  "1.1.0.0", "1.0.0.0" };

            string initialConfigFile = Path.Combine( ConfigFilePath, XML_CONFIG_FILE);
            string initialTemplateFile = Path.Combine( ConfigFilePath, TEMPLATE_FILE);

            // if config in new version, abandon
            if (File.Exists(initialConfigFile))
                return;

            // try different prior locations - but only look for first record
            // because we assume the only thing that ever changes are version numbers
            // hence the path follows the pattern s[0] is /x.y.z.q/ etc
            string prevPath = Application.UserAppDataPath;
            int lastSlash = prevPath.LastIndexOf("\\");
            prevPath = prevPath.Substring(0, lastSlash + 1) + upgrades[0];   

            foreach (string s in upgrades)
            {
                // substitute new version with old version we are looking for
                string currentPath = prevPath.Replace(upgrades[0], s);

                string upgradePath = currentPath + "\\" + XML_CONFIG_FILE;
                // File.Copy needs the destination folder to exist; a failure here reaches the
                // general catch in Main.
                if (File.Exists(upgradePath))
                {
                    // copy the exisitng file to new prog setup to upgrade
                    File.Copy(upgradePath, initialConfigFile);

                    // The template is taken only from the folder the config came from, and only
                    // when the current folder has none of its own.
                    upgradePath = currentPath + "\\" + TEMPLATE_FILE;
                    if (File.Exists(upgradePath) && !File.Exists(initialTemplateFile))
                    {
                        File.Copy(upgradePath, initialTemplateFile);
                    }

                    break;

                }

            }
        }


        /// <summary>
        /// Retry and Ignore keep the application running. Abort, or any failure while showing the
        /// dialog, exits.
        /// </summary>
        private static void Form1_UIThreadException(object sender, ThreadExceptionEventArgs t)
        {
            DialogResult result = DialogResult.Cancel;
            try
            {
                result = ShowThreadExceptionDialog("Windows Forms Error", t.Exception);
            }
            catch
            {
                try
                {
                    // The user's choice here is ignored; Application.Exit runs in finally
                    // regardless.
                    MessageBox.Show("Fatal Windows Forms Error",
                        "Fatal Windows Forms Error", MessageBoxButtons.AbortRetryIgnore,
                        MessageBoxIcon.Stop);
                }
                finally
                {
                    Application.Exit();
                }
            }

            // Exits the program when the user clicks Abort.
            if (result == DialogResult.Abort)
                Application.Exit();
        }

        // Creates the error message and displays it.
 
        private static DialogResult ShowThreadExceptionDialog(string title, Exception e)
        {
            // Only the message is shown, not the exception type or stack trace.
            String errorMsg = "An application error occurred. Please contact the project " +
                "developer with the following information:\n\n";
            errorMsg = errorMsg + e.Message;
        
            return MessageBox.Show(errorMsg, title,
                MessageBoxButtons.AbortRetryIgnore,
                MessageBoxIcon.Stop);
        }

        private static void ReleasePlugins ()
        {
            // identify the plugins attached
            List<object> plugins = PluginManager.Instance.GetPlugins(PLUGIN_INTERFACE);

            foreach (object o in plugins)
            {
                DbViewDriver.IDataSource ds = o as DbViewDriver.IDataSource;
                if (ds != null)
                    ds.Dispose();
            }

        }
    }
}
