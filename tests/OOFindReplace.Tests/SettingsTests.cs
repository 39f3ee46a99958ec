/*
 * Saves settings through one AppSettingsService and loads them through a fresh instance, so every
 * value has to round-trip through the settings file. The test environment redirects that file
 * under its own per-process root.
 */
using OOFindReplace.DocumentProcessing.Services;
using Xunit;

namespace OOFindReplace.Tests;

[Collection("App services")]
public class SettingsTests
{
    [Fact]
    public async Task SavedSettingsAreLoadedByANewInstance()
    {
        await new AppSettingsService().SaveAsync(new AppSettings
        {
            BackupDirectory = "/tmp/backups",
            SofficePathOverride = "/usr/bin/soffice",
            RemoveWriterHeaders = true,
            ReplaceFooterSourceFile = "/tmp/footer.odt",
        });

        var loaded = await new AppSettingsService().LoadAsync();

        Assert.Equal("/tmp/backups", loaded.BackupDirectory);
        Assert.Equal("/usr/bin/soffice", loaded.SofficePathOverride);
        Assert.True(loaded.RemoveWriterHeaders);
        Assert.False(loaded.RemoveWriterFooters);
        Assert.Equal("/tmp/footer.odt", loaded.ReplaceFooterSourceFile);
        Assert.StartsWith(TestEnvironment.Root, AppSettingsService.SettingsFilePath);
        // Writes default settings back, so later tests in the same collection start from defaults.
        await new AppSettingsService().SaveAsync(new AppSettings());
    }
}
