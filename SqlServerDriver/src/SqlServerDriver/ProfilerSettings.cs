/*
 * Reads and writes profiler configuration entries kept as children of a ProfilerConfiguration
 * element under the SqlServer section of the shared config document. Reads go through XPath
 * queries on SqlServerSettingsMgr, and writes store text as a CDATA child. CheckAndUpgrade moves
 * settings text that lacks a __LastUsed entry into that entry.
 */
using System;
using System.Xml;

namespace SqlServerDriver
{
	#region ProfilerSettings

	public class ProfilerSettings 
	{
		public static string[] Settings
		{ 
			get 
			{
				XmlNodeList xNodeList = SqlServerSettingsMgr.Instance.GetValues(SqlServerSettingsMgr.SQLSERVER_SETTING_PROFILER);
				XmlNode xBaseNode = (xNodeList == null || xNodeList.Count == 0) ? null : xNodeList[0]; // should only be 1
				if (xBaseNode == null || !xBaseNode.HasChildNodes)
				{
					// A missing element, or one with no children, gives an empty array rather than
					// null.
					return new string[0];
				}
				string[] vals = new string [xBaseNode.ChildNodes.Count];
				int i = 0;
				foreach (XmlNode xProfilerXmlNode in xBaseNode.ChildNodes)
				{
					vals[i++] = xProfilerXmlNode.InnerText;
				}
				return vals;
			}
		}

		public static string Get(string key)
		{
			SqlServerSettingsMgr configMgr = new SqlServerSettingsMgr();
			string path = string.Format("{0}/{1}", SqlServerSettingsMgr.SQLSERVER_SETTING_PROFILER, key);
			return configMgr.GetValue(path);
		}

		public static void Update(string key, string settingsXml) 
		{
			SqlServerSettingsMgr configMgr = new SqlServerSettingsMgr();
			string path = string.Format("{0}/{1}", SqlServerSettingsMgr.SQLSERVER_SETTING_PROFILER, key);
			configMgr.SetValue(path, settingsXml, true);
		}

		internal static bool CheckAndUpgrade()
		{
			// check current settings to see if they are still in the old layout without a last used entry
			XmlNode xSettingsNode = SqlServerSettingsMgr.SettingsNode();
			if (xSettingsNode == null)
			{
				return false;
			}
			String currSettings = xSettingsNode.InnerText;
			// Empty text means there is nothing to upgrade, and text that already contains
			// "__LastUsed" counts as already upgraded.
			if (currSettings.Length > 0 
				&& currSettings.IndexOf(SqlServerSettingsMgr.SQLSERVER_SETTING_PROFILER_LASTUSED) == -1)
			{
				// The old children are dropped before the renamed text is stored under
				// ProfilerConfiguration/__LastUsed.
				xSettingsNode.RemoveAll();
				// Replace is case-sensitive, so only the lowercase "profileconfiguration" is
				// renamed.
				string updatedSettings = currSettings.Replace("profileconfiguration", SqlServerSettingsMgr.SQLSERVER_SETTING_PROFILER_LASTUSED);
				ProfilerSettings.Update(SqlServerSettingsMgr.SQLSERVER_SETTING_PROFILER_LASTUSED, updatedSettings);
				return true;
			}
			return false;
		}
	}
	#endregion
}
