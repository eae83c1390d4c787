// Replaces KMCCC's game version, which the package registry does not serve: written from the
// launcher's calls.
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;

namespace KMCCC.Launcher
{
    /// <summary>
    /// An installed game version, read from versions/&lt;id&gt;/&lt;id&gt;.json.
    /// </summary>
    public class Version
    {
        public string Id { get; private set; }

        internal string MainClass;

        internal string Assets;

        internal List<string> GameArguments = new List<string>();

        /// <summary>
        /// Each library's name, group:artifact:version, with its natives classifier for this OS, or null.
        /// </summary>
        internal List<KeyValuePair<string, string>> Libraries = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Throws when the file does not read as a version.
        /// </summary>
        internal static Version Read(string id, string jsonPath)
        {
            JsonData json = JsonMapper.ToObject(File.ReadAllText(jsonPath));
            Version version = new Version { Id = id, MainClass = (string)json["mainClass"] };
            version.Assets = json.ContainsKey("assets") ? (string)json["assets"] : "legacy";
            if (json.ContainsKey("minecraftArguments"))
            {
                version.GameArguments.AddRange(((string)json["minecraftArguments"]).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            else if (json.ContainsKey("arguments") && json["arguments"].ContainsKey("game"))
            {
                // Newer files mix plain strings with rule-bound objects; only the plain strings apply.
                foreach (JsonData argument in json["arguments"]["game"])
                {
                    if (argument.IsString)
                    {
                        version.GameArguments.Add((string)argument);
                    }
                }
            }
            if (json.ContainsKey("libraries"))
            {
                string os = Environment.OSVersion.Platform == PlatformID.Win32NT ? "windows" : Environment.OSVersion.Platform == PlatformID.MacOSX ? "osx" : "linux";
                foreach (JsonData library in json["libraries"])
                {
                    string natives = library.ContainsKey("natives") && library["natives"].ContainsKey(os) ? (string)library["natives"][os] : null;
                    if (natives != null)
                    {
                        natives = natives.Replace("${arch}", Environment.Is64BitOperatingSystem ? "64" : "32");
                    }
                    version.Libraries.Add(new KeyValuePair<string, string>((string)library["name"], natives));
                }
            }
            return version;
        }

        /// <summary>
        /// The launcher finds a listed version again by the one GetVersion returns.
        /// </summary>
        public override bool Equals(object obj)
        {
            Version other = obj as Version;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// What the version list shows.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }
    }
}
