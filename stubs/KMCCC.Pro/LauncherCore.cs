// Replaces KMCCC's launcher core, which the package registry does not serve: written from the
// launcher's calls.
using KMCCC.Authentication;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace KMCCC.Launcher
{
    public enum ErrorType
    {
        NoJAVA,
        AuthenticationFailed,
        UncompressingFailed,
        Unknown
    }

    public class LaunchOptions
    {
        public Version Version { get; set; }

        /// <summary>
        /// In megabytes.
        /// </summary>
        public int MaxMemory { get; set; }

        public IAuthenticator Authenticator { get; set; }

        /// <summary>
        /// Only null, a plain launch, is known.
        /// </summary>
        public object Mode { get; set; }
    }

    public class LaunchResult
    {
        public bool Success { get; set; }

        public ErrorType ErrorType { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Lists and launches the versions in the .minecraft folder beside the exe.
    /// </summary>
    public class LauncherCore
    {
        private readonly string gameRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".minecraft");

        public string JavaPath { get; set; }

        public static LauncherCore Create()
        {
            return new LauncherCore();
        }

        public IEnumerable<Version> GetVersions()
        {
            string versionsDir = Path.Combine(gameRoot, "versions");
            if (!Directory.Exists(versionsDir))
            {
                return Enumerable.Empty<Version>();
            }
            return Directory.GetDirectories(versionsDir).Select(dir => GetVersion(Path.GetFileName(dir))).Where(version => version != null).ToList();
        }

        /// <summary>
        /// Null when the version is not installed or its file does not read as a version.
        /// </summary>
        public Version GetVersion(string id)
        {
            string jsonPath = Path.Combine(gameRoot, "versions", id, id + ".json");
            try
            {
                return File.Exists(jsonPath) ? Version.Read(id, jsonPath) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public LaunchResult Launch(LaunchOptions options)
        {
            if (!File.Exists(JavaPath))
            {
                return new LaunchResult { ErrorType = ErrorType.NoJAVA, ErrorMessage = "Java not found: " + JavaPath };
            }
            AuthenticationInfo auth = options.Authenticator.Authenticate();
            if (auth.Error != null)
            {
                return new LaunchResult { ErrorType = ErrorType.AuthenticationFailed, ErrorMessage = auth.Error };
            }
            Version version = options.Version;
            string versionDir = Path.Combine(gameRoot, "versions", version.Id);
            string nativesDir = Path.Combine(versionDir, version.Id + "-natives");
            try
            {
                foreach (KeyValuePair<string, string> library in version.Libraries.Where(library => library.Value != null))
                {
                    using (ZipArchive jar = ZipFile.OpenRead(LibraryPath(library.Key, library.Value)))
                    {
                        foreach (ZipArchiveEntry entry in jar.Entries.Where(entry => entry.Name.Length > 0 && !entry.FullName.StartsWith("META-INF/")))
                        {
                            string target = Path.Combine(nativesDir, entry.FullName);
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return new LaunchResult { ErrorType = ErrorType.UncompressingFailed, ErrorMessage = e.Message, Exception = e };
            }

            string assetsDir = Path.Combine(gameRoot, "assets");
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "${auth_player_name}", auth.DisplayName },
                { "${version_name}", version.Id },
                { "${game_directory}", gameRoot },
                { "${assets_root}", assetsDir },
                { "${game_assets}", assetsDir },
                { "${assets_index_name}", version.Assets },
                { "${auth_uuid}", auth.UUID.ToString("N") },
                { "${auth_access_token}", auth.AccessToken },
                { "${user_type}", auth.UserType },
                { "${user_properties}", "{}" }
            };
            List<string> classPath = version.Libraries.Select(library => LibraryPath(library.Key, null)).ToList();
            classPath.Add(Path.Combine(versionDir, version.Id + ".jar"));
            List<string> arguments = new List<string> { "-Xmx" + options.MaxMemory + "M", "-Djava.library.path=" + nativesDir, "-cp", string.Join(Path.PathSeparator.ToString(), classPath), version.MainClass };
            arguments.AddRange(version.GameArguments.Select(argument => values.Aggregate(argument, (text, value) => text.Replace(value.Key, value.Value))));
            try
            {
                string commandLine = string.Join(" ", arguments.Select(argument => argument.Contains(" ") ? "\"" + argument + "\"" : argument));
                Process.Start(new ProcessStartInfo(JavaPath, commandLine) { WorkingDirectory = gameRoot, UseShellExecute = false });
                return new LaunchResult { Success = true };
            }
            catch (Exception e)
            {
                return new LaunchResult { ErrorType = ErrorType.Unknown, ErrorMessage = e.Message, Exception = e };
            }
        }

        /// <summary>
        /// The jar of a library named group:artifact:version[:classifier] under libraries/, with the
        /// natives classifier when one is given.
        /// </summary>
        private string LibraryPath(string name, string natives)
        {
            string[] parts = name.Split(':');
            string file = string.Join("-", parts.Skip(1).Concat(new[] { natives }).Where(part => part != null)) + ".jar";
            return Path.Combine(gameRoot, "libraries", parts[0].Replace('.', Path.DirectorySeparatorChar), parts[1], parts[2], file);
        }
    }
}
