/*
 * Checks that configuration survives a save and a reload: connection passwords stay encrypted on
 * disk, settings are kept apart by namespace, and views and schema fields round-trip through their
 * XML. Most tests start from TestConfig.LoadEmpty, whose returned folder holds DbViewData4.xml.
 * They then change the singletons ConnectionListMgr, SettingsMgr or ViewDefinitionManager, write
 * with ConfigDoc.Instance.SaveConfig or Model.Save, and call TestConfig.Reload on that file before
 * reading the values back.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

using DbView.Resources;
using Xunit;

namespace DbView.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void PasswordsSurviveEncryptionAndAreNotStoredPlain()
        {
            // The password mixes &, <, >, both quote marks and a non-ASCII letter, so the round
            // trip covers characters that would need escaping in XML text.
            const string password = "p&ss<w>\"rd'é";
            string encrypted = ConnectionInfo.EncryptPWD(password);
            // Only a fragment of the password is searched for; finding it in the encrypted text
            // would mean the value was kept readable.
            Assert.DoesNotContain("ss<w>", encrypted);
            Assert.Equal(password, ConnectionInfo.DecryptPWD(encrypted));
        }

        [Fact]
        public void ConnectionsSavedThroughTheModelReloadWithTheirPasswords()
        {
            string folder = TestConfig.LoadEmpty();
            string file = Path.Combine(folder, "DbViewData4.xml");
            ConnectionListMgr.Instance.CurrentDriverName = "TestDriver";
            ConnectionInfo ci = new ConnectionInfo();
            ci.Name = "Local";
            ci.Driver = "TestDriver";
            ci.Database = "test.db";
            ci.PWD = "secret";
            new Model().Save(new List<ConnectionInfo> { ci });
            ConnectionListMgr.Instance.SetLastUsedConnection(ci);
            ConfigDoc.Instance.SaveConfig();

            // The file is read raw after SaveConfig, so this checks what is on disk, not what is
            // in memory.
            Assert.DoesNotContain("secret", File.ReadAllText(file));
            TestConfig.Reload(file);
            ConnectionInfo loaded = ConnectionListMgr.Instance.GetLastUsedConnection();
            // After the reload the password must come back decrypted to its original text.
            Assert.Equal("secret", loaded.PWD);
            Assert.Equal("test.db", ConnectionListMgr.Instance["Local"].Database);
            // The current driver name is itself persisted and must read back as TestDriver.
            Assert.Equal("TestDriver", ConnectionListMgr.Instance.CurrentDriverName);

            // saving the driver's list without it deletes it
            new Model().Save(new List<ConnectionInfo>());
            TestConfig.Reload(file);
            // For a missing name the indexer yields null, while GetConnectionInfo throws
            // DbViewApplicationException instead.
            Assert.Null(ConnectionListMgr.Instance["Local"]);
            Assert.Throws<DbViewApplicationException>(() => ConnectionListMgr.Instance.GetConnectionInfo("Local"));
        }

        [Fact]
        public void SettingsAreKeptPerNamespaceAndMissingOnesReadEmpty()
        {
            string folder = TestConfig.LoadEmpty();
            SettingsMgr.Instance.SetValue("ui", "Tabmode", "super");
            ConfigDoc.Instance.SaveConfig();
            TestConfig.Reload(Path.Combine(folder, "DbViewData4.xml"));

            Assert.Equal("super", SettingsMgr.Instance.GetValue("ui", "Tabmode"));
            // A key never set, and a set key asked for under another namespace, both read as an
            // empty string rather than null.
            Assert.Equal("", SettingsMgr.Instance.GetValue("ui", "FastFind"));
            Assert.Equal("", SettingsMgr.Instance.GetValue("other", "Tabmode"));
        }

        [Fact]
        public void AViewNamedWithAnApostropheIsStoredAndFound()
        {
            TestConfig.LoadEmpty();
            ViewDefinition view = ViewDefinitionManager.makeNewViewDefinition(new System.Data.DataTable("Customer"));
            view.Name = "Bob's";
            ViewDefinitionManager.AddOrReplace(view, "Ann's shop");
            // The same view is added twice, so the second call must replace it; the connection's
            // list then holds Bob's once.
            ViewDefinitionManager.AddOrReplace(view, "Ann's shop");
            Assert.NotNull(ViewDefinitionManager.FindView("Bob's", "Ann's shop"));
            Assert.Equal(new[] { "Bob's" }, ViewDefinitionManager.FindViewListForConnection("Ann's shop"));
        }

        [Fact]
        public void AViewFieldReloadsFromItsXml()
        {
            XmlDocument doc = new XmlDocument();
            // The field name holds &, quotes and angle brackets, so ToXml must escape them and the
            // element constructor must restore the exact string.
            doc.LoadXml(new SchemaField("Q&A \"<1>\"", "S").ToXml());
            Assert.Equal("Q&A \"<1>\"", new SchemaField(doc.DocumentElement).Name);
        }
    }
}
