/*
 * Boots the game: Initialize subscribes to IAP, GDPR and Firebase signals whose handlers set
 * flags, applies input and frame-rate settings, shows the splash screen and starts
 * WaitLoadingConfigs. That coroutine waits for runtime config, copies remote values into
 * GameConfig, reads database configs when online and applies a stored version config. It then
 * blocks until the GDPR flag is set before choosing between the main menu and the tutorial viewer.
 * OneSignalSetup reads the key that Initialize stores in a static field, so Initialize has to run
 * first.
 */
using static GameEnums;
using Newtonsoft.Json.Linq;
using OneSignalPush.MiniJSON;
using System;
using System.Collections;
using System.Linq;
using Zenject;
using UnityEngine;
using Briralix;
using Briralix.Polygon2d;

public class InitializeManager : IInitializable
{
    #region Variables

    #region Private


    private static string _oneSignalKey = null;

    [Inject] private readonly SceneLoader _sceneLoader;
    [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject] private readonly GameConfig _gameConfig;
    [Inject] private readonly DatabaseManager _databaseManager;
    [Inject] private readonly CoroutineManager _coroutineManager;
    [Inject] private readonly UISplashScreen _splashScreen;
    [Inject] private readonly SignalBus _signalBus;
    [Inject(Optional = true)] private readonly UIGdprWindow _gdprWindow;

    private bool _iapInitialize;
    private bool _firebaseInitialize;
    private bool _gdprInitialize;

    #endregion

    #region Static
    /// <summary>
    /// Static, so OneSignal setup happens at most once per process even if several instances of
    /// this class exist.
    /// </summary>
    private static bool _oneSignalInitialized;
    #endregion

    #endregion

    #region Events
    public void Initialize()
    {
        _signalBus.Subscribe<IAPInitializeSignal>(OnIAPInitialize);
        _signalBus.Subscribe<GdprInitializeSignal>(OnGdprInitialize);
        _signalBus.Subscribe<FirebaseInitializeSignal>(OnFirebaseInitialize);

        _oneSignalKey = _gameConfig.OneSignalKey;

        Input.multiTouchEnabled = false;

        _coroutineManager.StartCoroutine(WaitLoadingConfigs());

        Application.targetFrameRate = _gameConfig.FrameRate;

        _splashScreen.Show(false);
    }
    #endregion

    #region Event handlers

    private void OnIAPInitialize(IAPInitializeSignal signal)
    {
        _iapInitialize = true;
    }

    private void OnGdprInitialize()
    {
        // Stores consent so that on the next launch WaitLoadingConfigs fires this signal straight
        // away.
        UserPrefsManager.SetBoolean(UserPrefsKeys.gdpr, true);
        _gdprInitialize = true;
    }

    private void OnFirebaseInitialize(FirebaseInitializeSignal signal)
    {
        _firebaseInitialize = true;
    }

    #endregion

    #region Public methods

    public static void OneSignalSetup(bool checkInit = true)
    {
        if (_oneSignalInitialized)
        {
            return;
        }

        _oneSignalInitialized = true;

        PlayerPrefs.SetInt("onesignal", 1);

            OneSignal.StartInit(_oneSignalKey)
                .HandleNotificationOpened(HandleNotificationOpened)
                .EndInit();


        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
    }

    public static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        // Each link of the payload chain is checked. A notification without additional data only
        // logs the click, while one carrying a "zendesk" key also opens the support requests.
        if (result != null && result.notification != null &&
            result.notification.payload != null &&
            result.notification.payload.additionalData != null &&
            result.notification.payload.additionalData.ContainsKey("zendesk"))
        {
            ZendeskManager.ShowAllRequestStatic();
        }

        AnalyticsManager.LogNotificationClick();
    }
    #endregion

    #region Private methods

    private IEnumerator WaitLoadingConfigs()
    {
        //Gdpr
        if (UserPrefsManager.GetBoolean(UserPrefsKeys.gdpr))
        {
            _signalBus.Fire<GdprInitializeSignal>();
        }

        //Remote configs
        RuntimeGameConfig.IsInitialized = false;
        // IsInitialized was reset just above, so the wait below passes only once this call has
        // finished loading.
        _runtimeGameConfig.Initialize(true);

        yield return new WaitUntil(() => RuntimeGameConfig.IsInitialized);

        if (_gdprWindow != null && !UserPrefsManager.GetBoolean(UserPrefsKeys.gdpr))
        {
            _gdprWindow.Show();
        }

        if (_runtimeGameConfig.RemoteConfig.Configs != null)
        {
            try
            {

                // ToDictionary iterates a copy of the pairs. A duplicate key makes it throw, and
                // any exception is logged and the remaining values are skipped.
                foreach (var config in _runtimeGameConfig.RemoteConfig.Configs.ToDictionary(i => i.Key, i => i.Value))
                {
                    _gameConfig.SetRemoteConfigValue(config.Key, config.Value);
                }
            }
            catch (Exception e)
            {
                DebugManager.LogException(e);
            }
        }

        // Status is set before the check so the wait below starts from a known value. When
        // offline, the database step is skipped and Status stays at Connectivity.
        DatabaseManager.Status = DatabaseStatus.Connectivity;
        if (InternetManager.CheckInternetConnection())
        {
            _databaseManager.ReadConfigs();

            yield return new WaitWhile(() => DatabaseManager.Status != DatabaseStatus.Connected);
        }

        //Check app version
        if (_runtimeGameConfig.UserData.AppVersion == Application.version)
        {
            // The versions config is applied and saved only when the saved app version matches the
            // running build.
            if (_runtimeGameConfig.Versions.Config != null)
            {
                _runtimeGameConfig.Configs.SetConfig(_runtimeGameConfig.Versions.Config);
                _runtimeGameConfig.SaveConfigs(true);
            }
        }

        //Prepare for load scenes
        yield return new WaitUntil(() => _gdprInitialize);
        // A user counts as returning if the tutorial counter is positive or any progress image
        // exists. On a first launch the counter goes from 0 to 1, so the tutorial branch is taken
        // only once.
        if (_runtimeGameConfig.UserData.TutorialComplete > 0 ||
            (_runtimeGameConfig.ProgressImagesGlobal.Images != null && _runtimeGameConfig.ProgressImagesGlobal.Images.Count > 0) )
        {
            _sceneLoader.LoadScene(Scenes.MainMenu);
        }
        else 
        {
            _runtimeGameConfig.UserData.TutorialComplete++;

            if (_runtimeGameConfig.Configs.GetOpenTutorial)
            {
                RuntimeGameConfig.ViewMode = ImageListMode.Tutorial;
                // The view mode is set before loading so the viewer opens in tutorial mode. The
                // image key comes from the tutorial_image config value, with an empty default.
                _sceneLoader.LoadViewer(_gameConfig.GetGameConfigValue(GameConfigs.tutorial_image, string.Empty), false, "initialize");
            }
            else
            {
                _sceneLoader.LoadScene(Scenes.MainMenu);
            }
        }
    }
    #endregion
}
