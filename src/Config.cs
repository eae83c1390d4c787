using LitJson;
using System;
using System.IO;

namespace MMDL
{
    /// <summary>
    /// The launcher's settings, kept in config.json beside the exe. Every get reads the file and every
    /// set writes it at once, since the settings window and the launch exit right after setting.
    /// </summary>
    public static class Config
    {
        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        /// <summary>
        /// The file's form; what nothing has saved yet keeps these defaults.
        /// </summary>
        private class Settings
        {
            public string UserName;
            public string Password;
            public string JavaPath;
            public string LastVersion;
            public int MaxMemory = 1024;
        }

        private static Settings Load()
        {
            return File.Exists(FilePath) ? JsonMapper.ToObject<Settings>(File.ReadAllText(FilePath)) : new Settings();
        }

        private static void Save(Action<Settings> change)
        {
            Settings settings = Load();
            change(settings);
            File.WriteAllText(FilePath, JsonMapper.ToJson(settings));
        }

        public static string UserName
        {
            get { return Load().UserName; }
            set { Save(settings => settings.UserName = value); }
        }

        /// <summary>
        /// Null means an offline login; any stored string, even an empty one, turns on account login.
        /// </summary>
        public static string Password
        {
            get { return Load().Password; }
            set { Save(settings => settings.Password = value); }
        }

        public static string JavaPath
        {
            get { return Load().JavaPath; }
            set { Save(settings => settings.JavaPath = value); }
        }

        /// <summary>
        /// In megabytes.
        /// </summary>
        public static int MaxMemory
        {
            get { return Load().MaxMemory; }
            set { Save(settings => settings.MaxMemory = value); }
        }

        public static string LastVersion
        {
            get { return Load().LastVersion; }
            set { Save(settings => settings.LastVersion = value); }
        }
    }
}
