/*
 * Keeps one in-memory copy of the user's settings, loaded from the registry key when Instance is
 * first read and written back only by Save. Every caller of Instance shares that object, so values
 * set by one form are seen by others before any save.
 */
using Microsoft.Win32;

namespace iMiniArchiver
{
    /// <summary>
    /// The settings of the current user, kept under HKEY_CURRENT_USER\Software\valdeVan\MiniArchiver
    /// and read on first use.
    /// </summary>
    internal class ConfigurationHolder
    {
        private const string KEY_NAME = @"Software\valdeVan\MiniArchiver";

        public string Host { get; set; }
        public string SecondaryHost { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DefaultPassword { get; set; }
        public int RetentionDays { get; set; }

        internal ConfigurationHolder()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_NAME);
            // With no key yet, the strings stay null and RetentionDays stays 0.
            if (key != null)
            {
                Host = (string)key.GetValue("Host");
                SecondaryHost = (string)key.GetValue("SecondaryHost");
                UserName = (string)key.GetValue("UserName");
                Password = (string)key.GetValue("Password");
                DefaultPassword = (string)key.GetValue("DefaultPassword");
                RetentionDays = (int)key.GetValue("RetentionDays", 0);
                key.Close();
            }
        }

        public void Save()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_NAME);
            // RegistryKey.SetValue rejects null values, so unset strings are stored as empty and
            // come back as "" rather than null after a reload.
            key.SetValue("Host", Host ?? "");
            key.SetValue("SecondaryHost", SecondaryHost ?? "");
            key.SetValue("UserName", UserName ?? "");
            key.SetValue("Password", Password ?? "");
            key.SetValue("DefaultPassword", DefaultPassword ?? "");
            // It is stored as a DWord so the constructor's int cast reads it back.
            key.SetValue("RetentionDays", RetentionDays, RegistryValueKind.DWord);
            key.Close();
        }

        private static ConfigurationHolder _instance = null;

        public static ConfigurationHolder Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ConfigurationHolder();
                return _instance;
            }
        }
    }
}
