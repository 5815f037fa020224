/*
 * Interface exposing a user's display name, email and UId as strings.
 */
namespace com.jalbero.jm.auth
{
    public interface AuthUser
    {
        string GetDisplayName();

        string GetEmail();

        string GetUId();
    }
}
