/*
 * Loads Firebase Remote Config values into the game's configuration once Firebase is ready.
 * Initialize only subscribes to FirebaseInitializeSignal. The handler registers local defaults and
 * starts a fetch, and the completion handler activates fetched values and copies each configured
 * key into both GameConfig and RuntimeGameConfig before saving. IsComplete turns true after that
 * copy, whether or not the fetch itself succeeded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Extensions;
using Firebase.RemoteConfig;
using UnityEngine;
using Zenject;
using Briralix;
using Briralix.Polygon2d;

public class RemoteConfigManager : IInitializable
{
    private static RemoteConfigManager _instance = null;

    [Inject]
    private readonly GameConfig _gameConfig;

    [Inject]
    private readonly RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private readonly SignalBus _signalBus;

    public static RemoteConfigManager Instance => _instance ??= new RemoteConfigManager();

    public static bool IsComplete;

    private static bool _initializing;
    
    public void Initialize()
    {
        _signalBus.Subscribe<FirebaseInitializeSignal>(OnInitializeFirebase);
    }

    /// <summary>
    /// Proceeds only for a successful Firebase start and only once: _initializing is set before any
    /// work and is never cleared here, so repeated signals are ignored.
    /// </summary>
    private void OnInitializeFirebase(FirebaseInitializeSignal signal)
    {
        if (signal.IsComplete && !IsComplete && !_initializing)
        {
            _initializing = true;

            // Включив эту команду, для получения актуальных данных, отключается кэширование
            if (DebugModeManager.isDebugBuild)
            {
                FirebaseRemoteConfig.Settings = new ConfigSettings()
                {
                    IsDeveloperMode = true
                };
            }
        
            SetDefaults();
            FetchData();
        }
    }

    private void FetchData()
    {
        DebugManager.Log("Fetch started.");

        // Release builds reuse fetched values for up to 60 minutes; debug builds use zero, so each
        // start goes to the server.
        var fetchTimeSpan = TimeSpan.FromMinutes(60);

        if (DebugModeManager.isDebugBuild)
        {
            fetchTimeSpan = TimeSpan.FromSeconds(0);
        }

        var fetchTask = FirebaseRemoteConfig.FetchAsync(fetchTimeSpan);
        // This continuation runs on the main thread, and GetRemoteConfig runs there too.
        fetchTask.ContinueWithOnMainThread(FetchComplete);
    }

    /// <summary>
    /// The task state and LastFetchStatus are checked separately, and both only log or activate.
    /// GetRemoteConfig runs in every case, so after a failed fetch the keys read the previously
    /// activated values or the defaults registered in SetDefaults.
    /// </summary>
    private void FetchComplete(Task fetchTask)
    {
        if (fetchTask.IsCanceled)
        {
            DebugManager.LogWarning("Fetch canceled.");
        }
        else if (fetchTask.IsFaulted)
        {
            DebugManager.LogWarning("Fetch encountered an error.");
        }
        else if (fetchTask.IsCompleted)
        {
            DebugManager.Log("Fetch completed successfully!.");
            FirebaseRemoteConfig.ActivateFetched();
        }

        var info = FirebaseRemoteConfig.Info;
        switch (info.LastFetchStatus)
        {
            case global::Firebase.RemoteConfig.LastFetchStatus.Success:
                FirebaseRemoteConfig.ActivateFetched();
                DebugManager.Log(
                    $"Remote data loaded and ready (last fetch time {info.FetchTime}).");
                break;
            case global::Firebase.RemoteConfig.LastFetchStatus.Failure:
                switch (info.LastFetchFailureReason)
                {
                    case FetchFailureReason.Error:
                        DebugManager.Log("Fetch failed for unknown reason.");
                        break;
                    case FetchFailureReason.Throttled:
                        DebugManager.LogWarning("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }

                break;
            case global::Firebase.RemoteConfig.LastFetchStatus.Pending:
                Debug.Log("Firebase RemoteConfig Latest Fetch call still pending.");
                break;
        }

        GetRemoteConfig();
    }
    
    /// <summary>
    /// Maps each config that has a local value to its remote key name, with the local value as the
    /// default. Two configs that share a remote key would make Dictionary.Add throw.
    /// </summary>
    private void SetDefaults()
    {
        DebugManager.Log($"Firebase RemoteConfig SetDefaults.");

        var dictionary = new System.Collections.Generic.Dictionary<string, object>(_gameConfig.RemoteConfigKeys.Count);
        foreach (var pair in _gameConfig.RemoteConfigKeys)
        {
            if (_gameConfig.RemoteConfigs.ContainsKey(pair.Key))
            {
                dictionary.Add(pair.Value, _gameConfig.GetRemoteConfigValue(pair.Key));
            }
        }

        FirebaseRemoteConfig.SetDefaults(dictionary);
    }

    private void GetRemoteConfig()
    {
        DebugManager.Log($"Firebase RemoteConfig GetRemoteConfig.");

        // Keys are copied to a list, so the loop does not enumerate RemoteConfigs while values are
        // written back through SetRemoteConfigValue.
        var remoteConfigs = _gameConfig.RemoteConfigs.Keys.ToList();
        foreach (var config in remoteConfigs)
        {
            // A failing key is logged and skipped; the finally logs whatever value GameConfig
            // holds afterwards, old or new.
            try
            {
                var val = FirebaseRemoteConfig.GetValue(_gameConfig.GetRemoteConfigKey(config)).StringValue;
                _gameConfig.SetRemoteConfigValue(config, val);
                _runtimeGameConfig.RemoteConfig.Configs[config] = val;
            }
            catch (Exception e)
            {
                DebugManager.LogException(e);
            }
            finally
            {
                DebugManager.Log($"GetRemoteConfig: {config} = {_gameConfig.GetRemoteConfigValue(config)}");
            }
        }
        
        // Persists once all keys are read; IsComplete is set even if some keys failed.
        _runtimeGameConfig.SaveRemoteConfigs(true);

        IsComplete = true;
    }
}
