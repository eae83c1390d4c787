using Costura;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace MMDL.Tests
{
    public class AssemblyLoaderTests
    {
        [Fact]
        public void LoadsTheLibrariesFromInsideTheExe()
        {
            // What the runtime does when the exe's module loads: its initializer attaches the loader,
            // so a plain load by name finds the library though no file of it lies beside the exe.
            RuntimeHelpers.RunModuleConstructor(typeof(Config).Module.ModuleHandle);
            Assert.NotNull(Type.GetType("KMCCC.Launcher.LauncherCore, KMCCC.Pro"));

            foreach (string name in new[] { "KMCCC.Pro", "MahApps.Metro" })
            {
                Assembly assembly = AssemblyLoader.ResolveAssembly(name + ", Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
                Assert.Equal(name, assembly.GetName().Name);
                Assert.Equal("", assembly.Location);
            }
            Assert.Null(AssemblyLoader.ResolveAssembly("System.Windows.Nothing"));
        }
    }
}
