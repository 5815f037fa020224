/*
 * Reads typed settings from a key=value file, using keys of the form "section.key", such as
 * "install.title". The constructor only checks that the file exists. Refresh must load the entries
 * before Get is used.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ConfigurationService : Configuration
{
    private readonly string path;
    public IDictionary<string, string> entries;

    public ConfigurationService(string path)
    {
        if (!File.Exists(path))
        {
            throw new ArgumentException("Configuration file not found");
        }
        this.path = path;
    }

    public T Get<T>(string section, string key)
    {
        string sectionKey = $"{section}.{key}";
        if (!entries.ContainsKey(sectionKey))
        {
            throw new ConfigurationException(sectionKey);
        }

        // Convert.ChangeType throws if the text cannot be converted to T.
        return (T)Convert.ChangeType(entries[sectionKey], typeof(T));
    }

    public void Refresh()
    {
        entries = ConfFileParser.Load(path);
    }
}
