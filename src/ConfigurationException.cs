/*
 * Exception for a missing or invalid configuration key, with the key quoted in its message.
 */
using System;

public class ConfigurationException : Exception
{
    public ConfigurationException(string key) : base("Invalid or missing configuration key \"" + key + "\"")
    {

    }
}
