/*
 * Interface with a single IsInitialized check that returns a bool.
 */
namespace com.jalbero.jm
{
    public interface Initializable
    {
        bool IsInitialized();
    }
}
