/*
 * Reads the application's settings from the appSettings section and lets the app declare its own
 * key/value entries as add elements inside a config section. The endpoint properties look up their
 * key on every read, and nothing is cached, so a missing key gives null.
 * AppConfigElementCollection holds AppConfigElement items and uses each item's Key as its
 * identity. AppConfigManager creates one AppConfig on first access and returns that same instance
 * on every later call.
 */
using System.Configuration;

namespace Util.AppConfig
{
    /// <summary>
    /// AppConfig on config file
    /// </summary>
    public class AppConfig : ConfigurationSection
    {
        /// <summary>
        /// GepEndpoint
        /// </summary>
        public string GepEndpoint
        {
            // The value comes straight from ConfigurationManager.AppSettings on each access, so a
            // changed appSettings collection shows up at once and a missing key returns null.
            get { return ConfigurationManager.AppSettings["GepEndPoint"]; }
        }

        /// <summary>
        /// GEP Web EndPoint
        /// </summary>
        public string GepWebEndPoint
        {
            get { return ConfigurationManager.AppSettings["GepWebEndPoint"]; }
        }

        /// <summary>
        /// PepEndpoint
        /// </summary>
        public string PepEndPoint
        {
            get { return ConfigurationManager.AppSettings["PepEndPoint"]; }
        }

        /// <summary>
        /// Edu_1_EndPoint
        /// </summary>
        public string Edu_1_EndPoint
        {
            get { return ConfigurationManager.AppSettings["Edu_1_EndPoint"]; }
        }

        /// <summary>
        /// Edu_2_EndPoint
        /// </summary>
        public string Edu_2_EndPoint
        {
            get { return ConfigurationManager.AppSettings["Edu_2_EndPoint"]; }
        }

        /// <summary>
        /// EduWssEndPoint
        /// </summary>
        public string EduWssEndPoint
        {
            get { return ConfigurationManager.AppSettings["EduWssEndPoint"]; }
        }

        /// <summary>
        /// Login Rectrict Annocement
        /// </summary>
        public string LoginRectrictedPage
        {
            // The login page and the TechApp page share the GepRestrictedAnnocement setting and
            // differ only in the type query value. If the setting is missing, the null
            // concatenates as empty and the result is just "?type=0".
            get { return ConfigurationManager.AppSettings["GepRestrictedAnnocement"] + "?type=0"; }
        }

        /// <summary>
        /// TechApp Rectrict Annocement
        /// </summary>
        public string TechAppRectrictedPage
        {
            get { return ConfigurationManager.AppSettings["GepRestrictedAnnocement"] + "?type=1"; }
        }

        /// <summary>
        /// Configurations on config file
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public AppConfigElementCollection AppConfigs
        {
            // The empty property name together with IsDefaultCollection lets add elements sit
            // directly inside the section's own element, with no wrapping element.
            get { return (AppConfigElementCollection)this[""]; }
        }
    }

    public class AppConfigElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new AppConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Returning Key here makes it the identity of each element, so the collection treats
            // two elements with the same key as one entry.
            return ((AppConfigElement)element).Key;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // With BasicMap, the child elements are recognised by the name given in ElementName
            // ("add"), and clear and remove directives are not accepted.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "add"; }
        }

        public AppConfigElement this[int index]
        {
            get { return (AppConfigElement)BaseGet(index); }
            set
            {
                // The setter replaces rather than inserts: an element already at the index is
                // removed first, and the new one is then added at that same position.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }
    }

    public class AppConfigElement : ConfigurationElement
    {
        /// <summary>
        /// Both attributes are required, so an add element that lacks key or value fails to load.
        /// </summary>
        [ConfigurationProperty("key", IsRequired = true, IsKey = true)]
        public string Key
        {
            get { return (string)this["key"]; }
            set { this["key"] = value; }
        }

        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get { return (string)this["value"]; }
            set { this["value"] = value; }
        }
    }

    /// <summary>
    /// AppConfigManager - manager for AppConfig on config file
    /// </summary>
    public class AppConfigManager
    {
        private static AppConfig appConfig;

        /// <summary>
        /// AppConfig on config file
        /// </summary>
        public static AppConfig AppConfig
        {
            get
            {
                // The instance is created on the first read and then shared by every caller.
                if (appConfig == null)
                {
                    appConfig = new AppConfig();
                }

                return appConfig;
            }
        }
    }
}
