/// <summary>
/// Interface for reading a typed value by section and key, plus Refresh.
/// </summary>
public interface Configuration
{
    T Get<T>(string section, string key);

    void Refresh();
}
