using System;
using System.IO;
using Microsoft.Win32;

// Tests share the registry (one process, one MONO_REGISTRY_PATH), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SmartFan.Tests
{
    /// <summary>
    /// Gives the tests a registry of their own: on first use in the process it points Mono's
    /// registry (MONO_REGISTRY_PATH, read at the first registry access) at a new temp folder;
    /// every call removes the maker's key tree so the test starts empty.
    /// </summary>
    public static class TestRegistry
    {
        #region Fields

        private const string REG_MAKER_ROOT = "SOFTWARE\\Norrano";

        private static readonly object s_locker = new object();
        private static string s_folder = null;

        #endregion

        #region Methods

        public static void Use()
        {
            lock (s_locker)
            {
                if (null == s_folder)
                {
                    s_folder = Path.Combine(Path.GetTempPath(), "smartfan-registry-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(s_folder);
                    Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", s_folder);
                }

                Registry.LocalMachine.DeleteSubKeyTree(REG_MAKER_ROOT, false);
            }
        }

        #endregion
    }
}
