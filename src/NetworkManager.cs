/*
 * Static UnityWebRequest GET helpers that run as coroutines, and each one ends by handing one
 * value to its callback: the response text, the raw bytes, or a Newtonsoft.Json object. Failures
 * are logged and reported as an empty string or null rather than thrown, so callers have to test
 * the value. A positive timeout, in seconds, is applied to the request; zero or less leaves it
 * unset.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Random = System.Random;

public static class NetworkManager
{
    /// <summary>
    /// No timeout is set, and the text is returned without checking the content type.
    /// </summary>
    public static IEnumerator GetRequestCoroutine(string url, Action<string> callback)
    {
        string result = string.Empty;
        using(var www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                DebugManager.Log(www.error);
            }
            else
            {
                result = www.downloadHandler.text;
            }
        }
        
        callback(result);
    }
    
    public static IEnumerator GetFileRequestCoroutine(string url, Action<byte[]> callback, int timeout = 10)
    {
        byte[] result = null;
        using(var www = UnityWebRequest.Get(url))
        {
            if (timeout > 0)
            {
                www.timeout = timeout;
            }

            DebugManager.Log($"GetFileRequestCoroutine: {url}");

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                DebugManager.LogError($"GetRequestCoroutine -> url = {url}\r\n{www.error}");
            }
            else if (!www.GetResponseHeader("Content-Type").Contains("charset"))
            {
                result = www.downloadHandler.data;
            }
            else
            {
                DebugManager.LogError($"GetFileRequestCoroutine -> url = {url}\r\n Content-Type = charset");
            }

        }
        
        callback(result);
    }    
    public static IEnumerator GetRequestCoroutine<T>(string url, Action<T> callback, int timeout = -1) where T : class
    {
        T result = null;
        using(var www = UnityWebRequest.Get(url))
        {
            if (timeout > 0)
            {
                www.timeout = timeout;
            }

            yield return www.SendWebRequest();

            DebugManager.Log($"GetRequestCoroutine: {url}");

            if (www.isNetworkError || www.isHttpError)
            {
                DebugManager.LogError($"GetRequestCoroutine -> url = {url}\r\n{www.error}");
            }
            else
            {
                try
                {
                    // The Error handler marks each serializer error as handled, so a bad member is
                    // skipped and deserialization continues; the catch covers whatever still
                    // throws.
                    var serializers = new JsonSerializerSettings
                    {
                        Error = (se, ev) =>
                        {
                            ev.ErrorContext.Handled = true;
                        }
                    };

                    result = JsonConvert.DeserializeObject<T>(www.downloadHandler.text, serializers);
                }
                catch (Exception e)
                {
                    DebugManager.LogError($"GetRequestCoroutine -> url = {url}");
                    DebugManager.LogException(e);
                }
            }
        }
        
        // Invoked after the request is disposed; the result was already copied out of the download
        // handler.
        callback(result);
    }
}
