/*
 * Wraps UnityWebRequest GET calls as coroutines that hand their outcome to a callback. The first
 * public overload returns the response text, or an empty string on a network or HTTP error. The
 * file and typed overloads both yield to the private coroutine, which sets an optional timeout,
 * logs the URL and runs its handler only on success. The file variant keeps raw bytes and the
 * generic one parses JSON with Newtonsoft. Their callbacks still run on failure and then receive
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Briralix
{
    public static class NetworkManager
    {
        public static IEnumerator GetRequestCoroutine(string url, Action<string> callback)
        {
            var result = string.Empty;

            using (var www = UnityWebRequest.Get(url))
            {
                yield return www.SendWebRequest(); 

                if (www.isNetworkError || www.isHttpError)
                {
                    DebugManager.Log(www.error);
                }
                else
                {
                    // Show results as text
                    result = www.downloadHandler.text;
                }
            }

            // Runs after the request is disposed, on success or failure; after an error it
            // receives the empty string.
            callback(result);
        }

        public static IEnumerator GetFileRequestCoroutine(string url, Action<byte[]> callback, int timeout = 10)
        {
            byte[] result = null;

            yield return GetRequestCoroutine(url, (downloadHandler, headers) =>
            {
                var hasCharset = false;

                if (headers.TryGetValue("Content-Type", out var contentType))
                {
                    // A Content-Type that names a charset, such as "text/html; charset=utf-8", is
                    // logged as an error and its bytes are not kept, so the callback receives
                    // null.
                    if (contentType.ToLower().Contains("charset"))
                    {
                        hasCharset = true;
                    }
                }

                if (hasCharset)
                {
                    DebugManager.LogErrorFormat("GetFileRequestCoroutine -> ContentTypeError -> url = {0}\r\n{1}",
                        url, "Content-Type = charset");
                }
                else
                {
                    result = downloadHandler.data;
                }
            }, timeout, true );
            
            callback?.Invoke(result);
        }

        public static IEnumerator GetRequestCoroutine<T>(string url, Action<T> callback, int timeout = -1, bool ignoreErrors = true) where T : class
        {
            T result = null;

            yield return GetRequestCoroutine(url, (downloadHandler, _) =>
            {
                try
                {
                    if (ignoreErrors)
                    {
                        var settings = new JsonSerializerSettings();
                        // Marking each error handled lets Json.NET skip values it cannot convert
                        // instead of throwing, so a partly invalid payload can still yield an
                        // object.
                        settings.Error = (se, ev) => { ev.ErrorContext.Handled = true; };
                        result = JsonConvert.DeserializeObject<T>(downloadHandler.text, settings);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<T>(downloadHandler.text);
                    }
                }
                catch (Exception e)
                {
                    // On any exception the result stays null, and the callback below still runs
                    // with it.
                    DebugManager.LogErrorFormat("GetRequestCoroutine -> DeserializeError -> url = {0}", url);
                    DebugManager.LogException(e);
                }
            }, timeout, false);
            
            callback?.Invoke(result);
        }

        private static IEnumerator GetRequestCoroutine(string url, Action<DownloadHandler, Dictionary<string, string>> callback,
            int timeout = -1, bool waitFrameBeforeDispose = false)
        {
            var www = UnityWebRequest.Get(url);
            // Zero or a negative value keeps UnityWebRequest's default timeout; a positive value
            // is in seconds.
            if (timeout > 0)
                www.timeout = timeout;

            DebugManager.LogFormat("GetRequestCoroutine: {0}", url);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                DebugManager.LogErrorFormat("GetRequestCoroutine -> NetworkError -> url = {0}\r\n{1}", url, www.error);
            }
            else
            {
                // The handler is skipped on error, so the callers' result stays null; headers are
                // passed for the Content-Type check.
                callback?.Invoke(www.downloadHandler, www.GetResponseHeaders());
            }

            if (waitFrameBeforeDispose)
                yield return null;
            www.Dispose();
        }
    }
}
