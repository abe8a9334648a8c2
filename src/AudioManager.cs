/*
 * Plays sound effects and one music track through a single AudioSource. The first instance to run
 * Initialize becomes the static Instance and is kept across scene loads, and the static calls do
 * nothing before that. Effects come from the config's sound table and are throttled per sound.
 * Effects and music obey separate runtime settings, and music start and stop are announced on the
 * signal bus.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenject;
using Briralix.Polygon2d;

[RequireComponent(typeof(AudioListener))]
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour, IInitializable, System.IDisposable {
    public const string PrefabName = "AudioManager";
    private static AudioManager _instance;
    public static AudioManager Instance { get { return _instance; } }

    [SerializeField] private AudioListener _audioListener;
    [SerializeField] private AudioSource _audioSource;

    [Inject] private readonly GameConfig _gameConfig;
    [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject] private readonly SignalBus _signalBus;

    /// <summary>
    /// For each effect, the unscaled time until which its last play is still sounding.
    /// </summary>
    private readonly Dictionary<GameEnums.Sounds, float> _currentSounds = new Dictionary<GameEnums.Sounds, float>();

    public void Initialize() {
        if (_instance == null) {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void Dispose() {
        StopAudio();
    }

    public static void PlayOneShot(GameEnums.Sounds sound) {
        if (Instance != null) {
            Instance.LocalPlayOneShot(sound);
        }
    }

    private void LocalPlayOneShot(GameEnums.Sounds sound) {
        if (_gameConfig.Sounds.ContainsKey(sound)) {
            if (_currentSounds.ContainsKey(sound)) {
                // A sound that is still sounding is dropped: a 0.5 s clip started at 10.0 stores
                // 10.5, so a request at 10.3 is ignored and one at 10.6 plays. Unscaled time keeps
                // this independent of time scale.
                if (_currentSounds[sound] >= Time.unscaledTime) {
                    return;
                }
            } else {
                _currentSounds.Add(sound, 0);
            }

            AudioClip clip = _gameConfig.Sounds[sound];
            // The end time is stored even when effects are turned off in settings, so the throttle
            // still counts that play.
            _currentSounds[sound] = Time.unscaledTime + clip.length;
            PlayOneShot(clip);
        }
    }

    private void PlayOneShot(AudioClip clip) {
        if (_runtimeGameConfig.Settings.Sounds && clip != null) {
            _audioSource.PlayOneShot(clip);
        }
    }

    public void PlayAudio(AudioClip clip) {
        if (clip != null) {
            if (_runtimeGameConfig.Settings.Musics) {
                if (_audioSource.clip != null) {
                    _audioSource.Stop();
                }

                _audioSource.clip = clip;
                _audioSource.Play();
            }

            // The signal fires even when music is off in settings and nothing started.
            _signalBus.Fire(new OnPlayAudioClipSignal(clip));
        }
    }

    public bool StopAudio(AudioClip clip) {
        // A matching clip returns true and fires the stop signal even when a disabled listener
        // means it was not stopped; the clip stays assigned.
        if (_audioSource != null && _audioSource.clip == clip) {
            if (_audioListener != null && _audioListener.enabled) {
                _audioSource.Stop();
            }
            
            _signalBus.Fire(new OnStopAudioClipSignal(clip));
            return true;
        }
        
        return false;
    }

    private void StopAudio() {
        if (_audioListener != null && _audioListener.enabled && _audioSource != null && _audioSource.clip != null) {
            _audioSource.Stop();
            // Clearing the clip makes later Pause and UnPause calls skip the source.
            _audioSource.clip = null;
        }
    }

    public static void Pause() {
        if (Instance != null) {
            Instance.LocalPause();
        }
    }

    private void LocalPause() {
        if (_audioListener != null && _audioListener.enabled && _audioSource != null && _audioSource.clip != null) {
            _audioSource.Pause();
        }
    }

    public static void UnPause() {
        if (Instance != null) {
            Instance.LocalUnPause();
        }
    }

    private void LocalUnPause() {
        if (_audioListener.enabled && _audioSource.clip != null) {
            _audioSource.UnPause();
        }
    }
}
