/*
 * Starts the whole program in-process through its entry point, with its config folder redirected
 * to a fresh directory. An Application.Idle handler closes the main window as soon as it is
 * visible and records the titles of any other windows it closes first. The tests use this to check
 * that the config file is created on the first run and read on the second, that plugin loading
 * gets past a file that is not an assembly, and that a process runner finishes when its program
 * waits for input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using Xunit;

namespace DbView.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// Runs the program's entry point until its main window has been shown, then closes it
        /// as a user would. Any other window that opens (an error dialog) is closed and returned.
        /// </summary>
        internal static List<string> RunProgramOnce(string configHome)
        {
            // The program's config location follows this variable, which is why the config file is
            // expected under configHome/DbView.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            List<string> otherWindows = new List<string>();
            EventHandler closer = null;
            closer = (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible)
                    {
                        continue;
                    }
                    if (f is MainForm)
                    {
                        Application.Idle -= closer;
                        f.Close();
                        return;
                    }
                    otherWindows.Add(f.Text);
                    f.Close();
                }
            };
            Application.Idle += closer;
            // Invoke blocks until the main form closes, so otherWindows is complete by the time it
            // returns.
            typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            return otherWindows;
        }

        [Fact]
        public void FirstRunCreatesTheConfigAndTheSecondRunReadsIt()
        {
            string home = TestConfig.NewFolder();
            string configFile = Path.Combine(home, "DbView", "DbViewData4.xml");

            // An empty list means the run opened no window other than the main one.
            Assert.Empty(RunProgramOnce(home));
            Assert.True(File.Exists(configFile));

            Assert.Empty(RunProgramOnce(home));
            XmlDocument saved = new XmlDocument();
            saved.Load(configFile);
            // the second run loaded the first run's file, which gave it its version
            Assert.Equal("1.3", saved.DocumentElement.GetAttribute("VERSION"));
        }

        [Fact]
        public void AFileThatIsNoAssemblyDoesNotStopThePluginsBesideIt()
        {
            // The junk file sits next to the program's assembly. It is deleted in finally, even if
            // the loader throws, so it cannot affect other tests.
            string bad = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "NotAnAssembly.dll");
            File.WriteAllText(bad, "not an assembly");
            try
            {
                PluginLoader.LoadPlugins(typeof(ITestPlugin).FullName);
            }
            finally
            {
                File.Delete(bad);
            }
            // TestPlugin below implements the interface, so the loader still finds it.
            Assert.NotEmpty(PluginManager.Instance.GetPlugins(typeof(ITestPlugin).FullName));
        }

        [Fact]
        public void ARunProgramThatReadsItsInputEnds()
        {
            ProcessRunner runner = new ProcessRunner("cat");
            // cat ends only when its input is closed, so the 10-second wait fails if the runner
            // leaves standard input open.
            Assert.True(System.Threading.Tasks.Task.Run(() => runner.Run("")).Wait(10000));
            Assert.False(runner.LastProcessErrored);
        }
    }

    public interface ITestPlugin { }

    public class TestPlugin : ITestPlugin { }
}
