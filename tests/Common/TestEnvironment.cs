using System;
using System.IO;

namespace Tests.Common
{
    /// <summary>
    /// Points Mono's file-backed registry at a folder of this test run before anything reads it.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "vocom-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
        }

        public static void Init() { }
    }
}
