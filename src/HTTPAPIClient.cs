/*
 * Wraps UnityWebRequest for a JSON API rooted at one base address. Each verb method builds a URL
 * and request and hands them to DoRequest, which adds headers, awaits the response and reports
 * through callbacks. Get, Put and Delete send parameters in the query string, while Post sends
 * them as a form body and leaves them out of its URL. The verb methods return at once, and a
 * callback runs once the response arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class HTTPAPIClient
{
    private readonly string baseURI;

    public HTTPAPIClient(string uri)
    {
        // The trailing slash is trimmed here and the endpoint's leading slash in BuildURI, so the
        // two parts always join with exactly one slash.
        baseURI = uri.TrimEnd('/');
    }

    public void Get<T>(
        string endpoint,
        Action<long, T> onSuccess,
        Action<long, string, string> onFailure = null,
        Dictionary<string, string> parameters = null,
        Dictionary<string, string> headers = null)
    {
        DoRequest(
            UnityWebRequest.Get(BuildURI(endpoint, parameters)),
            onSuccess,
            onFailure,
            headers);
    }

    public void Post<T>(
        string endpoint,
        Action<long, T> onSuccess,
        Action<long, string, string> onFailure = null,
        Dictionary<string, string> parameters = null,
        Dictionary<string, string> headers = null)
    {
        DoRequest(
            UnityWebRequest.Post(BuildURI(endpoint), parameters),
            onSuccess,
            onFailure,
            headers);
    }

    public void Put<T>(
        string endpoint,
        Action<long, T> onSuccess,
        Action<long, string, string> onFailure = null,
        Dictionary<string, string> parameters = null,
        Dictionary<string, string> headers = null)
    {
        DoRequest(
            UnityWebRequest.Put(BuildURI(endpoint, parameters), ""),
            onSuccess,
            onFailure,
            headers);
    }

    public void Delete<T>(
        string endpoint,
        Action<long, T> onSuccess,
        Action<long, string, string> onFailure = null,
        Dictionary<string, string> parameters = null,
        Dictionary<string, string> headers = null)
    {
        DoRequest(
            UnityWebRequest.Delete(BuildURI(endpoint, parameters)),
            onSuccess,
            onFailure,
            headers);
    }

    /// <summary>
    /// Only status 200 counts as success. Any other code, including other 2xx codes, goes to
    /// onFailure, and it is dropped silently when no onFailure is given. A successful body is
    /// parsed as JSON into T with JsonUtility.
    /// </summary>
    protected async void DoRequest<T>(UnityWebRequest request, Action<long, T> onSuccess, Action<long, string, string> onFailure = null, Dictionary<string, string> headers = null)
    {
        // Add headers from the dictionary.
        if (headers != null)
        {
            foreach (KeyValuePair<string, string> header in headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
        }

        // Execute the request.
        await request.SendWebRequest();

        // Process the result.
        if (request.responseCode == 200)
        {
            T response = JsonUtility.FromJson<T>(request.downloadHandler.text);
            onSuccess(request.responseCode, response);
        }
        else
        {
            if (onFailure != null)
            {
                Debug.Log(request.uri);
                Debug.Log(request.downloadHandler.text);
                onFailure(request.responseCode, request.error, request.result.ToString());
            }
        }

        request.Dispose();
    }

    /// <summary>
    /// For example, base "host/v1/" and endpoint "/items" with parameters q = "a b" and n = "2"
    /// give "host/v1/items?q=a%20b&amp;n=2". Keys and values are escaped, and an ampersand goes
    /// before every pair but the first.
    /// </summary>
    protected string BuildURI(string endpoint, Dictionary<string, string> parameters = null)
    {
        string url = baseURI + '/' + endpoint.TrimStart('/');

        // Add parameters if any are available.
        if (parameters != null && parameters.Count > 0)
        {
            url += '?';
            bool first = true;
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                if (!first)
                {
                    url += '&';
                }
                url += Uri.EscapeDataString(parameter.Key) + '=' + Uri.EscapeDataString(parameter.Value);
                if (first)
                {
                    first = false;
                }
            }
        }

        return url;
    }
}
