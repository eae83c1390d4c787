/*
 * Tests Config against the real config.json in the tests' base folder, the same path Config itself
 * uses. The constructor and Dispose both delete that file, so each test starts with no file and
 * leaves none behind. The tests check the defaults, values read back from a hand-written file, and
 * a null-or-empty round trip through the file.
 */
using System;
using System.IO;
using Xunit;

namespace MMDL.Tests
{
    /// <summary>
    /// Config keeps config.json beside the running assembly, here the tests' own folder.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        private readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        public ConfigTests()
        {
            // Deleting a missing file is not an error, so this also works when no earlier test
            // left a file.
            File.Delete(file);
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void WithNoFileGivesTheDefaults()
        {
            Assert.Null(Config.UserName);
            Assert.Null(Config.Password);
            Assert.Null(Config.JavaPath);
            Assert.Null(Config.LastVersion);
            Assert.Equal(1024, Config.MaxMemory);
        }

        [Fact]
        public void ValuesSetComeBackFromTheFile()
        {
            // The file is written directly, not through the setters, so the getters are checked on
            // their own. The doubled backslashes in the JSON read back as single ones.
            File.WriteAllText(file, "{\"UserName\":\"Steve\",\"Password\":null,\"JavaPath\":\"C:\\\\Java\\\\javaw.exe\",\"LastVersion\":\"1.8.9\",\"MaxMemory\":2048}");
            Assert.Equal("Steve", Config.UserName);
            Assert.Equal(@"C:\Java\javaw.exe", Config.JavaPath);
            Assert.Equal(2048, Config.MaxMemory);

            Config.LastVersion = "1.12.2";
            Config.MaxMemory = 3072;
            Assert.Contains("1.12.2", File.ReadAllText(file));
            Assert.Equal("1.12.2", Config.LastVersion);
            Assert.Equal(3072, Config.MaxMemory);
            // UserName survives the two sets because each set loads the whole file, changes one
            // field and writes everything back.
            Assert.Equal("Steve", Config.UserName);
        }

        [Fact]
        public void PasswordKeepsNullAndEmptyApart()
        {
            // Each assignment writes the file and each read loads it again, so this checks that ""
            // and null stay distinct after a trip through JSON.
            Config.Password = "";
            Assert.Equal("", Config.Password);
            Config.Password = null;
            Assert.Null(Config.Password);
        }
    }
}
