// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioSource (playing state kept against the clip length and Time; no sound;
// Play, Stop and PlayOneShot are logged with the clip's name), AudioListener and AudioType.
namespace UnityEngine
{
	public enum AudioType
	{
		UNKNOWN = 0,
		ACC = 1,
		AIFF = 2,
		IT = 10,
		MOD = 12,
		MPEG = 13,
		OGGVORBIS = 14,
		S3M = 17,
		WAV = 20,
		XM = 21,
		XMA = 22,
		VAG = 23,
		AUDIOQUEUE = 24
	}

	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;

		public float length
		{
			get { return frequency > 0 ? samples / (float)frequency : 0f; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		private bool _playing;
		private float _startTime;
		private float _pausedAt = -1f;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public int oneShotCount { get; private set; }

		public bool isPlaying
		{
			get { return _playing && clip != null && _pausedAt < 0f && (loop || Time.unscaledTime - _startTime < clip.length); }
		}

		public void Play()
		{
			Debug.Log("AudioSource.Play: " + (clip == null ? "none" : clip.name));
			_playing = true;
			_pausedAt = -1f;
			_startTime = Time.unscaledTime;
		}

		public void Stop()
		{
			Debug.Log("AudioSource.Stop: " + (clip == null ? "none" : clip.name));
			_playing = false;
			_pausedAt = -1f;
		}

		public void Pause()
		{
			if (_playing && _pausedAt < 0f)
				_pausedAt = Time.unscaledTime - _startTime;
		}

		public void UnPause()
		{
			if (_pausedAt >= 0f)
			{
				_startTime = Time.unscaledTime - _pausedAt;
				_pausedAt = -1f;
			}
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			// A null clip throws NullReferenceException in this stub when its name is read; Unity
			// logs an error instead and plays nothing.
			Debug.Log("AudioSource.PlayOneShot: " + clip.name);
			oneShotCount++;
		}
	}

	public class AudioListener : Behaviour
	{
	}
}
