/*
 * Binds an HTTP client to one base URI and offers one method per backend endpoint. Each method
 * forwards a path, the success and failure callbacks, an optional parameter dictionary and
 * optional headers to HTTPAPIClient's Get or Post, and returns nothing. Results arrive only
 * through those callbacks. Contract nests the response shapes: every envelope carries a string
 * code and message, the data variants add a typed payload, and the Serializable classes describe
 * those payloads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * (BACKEND) API client 
 */
public class BackendAPI
{
    /**
     * Request handler contract
     */
    public interface IRequestHandler<T>
    {
        /**
         * Get the authentication token to be included in requests.
         */
        string GetAuthToken();
        /** 
         * Called on successful :request with code and parsed :response.
         * A successful response is well-formed and with HTTP response code :200.
         */
        void OnSuccess(long code, T response);
        /** 
         * Called on failed :request with optional Web :code (or -1 if unavailable).
         * Additional :error info and T :response string may be available.
         */
        void OnFailure(long code, string error, string result);
    }

    /**
     * Backend Contract
     */
    public static class Contract
    {
        /// <summary>
        /// Fields shared by every envelope; this code is a string and is separate from the numeric
        /// HTTP code passed to the callbacks.
        /// </summary>
        public abstract class BaseResponse
        {
            public string code;
            public string message;
        }
        /// <summary>
        /// Envelope with a typed payload; each empty subclass below fixes T to one payload, giving
        /// one response class per endpoint.
        /// </summary>
        public abstract class BaseResponseWithData<T> : BaseResponse
        {
            public T data;
        }
        /// <summary>
        /// Envelope without a payload, carrying only code and message.
        /// </summary>
        public class StandardResponse : BaseResponse
        {
        }
        public class PingResponse : BaseResponseWithData<BackendInfo>
        { }
        public class AuthInfoResponse : BaseResponseWithData<AuthInfo>
        { }
        public class UserInfoResponse : BaseResponseWithData<UserInfo>
        { }
        public class MeResponse : BaseResponseWithData<MeInfo>
        { }
        public class WorldListResponse : BaseResponseWithData<WorldInfoFull[]>
        { }
        public class WorldInfoResponse : BaseResponseWithData<WorldInfoFull>
        { }
        public class CollectionListResponse : BaseResponseWithData<CollectionInfo[]>
        { }
        public class AssetListResponse : BaseResponseWithData<AssetInfo[]>
        { }
        public class WorldAccessResponse : BaseResponseWithData<WorldAccessInfo>
        { }

        /// <summary>
        /// Payload of PingResponse; every field, including now, is kept as a string.
        /// </summary>
        [Serializable]
        public class BackendInfo
        {
            public string ver;
            public string host;
            public string tz;
            public string now;
        }
        /// <summary>
        /// Payload of AuthInfoResponse, returned by AuthenticateUser; auth is a single string.
        /// </summary>
        [Serializable]
        public class AuthInfo
        {
            public string auth;
        }
        /// <summary>
        /// Also serves as the auth user type: GetDisplayName returns alias, and email is used both
        /// as the email and as the unique id.
        /// </summary>
        [Serializable]
        public class UserInfo : com.jalbero.jm.auth.AuthUser
        {
            public string email;
            public string alias;
            public string name_first;
            public string name_last;
            public string organization;
            public int access;
            /// <summary>
            /// Timestamps and the login IP are numbers (long), not strings.
            /// </summary>
            public long created_on;
            public long last_login_on;
            public long last_login_ip;

            public string GetDisplayName()
            {
                return alias;
            }

            public string GetEmail()
            {
                return email;
            }

            /// <summary>
            /// The unique id is the email, so a user whose email changes gets a different id.
            /// </summary>
            public string GetUId()
            {
                return email;
            }
        }
        /// <summary>
        /// Payload of MeResponse: like UserInfo, but me takes the place of email and an int active
        /// field is added.
        /// </summary>
        [Serializable]
        public class MeInfo
        {
            public string me;
            public string alias;
            public string name_first;
            public string name_last;
            public string organization;
            public int access;
            public long created_on;
            public long last_login_on;
            public long last_login_ip;
            public int active;
        }
        /// <summary>
        /// Same fields as WorldInfoFull; none of the response classes here use this summary type.
        /// </summary>
        [Serializable]
        public class WorldInfoSummary
        {
            public string uuid;
            public string name;
            public string description;
            public string owner;
            public string home;
            public string host;
            public int port;
            public int up;
        }
        /// <summary>
        /// World record used as an array by WorldListResponse and singly by WorldInfoResponse; host
        /// and port are separate fields, and up is an int.
        /// </summary>
        [Serializable]
        public class WorldInfoFull
        {
            public string uuid;
            public string name;
            public string description;
            public string owner;
            public string home;
            public string host;
            public int port;
            public int up;
        }
        /// <summary>
        /// Both CollectionInfo and AssetInfo embed a LicenseInfo with a title, text and url.
        /// </summary>
        [Serializable]
        public class CollectionInfo
        {
            public string uri;
            public string name;
            public string description;
            public string organization;
            public string curator;
            public string contact;
            public string homepage;
            public LicenseInfo license;
        }
        [Serializable]
        public class AssetInfo
        {
            public string title;
            public string assetID;
            public string description;
            public string author;
            public string contentType;
            public string homepage;
            public string assetURI;
            public string previewURI;
            public float scale;
            public LicenseInfo license;
        }
        [Serializable]
        public class WorldAccessInfo
        {
            public string access;
        }
        [Serializable]
        public class LicenseInfo
        {
            public string title;
            public string text;
            public string url;
        }
    }

