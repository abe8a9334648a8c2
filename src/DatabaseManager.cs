/*
 * Fetches the game's remote data sets from a list of backend servers into RuntimeGameConfig.
 * ReadConfigs runs ReadConfigsCoroutine, which loads the version table and the server list first,
 * then every other data set whose version is out of date, and finally sets Status to Connected.
 * Each fetch passes through GetDataCoroutine, which falls back across servers, then
 * GetValueCoroutine and NetworkManager.GetRequestCoroutine, which return a deserialized object or
 * null. The selected server is the static RuntimeGameConfig.Server, which GetValue and
 * ChangeServer also use.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Zenject;

public class DatabaseManager
{
    [Inject]
    private readonly RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private readonly GameConfig _gameConfig;
    
    [Inject]
    private readonly GlobalCoroutineManager _globalCoroutineManager;
    
    // Connectivity - пытаемся соединиться с сервером
    // Connected - приложение подключено к серверу
    // Disconnected - не можем подключиться к серверу
    public static GameEnums.DatabaseStatus Status = GameEnums.DatabaseStatus.Connectivity;
    
    /// <summary>
    /// Returns at once. Status turns Connected only when ReadConfigsCoroutine ends, whether or not
    /// the internet check passed or any request succeeded.
    /// </summary>
    public void ReadConfigs()
    {
        DebugManager.Log($"ReadConfigs from Database");

        _globalCoroutineManager.StartCoroutine(ReadConfigsCoroutine(() =>
        {
            Status = GameEnums.DatabaseStatus.Connected;
        }));
    }

    /// <summary>
    /// Starts the server-fallback fetch without waiting for it; ReadConfigsCoroutine uses it for
    /// the data sets it loads in parallel.
    /// </summary>
    private void GetData<T>(
        GameEnums.GameConfigs config,
        Action<T, bool> callback = null,
        int timeout = 10) where T : class
    {
        _globalCoroutineManager.StartCoroutine(GetDataCoroutine(config, callback, timeout));
    }

    /// <summary>
    /// Tries servers in list order until one returns a non-null object, then passes that object
    /// with a flag that is true when that server differs from the one selected before the call.
    /// Example: B is selected and the list is [A, B]; A answers, so the flag is true and A becomes
    /// the selected server. If no server answers, null and false are reported through SafeInvoke.
    /// </summary>
    private IEnumerator GetDataCoroutine<T>(GameEnums.GameConfigs config,
                                            Action<T, bool> callback = null,
                                            int timeout = 10) where T : class
    {
        // With no selection yet, the default server counts as the previous one for that flag.
        if (string.IsNullOrEmpty(RuntimeGameConfig.Server))
        {
            RuntimeGameConfig.Server = _gameConfig.DefaultServer;
        }
                
        var oldServer = RuntimeGameConfig.Server;

        // A missing or empty list becomes one that holds only the default server, so the loop has
        // at least one candidate.
        if (_runtimeGameConfig.Servers.Servers == null || _runtimeGameConfig.Servers.Servers.Count == 0)
        {
            _runtimeGameConfig.Servers.Servers = new() { _gameConfig.DefaultServer };
        }
        
        var goodResponse = false;

        foreach(var server in _runtimeGameConfig.Servers.Servers)
        {
            var tempServer = server;
            // Waits for this server's request before trying the next one; GetGameConfigValue turns
            // the config enum into the request path.
            yield return _globalCoroutineManager.StartCoroutine(GetDataCoroutine(tempServer, _gameConfig.GetGameConfigValue(config), (T result) =>
                {
                    if (result != null)
                    {
                        callback?.Invoke(result, oldServer != tempServer);
                        goodResponse = true;
                    }
                }, 
                timeout));

            // goodResponse is set inside the awaited request's callback, so it reflects this
            // server only; the first success is stored and ends the loop.
            if (goodResponse)
            {
                RuntimeGameConfig.Server = server;
                yield break;
            }
        }
                
        // Reached only when every server failed; the callers' lambdas then keep their stored data.
        callback.SafeInvoke(null, false);
    }
    
    /// <summary>
    /// Forwards GetValueCoroutine's result, which is null when the request or deserialization
    /// fails.
    /// </summary>
    private IEnumerator GetDataCoroutine<T>(string server, string config, Action<T> callback = null, int timeout = 10) where T : class
    {
        yield return _globalCoroutineManager.StartCoroutine(GetValueCoroutine(server, config, (T result) =>
        {
            callback.SafeInvoke(result);
        }, timeout));
    }

    /// <summary>
    /// Uses the selected server only, with no fallback and no request timeout set.
    /// </summary>
    public void GetValue<T>(string method, Action<T> callback) where T : class
    {
        _globalCoroutineManager.StartCoroutine(GetValueCoroutine(RuntimeGameConfig.Server, method, callback));
    }

    public void GetValue<T>(string server, string method, Action<T> callback) where T : class
    {
        _globalCoroutineManager.StartCoroutine(GetValueCoroutine(server, method, callback));
    }

		/// <summary>
		/// A timeout of zero or less leaves the request timeout unset. The URL is plain
		/// concatenation, so server and ServerApi must carry their own separators.
		/// </summary>
		private IEnumerator GetValueCoroutine<T>(string server, string method, Action<T> callback, int timeout = -1) where T : class
    {
        yield return _globalCoroutineManager.StartCoroutine(NetworkManager.GetRequestCoroutine(server + _gameConfig.ServerApi + method, callback, timeout));
    }

    /// <summary>
    /// Probes every server except the current one with a one-second request for the server list;
    /// only whether the result is non-null matters. The first server to answer becomes the
    /// selection and the callback gets true, because the flag compares against the current server,
    /// which the filter already removed. If no server answers, the callback gets false. The caller
    /// must run the returned enumerator as a coroutine.
    /// </summary>
    public IEnumerator ChangeServer(Action<bool> callback)
    {
        var oldServer = RuntimeGameConfig.Server;
        var goodResponse = false;

        foreach(var server in _runtimeGameConfig.Servers.Servers.Where(s => s != oldServer))
        {
            var tempServer = server;
            yield return _globalCoroutineManager.StartCoroutine(GetDataCoroutine(tempServer, _gameConfig.GetGameConfigValue(GameEnums.GameConfigs.db_servers), (ServersModel result) =>
                {
                    if (result != null)
                    {
                        callback?.Invoke(oldServer != tempServer);
                        goodResponse = true;
                    }
                },
                1));

            if (goodResponse)
            {
                RuntimeGameConfig.Server = server;
                yield break;
            }
        }
        
        callback.SafeInvoke(false);
    }

    /// <summary>
    /// Versions and servers are awaited first because every later NeedUpdate check reads Versions
    /// and every later request walks the server list. The other data sets start in parallel, and
    /// only those whose model reports NeedWaiting hold up the final wait.
    /// </summary>
    private IEnumerator ReadConfigsCoroutine(Action callback)
    {
        if (InternetManager.CheckInternetConnection())
        {
            // Count of awaited parallel requests, decremented in their callbacks. Example:
            // categories and localization need waiting and images do not; the count rises to 2,
            // reaches 0 after both callbacks, and images may still be loading when the refresh
            // ends.
            var startedCoroutines = 0;
            
            // Получаем версии
            yield return _globalCoroutineManager.StartCoroutine(GetDataCoroutine<VersionsModel>(GameEnums.GameConfigs.db_versions,
                                                                                                (result, _) =>
                {
                    if (result != null)
                    {
                        // A failed request keeps the previous Versions, so the later checks
                        // compare against older values.
                        _runtimeGameConfig.Versions = result;
                    }
                }, 
                3));

            // The null-forgiving operator only silences nullable warnings and does not check for
            // null.
            if (_runtimeGameConfig.Servers.NeedUpdate(_runtimeGameConfig.Versions.Servers!))
            {
                yield return _globalCoroutineManager.StartCoroutine(GetDataCoroutine<ServersModel>(GameEnums.GameConfigs.db_servers, 
                                                                                                   (result, _) =>
                {
                    if (result != null)
                    {
                        // A model is replaced only on success, so a failed fetch keeps the old
                        // data; the new model is tagged with the version it was fetched for.
                        result.Timestamp = _runtimeGameConfig.Versions.Servers;
                        _runtimeGameConfig.Servers = result;
                    }
                }, 
                3));
            }
            
            // Получаем категории
            if (_runtimeGameConfig.Categories.NeedUpdate(_runtimeGameConfig.Versions.Categories!))
            {
                // Counted before the request starts; the matching decrement is in the callback.
                if (_runtimeGameConfig.Categories.NeedWaiting()) 
                {
                    startedCoroutines++;
                }
                
                GetData<CategoriesModel>(GameEnums.GameConfigs.db_categories, (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Categories;
                        _runtimeGameConfig.Categories = result;
                    }
                    
                    if (_runtimeGameConfig.Categories.NeedWaiting()) 
                    {
                        startedCoroutines--;
                    }
                });
            }
            
            // Получаем картинки
            if (_runtimeGameConfig.Images.NeedUpdate(_runtimeGameConfig.Versions.Images!))
            {
                if (_runtimeGameConfig.Images.NeedWaiting()) 
                {
                    startedCoroutines++;
                }
                
                GetData<ImagesModel>(GameEnums.GameConfigs.db_images, (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Images;
                        _runtimeGameConfig.Images = result;
                    }
                    
                    if (_runtimeGameConfig.Images.NeedWaiting()) 
                    {
                        startedCoroutines--;
                    }
                });
            }
            
            // Получаем локализацию
            if (_runtimeGameConfig.Localization.NeedUpdate(_runtimeGameConfig.Versions.Localization!))
            {
                if (_runtimeGameConfig.Localization.NeedWaiting()) 
                {
                    startedCoroutines++;
                }
                
                GetData<LocalizationModel>(GameEnums.GameConfigs.db_localization, (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Localization;
                        _runtimeGameConfig.Localization = result;
                    }
                    
                    if (_runtimeGameConfig.Localization.NeedWaiting()) 
                    {
                        startedCoroutines--;
                    }
                });
            }
            
            // Получаем платные товары
            if (_runtimeGameConfig.PaidItems.NeedUpdate(_runtimeGameConfig.Versions.PaidItems!))
            {
                if (_runtimeGameConfig.PaidItems.NeedWaiting()) 
                {
                    startedCoroutines++;
                }
                
                GetData<PaidItemsModel>(GameEnums.GameConfigs.db_paid_items, (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.PaidItems;
                        _runtimeGameConfig.PaidItems = result;
                    }
                    
                    if (_runtimeGameConfig.PaidItems.NeedWaiting()) 
                    {
                        startedCoroutines--;
                    }
                });
            }
            
            // Получаем музыку
            if (_runtimeGameConfig.Musics.NeedUpdate(_runtimeGameConfig.Versions.Musics!))
            {
                if (_runtimeGameConfig.Musics.NeedWaiting()) 
                {
                    startedCoroutines++;
                }
                
                GetData<MusicsModel>(GameEnums.GameConfigs.db_musics, (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Musics;
                        _runtimeGameConfig.Musics = result;
                    }
                    
                    if (_runtimeGameConfig.Musics.NeedWaiting()) 
                    {
                        startedCoroutines--;
                    }
                });
            }
            
            // Получаем другие игры
            if (_runtimeGameConfig.OurGames.NeedUpdate(_runtimeGameConfig.Versions.OurGames!))
            {
                if (_runtimeGameConfig.OurGames.NeedWaiting()) 
                {
                    startedCoroutines++;
                }
                
                GetData<OurGamesModel>(GameEnums.GameConfigs.db_our_games, (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.OurGames;
                        _runtimeGameConfig.OurGames = result;
                    }
                    
                    if (_runtimeGameConfig.OurGames.NeedWaiting()) 
                    {
                        startedCoroutines--;
                    }
                });
            }
            
            //Получаем Ивенты
            if (_runtimeGameConfig.Events.NeedUpdate(_runtimeGameConfig.Versions.Events!))
            {
                if (_runtimeGameConfig.Events.NeedWaiting()) 
                {
                    startedCoroutines++;
                }
                
                GetData<EventsModel>(GameEnums.GameConfigs.db_events, (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Events;
                        _runtimeGameConfig.Events = result;
                    }
                    
                    if (_runtimeGameConfig.Events.NeedWaiting()) 
                    {
                        startedCoroutines--;
                    }
                });
            }
            
            // Uncounted requests are not awaited and may finish after the timestamp and the
            // callback below.
            yield return new WaitUntil(() => startedCoroutines <= 0);
            
            RuntimeGameConfig.TimeLastUpdateDataBase = DateTime.Now;
        }
        
        // Runs without an internet connection too, so Status still turns Connected.
        callback();
    }
}
