/*
 * Maps setting names to XPath queries over the shared ConfigDoc under a SqlServer element, reading
 * values as node lists or inner text and writing them as text or CDATA. SettingsNode finds or
 * creates that element beneath DBVIEW_CONFIG, SetValue writes relative to it, and Save hands the
 * whole document to ConfigDoc to persist.
 */
using System.Xml;
using DbView.Resources;

namespace SqlServerDriver
{
	public class SqlServerSettingsMgr
	{
		public SqlServerSettingsMgr()
		{
		}

		private const string SQLSERVERNODE = "SqlServer";
		// ProfilerConfiguration settings
		public const string SQLSERVER_SETTING_PROFILER = "ProfilerConfiguration";
		
		// Profiler Configuration node children
		public const string SQLSERVER_SETTING_PROFILER_LASTUSED = "__LastUsed";
		public const string SQLSERVER_SETTING_PROFILER_PRESET_ROOT = "__Preset";
		public const string SQLSERVER_SETTING_PROFILER_ATT_NAME = "name";

		private static SqlServerSettingsMgr theImplementation = null;
		/// <summary>
		/// Created on first access and reused after that; callers that use the constructor get
		/// separate objects over the same ConfigDoc.
		/// </summary>
		public static SqlServerSettingsMgr Instance 
		{
			get
			{
				if (theImplementation == null)
				{
					theImplementation = new SqlServerSettingsMgr();
				}
				return theImplementation; 
			}
		}
  
		public XmlNodeList GetValues(string settingName)
		{
			// "//" matches a SqlServer element at any depth, so "ProfilerConfiguration" becomes
			// //SqlServer/ProfilerConfiguration.
			string settingPath = string.Format("//{0}/{1}", SQLSERVERNODE, settingName);
			return ConfigDoc.Instance.SelectNodes(settingPath);
		}
		public string GetValue(string settingName) 
		{
			string settingPath = string.Format("//{0}/{1}", SQLSERVERNODE, settingName);
			XmlNode setting = ConfigDoc.Instance.SelectSingleNode(settingPath);
			// An absent setting reads as an empty string rather than null.
			return (setting == null) ? "" : setting.InnerText;
		}

		public void SetValue(string settingName, string value, bool setAsCData) 
		{
			XmlNode node = SettingsNode();
			// The name is resolved relative to the SqlServer element, so it may be a path such as
			// "ProfilerConfiguration/__LastUsed".
			XmlNode setting = node.SelectSingleNode(settingName);
			if (setting == null)
			{
				setting = ConfigDoc.CreateSettingNode(node, settingName);
			}
			if (setAsCData)
			{
				// Existing children are removed so that the value ends up as the node's only
				// content, a single CDATA section.
				setting.RemoveAll();
				setting.AppendChild(setting.OwnerDocument.CreateCDataSection(value));
			}
			else
			{
				setting.InnerText = value;
			}
		}

		public bool Load()
		{
			// Returns true without reading anything.
			return true;
		}

		public void Save()
		{
			ConfigDoc.Instance.SaveConfig();
		}

		internal static XmlNode SettingsNode()
		{
			string settingPath = string.Format("//{0}", SQLSERVERNODE);
			XmlNode node = ConfigDoc.Instance.SelectSingleNode(settingPath);
			if (node == null)
			{
				// If the node for this driver hasn't been created yet, try to create it
				const string SETTINGSPATH = "//DBVIEW_CONFIG";
				XmlNode mainSettingNode = ConfigDoc.Instance.SelectSingleNode(SETTINGSPATH);
				if (mainSettingNode == null)
				{
					// Without the DBVIEW_CONFIG root there is nowhere to attach the section, so
					// null is returned.
					return null;
				}
				node = mainSettingNode.OwnerDocument.CreateElement(SQLSERVERNODE);
				mainSettingNode.AppendChild(node);
			}
			return node;
		}
	}
}