    /// <summary>
    /// One client serves every request; it is created in the constructor and never replaced.
    /// </summary>
    private readonly HTTPAPIClient client;

    /**
     * Create a BackendAPI client.
    */
    public BackendAPI(string uri)
    {
        // uri goes to HTTPAPIClient unchanged; the endpoint methods pass only paths.
        this.client = new HTTPAPIClient(uri);
    }

    /**
     * Perform API `GET /info` request to get backend server info.
     */
    public void Ping(Action<long, BackendAPI.Contract.PingResponse> onSuccess, Action<long, string, string> onFailure = null)
    {
        // Ping sends no Authorization header, only the path and the callbacks.
        this.client.Get<BackendAPI.Contract.PingResponse>(
            "info",
            onSuccess, onFailure
        );
    }

    /**
     * Perform API `POST /user/:user/auth` request to authenticate a user.
     */
    public void AuthenticateUser(string user, string password, Action<long, BackendAPI.Contract.AuthInfoResponse> onSuccess, Action<long, string, string> onFailure = null)
    {
        // The user name becomes a path segment as given. The password travels in the parameter
        // dictionary, and the trailing null leaves the headers unset, so no bearer token is sent.
        this.client.Post<BackendAPI.Contract.AuthInfoResponse>(
            "user/" + user + "/auth",
            onSuccess, onFailure,
            new Dictionary<string, string>
            {
                { "password", password },
            },
            null
        );
    }

    /**
     * Perform API `GET /me` request to get info about the current user (with :bearer).
     */
    public void GetMe<T>(string bearer, Action<long, BackendAPI.Contract.MeResponse> onSuccess, Action<long, string, string> onFailure = null)
    {
        // No parameters (null); the Authorization header is "Bearer " followed by the token, and
        // the same pattern repeats in the calls below.
        this.client.Get<BackendAPI.Contract.MeResponse>(
            "me",
            onSuccess, onFailure,
            null,
            new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + bearer }
            }
        );
    }

    /**
     * Perform API `GET /user/:user` request to get user info.
     */
    public void GetUserProfile(string user, string bearer, Action<long, BackendAPI.Contract.UserInfoResponse> onSuccess, Action<long, string, string> onFailure = null)
    {
        // user is appended directly after "user/" to form the path.
        this.client.Get<BackendAPI.Contract.UserInfoResponse>(
            "user/" + user,
            onSuccess, onFailure,
            null,
            new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + bearer }
            }
        );
    }

    /**
     * Perform API `GET /worlds` request to get available worlds.
     */
    public void GetWorlds(string bearer, Action<long, BackendAPI.Contract.WorldListResponse> onSuccess, Action<long, string, string> onFailure = null)
    {
        // Success delivers a WorldListResponse whose data is a WorldInfoFull array.
        this.client.Get<BackendAPI.Contract.WorldListResponse>(
            "worlds",
            onSuccess, onFailure,
            null,
            new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + bearer }
            }
        );
    }

    /**
     * Perform API `GET /collections` request to get available collections.
     */
    public void GetCollections(string bearer, Action<long, BackendAPI.Contract.CollectionListResponse> onSuccess, Action<long, string, string> onFailure = null)
    {
        this.client.Get<BackendAPI.Contract.CollectionListResponse>(
            "collections",
            onSuccess, onFailure,
            null,
            new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + bearer }
            }
        );
    }

    /**
     * Perform API `/me/access/world/:worldId` request to get user access for the given :worldID.
     */
    public void GetWorldAccess(string bearer, string worldId, Action<long, BackendAPI.Contract.WorldAccessResponse> onSuccess, Action<long, string, string> onFailure = null)
    {
        // worldId is appended after "/me/access/world/"; the returned access value is a string.
        this.client.Get<BackendAPI.Contract.WorldAccessResponse>(
            "/me/access/world/" + worldId,
            onSuccess, onFailure,
            null,
            new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + bearer }
            }
        );
    }

    /**
     * Perform API `GET /me` request to get logged in user info.
     */
    public void GetMe(BackendAPI.IRequestHandler<BackendAPI.Contract.MeResponse> handler)
    {
        // The token is read from handler.GetAuthToken() when the request is built, and the
        // handler's OnSuccess and OnFailure are passed as method groups, so their signatures must
        // match the callback types.
        this.client.Get<BackendAPI.Contract.MeResponse>(
            "/me",
            handler.OnSuccess, handler.OnFailure,
            null,
            new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + handler.GetAuthToken() }
            }
        );
    }
}
