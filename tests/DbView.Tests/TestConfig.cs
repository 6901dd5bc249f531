using System;
using System.IO;

using DbView.Resources;

namespace DbView.Tests
{
    /// <summary>
    /// A fresh config folder for a test: the program's settings documents are singletons, so
    /// each test loads its own files into them.
    /// </summary>
    static class TestConfig
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dbview-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Loads an empty config document and lookup file from a new folder and returns the folder.
        /// </summary>
        public static string LoadEmpty()
        {
            string folder = NewFolder();
            string file = Path.Combine(folder, "DbViewData4.xml");
            File.WriteAllText(file, "<DBVIEW_CONFIG/>");
            Reload(file);
            string lookups = Path.Combine(folder, "DbViewLookups.xml");
            File.WriteAllText(lookups, "<Lookups/>");
            LookupInfo.Instance.LoadConfig(lookups);
            return folder;
        }

        public static void Reload(string file)
        {
            ConfigDoc.Instance.LoadConfig(file);
            ConnectionListMgr.Instance.Load();
            SettingsMgr.Instance.Load();
        }
    }
}
