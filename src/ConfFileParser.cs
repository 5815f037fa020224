/*
 * Reads a key=value text file into a dictionary, trimming each line and skipping blank lines,
 * lines starting with '#', and lines without '='.
 */
using System.Collections.Generic;
using System.IO;

public static class ConfFileParser
{
    public static IDictionary<string, string> Load(string path)
    {
        Dictionary<string, string> entries = new Dictionary<string, string>();

        using (StreamReader reader = new StreamReader(path))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line[0] == '#' || !line.Contains('='))
                {
                    continue;
                }

                // The split happens at the first '=' only, so "a=b=c" gives key "a" and value
                // "b=c".
                string[] kv = line.Split('=', 2);

                // A repeated key overwrites the earlier value.
                entries[kv[0].Trim()] = kv[1].Trim();
            }
        }

        return entries;
    }
}
