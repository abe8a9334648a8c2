/*
 * Downloads game configuration from a list of servers and stores it in the injected
 * RuntimeGameConfig. ReadConfigs starts ReadConfigsCoroutine on the global coroutine manager. That
 * coroutine first waits for the versions model and then for the server list. After that it starts
 * fetches for the other models in parallel, waiting only on those whose current model reports
 * NeedWaiting. Every fetch goes through GetDataCoroutine, which tries the known servers in turn
 * and keeps the first one that answers in the static RuntimeGameConfig.Server. ChangeServer reuses
 * the same failover loop to move off the current server.
 */
using System;
using System.Collections;
using System.Linq;
using Briralix.Polygon2d;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class DatabaseManager
    {
        /// <summary>
        /// Shared across instances. It starts as Connectivity and is set to Connected only by the
        /// completion callback in ReadConfigs, which runs whether or not the internet check passed.
        /// </summary>
        public static GameEnums.DatabaseStatus Status = GameEnums.DatabaseStatus.Connectivity;

        [Inject]
        private readonly RuntimeGameConfig _runtimeGameConfig;

        [Inject]
        private readonly GameConfig _gameConfig;

        [Inject]
        private readonly GlobalCoroutineManager _globalCoroutineManager;

        /// <summary>
        /// Returns at once while reading continues in a coroutine, so callers can tell that the
        /// configs have loaded only when Status reads Connected.
        /// </summary>
        public void ReadConfigs()
        {
            DebugManager.Log("ReadConfigs from Database");

            _globalCoroutineManager.StartCoroutine(ReadConfigsCoroutine(() =>
            {
                Status = GameEnums.DatabaseStatus.Connected;
            }));
        }

        /// <summary>
        /// Fire-and-forget wrapper that starts the failover coroutine and returns before any data
        /// arrives, so the callback runs on a later frame. ReadConfigsCoroutine uses it for the
        /// fetches it runs in parallel.
        /// </summary>
        private void GetData<T>(GameEnums.GameConfigs config, Action<T, bool> callback = null, int timeout = 10, bool ignoreErrors = true) where T : class
        {
            _globalCoroutineManager.StartCoroutine(GetDataCoroutine(config, callback, timeout, ignoreErrors));
        }

        /// <summary>
        /// Tries each server in _runtimeGameConfig.Servers.Servers in list order and stops at the
        /// first one returning a non-null result. The callback's bool is true when that server
        /// differs from the one that was current at the start. For example, with Server A and list
        /// [A, B], if A fails and B answers, the callback gets true and B becomes the current
        /// server.
        /// </summary>
        private IEnumerator GetDataCoroutine<T>(GameEnums.GameConfigs config, Action<T, bool> callback = null, int timeout = 10, bool ignoreErrors = true) where T : class
        {
            // An empty current server falls back to the configured default, so oldServer always
            // holds a value to compare against.
            if (string.IsNullOrEmpty(RuntimeGameConfig.Server))
            {
                RuntimeGameConfig.Server = _gameConfig.DefaultServer;
            }

            var oldServer = RuntimeGameConfig.Server;

            // With no known servers the list is replaced by one holding only the default server,
            // so the loop below always has at least one candidate.
            if (_runtimeGameConfig.Servers.Servers == null || _runtimeGameConfig.Servers.Servers.Count == 0)
            {
                _runtimeGameConfig.Servers.Servers = new System.Collections.Generic.List<string> { _gameConfig.DefaultServer };
            }

            bool goodResponse = false;

            foreach (var server in _runtimeGameConfig.Servers.Servers)
            {
                var tempServer = server;

                yield return GetDataCoroutine<T>(tempServer, _gameConfig.GetGameConfigValue(config), result =>
                {
                    if (result != null)
                    {
                        callback?.Invoke(result, oldServer != tempServer);
                        goodResponse = true;
                    }
                    
                }, timeout, ignoreErrors);

                // The inner coroutine was yielded and has finished by now, so goodResponse already
                // reflects this server's answer.
                if (goodResponse)
                {
                    // Stored in the static RuntimeGameConfig.Server, which every later fetch and
                    // ChangeServer compare against.
                    RuntimeGameConfig.Server = server;
                    yield break;
                }
            }

            // Reached only when no server gave a non-null result; the callback is then handed a
            // null result and false.
            callback.SafeInvoke(null, false);
        }

        /// <summary>
        /// Adapter that forwards a single-server fetch to GetValueCoroutine. The callback is marked
        /// NotNull because it is invoked without a null check.
        /// </summary>
        private IEnumerator GetDataCoroutine<T>(string server, string config, [NotNull] Action<T> callback, int timeout = 10, bool ignoreErrors = true) where T : class
        {
            yield return GetValueCoroutine<T>(server, config, result =>
            {
                callback(result);
                
            }, timeout, ignoreErrors);
        }

        /// <summary>
        /// The request address is plain concatenation of server, _gameConfig.ServerApi and the
        /// method name with no separator added, so the configured parts must already carry any
        /// separators.
        /// </summary>
        private IEnumerator GetValueCoroutine<T>(string server, string method, Action<T> callback, int timeout = -1, bool ignoreErrors = true) where T : class
        {
            yield return NetworkManager.GetRequestCoroutine(server + _gameConfig.ServerApi + method, callback, timeout, ignoreErrors);
        }

        /// <summary>
        /// Has no effect until the caller runs it as a coroutine. It probes every other known
        /// server with a timeout of 1 by requesting the server list, and makes the first one that
        /// answers with non-null data the current server. The callback gets true on a switch,
        /// because the current server was filtered out so the compared servers always differ. It
        /// gets false when no server answers.
        /// </summary>
        public IEnumerator ChangeServer([NotNull] Action<bool> callback)
        {
            var oldServer = RuntimeGameConfig.Server;

            bool goodResponse = false;

            // Where is evaluated lazily as the loop enumerates, and it excludes the current server
            // so that server is not probed again.
            var servers = _runtimeGameConfig.Servers.Servers.Where(s => s != oldServer);

            foreach (var server in servers)
            {
                var tempServer = server;

                // The fetched ServersModel only proves that the server answers; it is not stored.
                yield return GetDataCoroutine<ServersModel>(tempServer, _gameConfig.GetGameConfigValue(GameEnums.GameConfigs.db_servers), result =>
                {
                    if (result != null)
                    {
                        callback?.Invoke(oldServer != tempServer);
                        goodResponse = true;
                    }
                    
                }, 1);

                if (goodResponse)
                {
                    RuntimeGameConfig.Server = server;
                    yield break;
                }
            }

            callback(false);
        }

        private IEnumerator ReadConfigsCoroutine(Action callback)
        {
            // Without an internet connection all fetching is skipped and the callback runs
            // straight away.
            if (InternetManager.CheckInternetConnection())
            {
                int startedCoroutines = 0;

                // Versions are awaited first because every NeedUpdate check below compares against
                // them. A null result keeps the previously stored versions.
                yield return GetDataCoroutine<VersionsModel>(GameEnums.GameConfigs.db_versions, (result, _) =>
                {
                    if (result != null)
                    {
                        _runtimeGameConfig.Versions = result;
                    }
                    
                }, 5);

                // The server list is also awaited before the parallel fetches start, so their
                // failover loops walk the refreshed list.
                if (_runtimeGameConfig.Servers.NeedUpdate(_runtimeGameConfig.Versions.Servers))
                {
                    yield return GetDataCoroutine<ServersModel>(GameEnums.GameConfigs.db_servers, (result, _) =>
                    {
                        if (result != null)
                        {
                            // SetTimestamp receives the old model and the matching version value
                            // before the new model replaces it.
                            result.SetTimestamp(_runtimeGameConfig.Servers, _runtimeGameConfig.Versions.Servers);
                            _runtimeGameConfig.Servers = result;
                        }
                    },
                        3);
                }
                
                if (_runtimeGameConfig.Categories.NeedUpdate(_runtimeGameConfig.Versions.Categories))
                {
                    // Only fetches whose current model reports NeedWaiting add to
                    // startedCoroutines. The rest run in the background, and this coroutine does
                    // not wait for them.
                    if (_runtimeGameConfig.Categories.NeedWaiting())
                    {
                        startedCoroutines++;
                    }

                    GetData<CategoriesModel>(GameEnums.GameConfigs.db_categories, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.Categories, _runtimeGameConfig.Versions.Categories);
                            _runtimeGameConfig.Categories = result;
                        }

                        // This check runs after any replacement, so it reads NeedWaiting from the
                        // new model when one arrived and from the old model on a null result.
                        if (_runtimeGameConfig.Categories.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                        
                    });
                }
                
                if (_runtimeGameConfig.Images.NeedUpdate(_runtimeGameConfig.Versions.Images))
                {
                    if (_runtimeGameConfig.Images.NeedWaiting())
                    {
                        startedCoroutines++;
                    }

                    GetData<ImagesModel>(GameEnums.GameConfigs.db_images, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.Images, _runtimeGameConfig.Versions.Images);
                            _runtimeGameConfig.Images = result;
                        }
                        
                        if (_runtimeGameConfig.Images.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                    });
                }
                
                if (_runtimeGameConfig.Localization.NeedUpdate(_runtimeGameConfig.Versions.Localization))
                {
                    if (_runtimeGameConfig.Localization.NeedWaiting())
                    {
                        startedCoroutines++;
                    }

                    GetData<LocalizationModel>(GameEnums.GameConfigs.db_localization, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.Localization, _runtimeGameConfig.Versions.Localization);
                            _runtimeGameConfig.Localization = result;
                        }
                        
                        if (_runtimeGameConfig.Localization.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                    });
                }

                if (_runtimeGameConfig.PaidItems.NeedUpdate(_runtimeGameConfig.Versions.PaidItems))
                {
                    if (_runtimeGameConfig.PaidItems.NeedWaiting())
                    {
                        startedCoroutines++;
                    }

                    // From here on ignoreErrors is passed as false, while the fetches above use
                    // the default true; its effect lies inside NetworkManager.GetRequestCoroutine.
                    GetData<PaidItemsModel>(GameEnums.GameConfigs.db_paid_items, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.PaidItems, _runtimeGameConfig.Versions.PaidItems);
                            _runtimeGameConfig.PaidItems = result;
                        }

                        if (_runtimeGameConfig.PaidItems.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                    }, 10, false);
                }

                if (_runtimeGameConfig.Musics.NeedUpdate(_runtimeGameConfig.Versions.Musics))
                {
                    if (_runtimeGameConfig.Musics.NeedWaiting())
                    {
                        startedCoroutines++;
                    }

                    GetData<MusicsModel>(GameEnums.GameConfigs.db_musics, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.Musics, _runtimeGameConfig.Versions.Musics);
                            _runtimeGameConfig.Musics = result;
                        }

                        if (_runtimeGameConfig.Musics.NeedWaiting())
                        {
                            startedCoroutines--;
                        }

                    }, 10, false);
                }

                if (_runtimeGameConfig.OurGames.NeedUpdate(_runtimeGameConfig.Versions.OurGames))
                {
                    if (_runtimeGameConfig.OurGames.NeedWaiting())
                    {
                        startedCoroutines++;
                    }

                    GetData<OurGamesModel>(GameEnums.GameConfigs.db_our_games, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.OurGames, _runtimeGameConfig.Versions.OurGames);
                            _runtimeGameConfig.OurGames = result;
                        }

                        if (_runtimeGameConfig.OurGames.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                    }, 10, false);
                }

                if (_runtimeGameConfig.Events.NeedUpdate(_runtimeGameConfig.Versions.Events))
                {
                    if (_runtimeGameConfig.Events.NeedWaiting())
                    {
                        startedCoroutines++;
                    }
                    
                    GetData<EventsModel>(GameEnums.GameConfigs.db_events, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.Events, _runtimeGameConfig.Versions.Events);
                            _runtimeGameConfig.Events = result;
                        }

                        if (_runtimeGameConfig.Events.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                    }, 10, false);
                }

                if (_runtimeGameConfig.LocalPushes.NeedUpdate(_runtimeGameConfig.Versions.LocalPushes))
                {
                    if (_runtimeGameConfig.LocalPushes.NeedWaiting())
                    {
                        startedCoroutines++;
                    }
                    
                    GetData<LocalPushesModel>(GameEnums.GameConfigs.db_pushes, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.LocalPushes, _runtimeGameConfig.Versions.LocalPushes);
                            _runtimeGameConfig.LocalPushes = result;
                        }

                        if (_runtimeGameConfig.LocalPushes.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                    }, 10, false);
                }

                if (_runtimeGameConfig.News.NeedUpdate(_runtimeGameConfig.Versions.News))
                {
                    if (_runtimeGameConfig.News.NeedWaiting())
                    {
                        startedCoroutines++;
                    }
                    
                    GetData<NewsModel>(GameEnums.GameConfigs.db_news, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.News, _runtimeGameConfig.Versions.News);
                            _runtimeGameConfig.News = result;
                        }

                        if (_runtimeGameConfig.News.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                    }, 10, false);
                }

                if (_runtimeGameConfig.TopBanners.NeedUpdate(_runtimeGameConfig.Versions.TopBanners))
                {
                    if (_runtimeGameConfig.TopBanners.NeedWaiting())
                    {
                        startedCoroutines++;
                    }
                    
                    GetData<TopBannersModel>(GameEnums.GameConfigs.db_top_banners, (result, _) =>
                    {
                        if (result != null)
                        {
                            result.SetTimestamp(_runtimeGameConfig.TopBanners, _runtimeGameConfig.Versions.TopBanners);
                            _runtimeGameConfig.TopBanners = result;
                        }
                        
                        if (_runtimeGameConfig.TopBanners.NeedWaiting())
                        {
                            startedCoroutines--;
                        }
                    }, 10, false); 
                }

                // Waits until every waited-for fetch has called back. The counter is changed only
                // in these callbacks, which run inside Unity coroutines on the main thread.
                yield return new WaitUntil(() => startedCoroutines <= 0);
                
                // Stamped only when the internet check passed and all waits have finished.
                RuntimeGameConfig.TimeLastUpdateDataBase = DateTime.UtcNow;
            }

            // Runs on both paths, so Status in ReadConfigs becomes Connected even without a
            // connection.
            callback();
        }
    }
}
