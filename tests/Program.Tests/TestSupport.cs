using System.Runtime.CompilerServices;

// I18n.Lang, launcher.json beside the test binaries and the data folder are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests;

internal static class TestSupport
{
    /// <summary>Points the local application data folder (settings, log, language file) at a temp folder.</summary>
    [ModuleInitializer]
    internal static void UseTempDataFolder() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("program-tests-data").FullName);
}

/// <summary>A temp folder removed at the end of the test.</summary>
internal sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("program-tests").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
