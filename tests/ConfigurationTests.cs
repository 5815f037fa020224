/*
 * Checks that settings written as dotted section.key lines are read by section and key. A missing
 * key names itself in the error, and a missing file is refused when the service is built.
 */
using System;
using System.IO;
using Xunit;

public class ConfigurationTests
{
    [Fact]
    public void ReadsValuesBySectionAndKeyAndReportsWhatIsMissing()
    {
        string path = Path.GetTempFileName();
        // A comment line, a bare word and blank lines sit among the settings, and the reads below
        // still succeed.
        File.WriteAllText(path, "# client\nplatform.framerate = 60\nverbose\nbackend.uri=http://127.0.0.1:1/api/\n\n");
        var config = new ConfigurationService(path);
        config.Refresh();

        Assert.Equal(60, config.Get<int>("platform", "framerate"));
        Assert.Equal("http://127.0.0.1:1/api/", config.Get<string>("backend", "uri"));
        var missing = Assert.Throws<ConfigurationException>(() => config.Get<string>("install", "title"));
        Assert.Contains("install.title", missing.Message);

        File.Delete(path);
        // The file was deleted just above, so the constructor itself throws, before any Refresh.
        Assert.Throws<ArgumentException>(() => new ConfigurationService(path));
    }
}
