/*
 * Stores application settings as a string-keyed dictionary of objects, persisted to a
 * Settings.config file beside the executing assembly through SerializationHelper's data contract
 * methods. Every read and write goes through the private Settings accessor. That accessor loads
 * the file when the dictionary is null, or on every access if the instance was built to always
 * reload. String values can be stored encrypted with Security: they are wrapped in a marker prefix
 * and suffix on write, then recognised and decrypted on read. Changes stay in memory until Save
 * writes them and raises the static OnSave event.
 */
namespace Dalnelio.WebFillerLite.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    using Leap.Utilities;

    public class Properties
    {
        #region Events

        /// <summary>
        /// Static, so handlers hear saves from every instance, with the saving instance passed as
        /// sender.
        /// </summary>
        public static event EventHandler OnSave;

        #endregion // Events

        #region Construction

        /// <summary>
        /// Loading happens here, and the other constructors chain to this one, so the first load
        /// always runs before m_alwaysLoadFromFile or m_encryptionKey is assigned.
        /// </summary>
        public Properties()
        {
            m_settings = null;
            SettingsPath = Path.Combine(GetSettingsDirectory(), "Settings.config");
            LoadSettings();
        }
        /// <summary>
        /// When true, every access to Settings re-reads the file and merges it into the in-memory
        /// dictionary.
        /// </summary>
        public Properties(bool alwaysLoadFromFile)
            : this()
        {
            m_alwaysLoadFromFile = alwaysLoadFromFile;
        }

        /// <summary>
        /// Initialises a new object.
        /// </summary>
        public Properties(string encryptionKey)
            : this()
        {
            // A null or empty key makes Security fall back to its built-in key text when values
            // are encrypted or decrypted.
            m_encryptionKey = encryptionKey;
        }

        #endregion // Construction

        #region Private Methods

        /// <summary>
        /// Obtains the directory of the executing assembly
        /// </summary>
        private string GetSettingsDirectory()
        {
            string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            DirectoryInfo dirInfo = new DirectoryInfo(assemblyLocation);
            return dirInfo.FullName;
        }

        /// <summary>
        /// Loads the settings
        /// </summary>
        private void LoadSettings()
        {
            // With an existing file, its entries are merged into the current dictionary and values
            // already in memory win for duplicate keys. A reload therefore never undoes unsaved
            // SetSetting changes and never removes keys.
            if (File.Exists(SettingsPath))
            {
                if (m_settings == null)
                {
                    m_settings = new Dictionary<string, object>();
                }
                Dictionary<string, object> toMerge = SerializationHelper.DeserializeWithDataContractFromFile<Dictionary<string, object>>
                    (SettingsPath, m_knownTypes);
                foreach (KeyValuePair<string, object> kvp in toMerge)
                {
                    if (!m_settings.ContainsKey(kvp.Key))
                    {
                        m_settings.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            else
            {
                // With no file, any in-memory dictionary is replaced by an empty one, which is
                // written out at once so later loads find a file.
                m_settings = new Dictionary<string, object>();
                SerializationHelper.SerializeWithDataContract(m_settings, SettingsPath);
            }
        }

        #endregion // Private Methods

        #region Public Methods

        public void Save()
        {
            // Reading Settings here may first reload and merge the file if m_alwaysLoadFromFile is
            // set.
            SerializationHelper.SerializeWithDataContract(Settings, SettingsPath, m_knownTypes);
            if (OnSave != null)
            {
                OnSave(this, new EventArgs());
            }
        }

        #endregion // Public Methods

        #region Public Properties

        private Dictionary<string, object> Settings
        {
            get
            {
                // On first access or in always-reload mode this triggers LoadSettings; otherwise
                // the cached dictionary is returned as is.
                if (m_settings == null || m_alwaysLoadFromFile)
                {
                    LoadSettings();
                }
                return m_settings;
            }
            set { m_settings = value; }
        }

        public string SettingsPath { get; set; }

        public object GetSetting(string key)
        {
            if (Settings.ContainsKey(key))
            {
                // Found values pass through GetSettingValue so encrypted strings come back as
                // plain text; a missing key gives null.
                return GetSettingValue(Settings[key]);
            }
            return null;
        }

        public T GetSetting<T>(string key)
        {
            object settingVal = GetSetting(key);
            // Missing keys and stored nulls both yield default(T), e.g. 0 for int. Otherwise this
            // is a plain cast, so a value stored as a different type throws InvalidCastException.
            if (settingVal == null)
            {
                return default(T);
            }
            return (T)settingVal;
        }
        public T GetSetting<T>(Enum key)
        {
            // If the enum's text form is null or empty, the lookup is skipped and default(T) is
            // returned.
            string keyStr = TextualRepresentation.ToString(key);
            if (!string.IsNullOrEmpty(keyStr))
            {
                return GetSetting<T>(keyStr);
            }
            return default(T);
        }

        private object GetSettingValue(object val)
        {
            if (val is string)
            {
                string stringVal = val as string;
                // Only strings that both start and end with the marker are treated as encrypted;
                // everything else, including non-string values, is returned unchanged.
                if (stringVal.StartsWith(ENCRYPTION_PREFIX) && stringVal.EndsWith(ENCRYPTION_SUFFIX))
                {
                    // Prefix and suffix are the same text, so this single Replace strips the
                    // marker from both ends before the Base64 payload is decrypted.
                    stringVal = stringVal.Replace(ENCRYPTION_PREFIX, "");
                    return new Security(m_encryptionKey).Decrypt(stringVal);
                }
            }
            return val;
        }

        public void SetSetting(Enum key, object val)
        {
            string keyStr = TextualRepresentation.ToString(key);
            if (!string.IsNullOrEmpty(keyStr))
            {
                SetSetting(keyStr, val);
            }
        }
        /// <summary>
        /// Adds or overwrites the key in memory only; nothing reaches the file until Save.
        /// </summary>
        public void SetSetting(string key, object val)
        {
            Dictionary<string, object> settings = Settings;
            if (settings != null)
            {
                if (settings.ContainsKey(key))
                {
                    settings[key] = val;
                }
                else
                {
                    settings.Add(key, val);
                }
            }
        }

        public void SetSetting(string key, string val, bool encrypt)
        {
            if (encrypt)
            {
                // The stored form is the marker, then Base64 of the IV and ciphertext, then the
                // marker again, which GetSettingValue recognises on read.
                val = string.Format("{0}{1}{2}", ENCRYPTION_PREFIX,
                    new Security(m_encryptionKey).Encrypt(val), ENCRYPTION_SUFFIX);
            }
            SetSetting(key, val);
        }
        public void SetSetting(Enum key, string val, bool encrypt)
        {
            string keyStr = TextualRepresentation.ToString(key);
            if (!string.IsNullOrEmpty(keyStr))
            {
                SetSetting(keyStr, val, encrypt);
            }
        }

        #endregion // Public Properties

        #region Constants

        private const string ENCRYPTION_PREFIX = "xxx";
        private const string ENCRYPTION_SUFFIX = "xxx";

        #endregion // Constants

        #region Data Members

        /// <summary>
        /// Passed to the serializer on load and in Save so that FormWindowState values stored as
        /// object in the dictionary can round-trip.
        /// </summary>
        private static Type[] m_knownTypes = new Type[] { typeof(FormWindowState) };

        private Dictionary<string, object> m_settings;
        private string m_encryptionKey;
        private bool m_alwaysLoadFromFile;

        #endregion // Data Members
    }
}
