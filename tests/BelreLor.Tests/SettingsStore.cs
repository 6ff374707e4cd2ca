using System;
using System.IO;
using Xunit;

namespace BelreLor.Tests
{
    /// <summary>
    /// Points the user's application-data folder at an empty temp folder for one test (Mono reads
    /// it from XDG_CONFIG_HOME), so ManageCommonSettings keeps its file there. Tests that use it
    /// share a collection and so never run at the same time.
    /// </summary>
    public sealed class SettingsStore : IDisposable
    {
        private readonly string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public SettingsStore()
        {
            Folder = Path.Combine(Path.GetTempPath(), "BelreLor.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        }

        public string Folder { get; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("settings store", DisableParallelization = true)]
    public class SettingsStoreCollection
    {
    }
}
