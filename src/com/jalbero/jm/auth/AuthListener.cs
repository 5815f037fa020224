/*
 * Callbacks for login and logout, plus the start, cancellation, success or failure of an auth
 * action, which is NONE, LOG_IN or FETCH_DATA.
 */
namespace com.jalbero.jm.auth
{
    public interface AuthListener
    {
        public enum Action
        {
            NONE,
            LOG_IN,
            FETCH_DATA
        }

        void OnLoggedIn(string uid);

        void OnLoggedOut();

        void OnActionStarted(Action action);

        void OnActionCancelled(Action action, string message);

        void OnActionSucceeded(Action action, string message);

        void OnActionFailed(Action action, long code, string message, string error);
    }
}
