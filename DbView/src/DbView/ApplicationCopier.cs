using System;
using System.IO;
using System.Xml;

using DbView.Resources;

namespace DbView
{
    class ApplicationCopier
    {
        internal static string PortableExeName(string destinationPathFolder, string folderName)
        {
            string subFolder = Path.Combine(destinationPathFolder, folderName);
            return Path.Combine(subFolder, ApplicationEnvironment.ProgramName);
        }

        // Identify the lowest level of the document folder name
        internal static string DocumentFolderName()
        {
            string den = ApplicationEnvironment.DocumentFolder;
            // Only the part after the last separator is kept, e.g. "C:\Users\x\Docs" gives "Docs";
            // a trailing separator gives an empty string.
            string[] documentElements = den.Split('\\', Path.DirectorySeparatorChar);
            int oix = documentElements.GetLength(0) - 1;
            return documentElements[oix];
        }
        // Identify the lowest level of the data folder name
        internal static string DataFolderName()
        {
            string dfn = ApplicationEnvironment.DataFolder;
            string[] pathLevels = dfn.Split('\\', Path.DirectorySeparatorChar);
            int oix = pathLevels.GetLength(0) - 1;
            return pathLevels[oix];
        }

        // Create a folder and populate it with the files required by the portable version
        internal static bool Copy(string destinationPathFolder, string folderName, bool copyConfig, bool copyDocs, out string message)
        {
            //
            // Prepare result base on normal outcome
            //
            string newSystemPath = Path.Combine(destinationPathFolder, folderName);
            // Set first as the success text; each failure path below replaces it before returning.
            message = "Copy complete. The new system is in " + newSystemPath;
            //
            // Confirm destination folder already exists
            //
            if (!Directory.Exists(destinationPathFolder))
            {
                message = String.Format("Destination folder not found:\n{0}", destinationPathFolder);
                return false;
            }
            //
            // Create new system folder
            //
            if (!Directory.Exists(newSystemPath))
            {
                try
                {
                    Directory.CreateDirectory(newSystemPath);
                }
                catch (Exception e)
                {
                    message = String.Format("Could not create {1}. Message returned is\n{0}", e.Message, newSystemPath);
                    return false;
                }
            }
            //
            // Make sure the application isn't there
            //
            // This checks newSystemPath, where the files are copied.
            string application = Path.Combine(newSystemPath, ApplicationEnvironment.ProgramName);
            if (File.Exists(application))
            {
                message = String.Format("{0} already exists.\nAn overwrite is not permitted.", application);
                return false;
            }
            //
            // Copy the application
            //
            // Subfolders go too (runtimes holds the SQLite engine), but not the documents: they are
            // copied below when asked for.
            string[] sourceFiles = Directory.GetFiles(ApplicationEnvironment.ProgramFolder, "*", SearchOption.AllDirectories);
            try
            {
                foreach (string s in sourceFiles)
                {
                    if (s.StartsWith(ApplicationEnvironment.DocumentFolder + Path.DirectorySeparatorChar)) continue;
                    string target = newSystemPath + s.Substring(ApplicationEnvironment.ProgramFolder.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // File.Copy without overwrite throws if a file of that name is already in
                    // newSystemPath, so a folder that already holds copied files fails here.
                    File.Copy(s, target);
                }
            }
            catch (Exception e)
            {
                message = String.Format("Could not transfer application\nfrom {2}\n  to {1}.\n Message returned is\n{0}",
                    e.Message, newSystemPath, ApplicationEnvironment.ProgramFolder);
                return false;
            }
            string newConfigFile = Path.Combine(newSystemPath, ApplicationEnvironment.ConfigFileName);
            if (copyConfig)
            {
                //
                // Save the current Config State
                //
                ConfigDoc.Instance.SaveConfig(newConfigFile);
                //
                // Include templates, if they exist
                //
                string s1 = Path.Combine(ApplicationEnvironment.DataFolder, ApplicationEnvironment.TemplateFileName);
                if (File.Exists(s1))
                {
                    string s2 = Path.Combine(newSystemPath, ApplicationEnvironment.TemplateFileName); ;
                    try
                    {
                        File.Copy(s1, s2);
                    }
                    catch (Exception e)
                    {
                        // A template copy failure only changes the message; the method still goes
                        // on and returns true.
                        message = String.Format("Could not transfer templates\nfrom {2}\n to {1}.\n Message returned is\n{0}",
                            e.Message, newSystemPath, ApplicationEnvironment.ProgramFolder);
                    }
                } 
            }
            else
            {
                // Without copyConfig an empty root-only config file is still written so the
                // portable copy starts with default settings.
                XmlDocument xd = new XmlDocument();
                XmlNode root = xd.CreateElement("DBVIEW_CONFIG");
                xd.AppendChild(root);
                // Save overwrites any config file already copied in from the program folder.
                xd.Save(newConfigFile);
            }
            if (copyDocs)
            {
                //
                // See what's in the document folder (since we'll want user documents)
                //
                string dbViewDocs = ApplicationEnvironment.DocumentFolder;
                string docFolderName = DocumentFolderName();
                if (Directory.Exists(dbViewDocs))
                {
                    //
                    // Create a new document folder name (same as old one)
                    //
                    string subFolderPath = Path.Combine(newSystemPath, docFolderName);
                    try
                    {
                        Directory.CreateDirectory(subFolderPath);
                    }
                    catch (Exception)
                    {
                        message = String.Format("System copied, but documents were not");
                        // Document failures still return true because the program itself was
                        // already copied successfully.
                        return true;
                    }
                    sourceFiles = Directory.GetFiles(dbViewDocs);
                    try
                    {
                        //
                        // Copy the local documents
                        //
                        foreach (string s in sourceFiles)
                        {
                            // Only top-level document files are copied; nested folders are
                            // skipped.
                            File.Copy(s, Path.Combine(subFolderPath, Path.GetFileName(s)));
                        }
                    }
                    catch (Exception)
                    {
                        message = String.Format("System copied, but documents were not");
                        return true; ;
                    }
                }
            }
            return true;
        }
   }
}
