/*
 * Round-trip tests for the launcher's own files and for the updater argument parser. They use the
 * real local application data folder and the test binary's folder, so saving settings here
 * overwrites the settings.json found there.
 */
using WellaTia.Models;
using WellaTia.Services;

namespace Program.Tests;

public class AppPathsTests
{
    [Fact]
    public void Saved_language_loads_back()
    {
        AppPaths.SaveUserSettings(new UserSettings { Language = "ko" });
        Assert.Equal("ko", AppPaths.LoadUserSettings().Language);
        AppPaths.SaveUserSettings(new UserSettings { Language = "ja" });
        Assert.Equal("ja", AppPaths.LoadUserSettings().Language);
    }

    [Fact]
    public void Missing_launcher_json_gives_the_default_site()
    {
        // Deleting first makes the test independent of any launcher.json next to the test
        // assembly. File.Delete doesn't throw when the file is already gone.
        File.Delete(Path.Combine(AppContext.BaseDirectory, "launcher.json"));
        Assert.Equal("https://www.game-site.example/api/launcher", AppPaths.LoadLocalConfig().ConfigUrl);
    }
}

public class UpdateServiceTests
{
    /// <summary>
    /// The cases cover a flag in the middle of other arguments, an empty list, a flag with no
    /// value, and non-numeric and negative values.
    /// </summary>
    [Theory]
    [InlineData(new[] { "--updated-from", "4242" }, 4242)]
    [InlineData(new[] { "--other", "--updated-from", "17", "x" }, 17)]
    [InlineData(new string[0], 0)]
    [InlineData(new[] { "--updated-from" }, 0)]
    [InlineData(new[] { "--updated-from", "abc" }, 0)]
    [InlineData(new[] { "--updated-from", "-3" }, 0)]
    public void ParseUpdatedFrom(string[] args, int expected) =>
        Assert.Equal(expected, UpdateService.ParseUpdatedFrom(args));
}
