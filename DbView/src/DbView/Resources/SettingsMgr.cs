using System.Xml;

namespace DbView.Resources
{
    /// <summary>
    /// Program settings in ConfigDoc, one element a setting under Settings/namespace, e.g.
    /// Settings/ui/Tabmode.
    /// </summary>
    public class SettingsMgr
    {
        private static SettingsMgr theInstance;
        public static SettingsMgr Instance
        {
            get
            {
                if (theInstance == null)
                {
                    theInstance = new SettingsMgr();
                }
                return theInstance;
            }
        }

        private XmlNode settings;

        public void Load()
        {
            settings = ConfigDoc.CreateSettingNode(ConfigDoc.Instance.DocumentElement, ConfigDoc.CFGELM_SETTINGS);
        }

        /// <summary>
        /// A missing setting reads as an empty string.
        /// </summary>
        public string GetValue(string settingNamespace, string key)
        {
            XmlNode node = settings.SelectSingleNode(settingNamespace + "/" + key);
            return (node == null) ? "" : node.InnerText;
        }

        public void SetValue(string settingNamespace, string key, string value)
        {
            ConfigDoc.CreateSettingNode(settings, settingNamespace + "/" + key).InnerText = value;
        }
    }
}
