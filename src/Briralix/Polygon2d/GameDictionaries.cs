/*
 * Declares named dictionary types for game settings, each a SerializableDictionary closed over one
 * key and value type. Each is marked [Serializable] and nested in GameDictionaries. The keys are
 * mostly GameEnums values, and the values are mostly strings, with some audio clips, fonts or
 * ints. A named closed type gives the serializer a concrete class to store.
 */
using System;
using UnityEngine;

namespace Briralix.Polygon2d
{
	public class GameDictionaries
	{
		#region SoundsDictionary
		[Serializable]
		public class SoundsDictionary : SerializableDictionary<GameEnums.Sounds, AudioClip> { }
		#endregion

		#region ScenesDictionary
		[Serializable]
		public class ScenesDictionary : SerializableDictionary<GameEnums.Scenes, string> { }
		#endregion

		#region PaymentDictionary
		[Serializable]
		public class PaymentDictionary : SerializableDictionary<GameEnums.PaymentKeys, string> { }
		#endregion

		#region FontsDictionary
		[Serializable]
		public class FontsDictionary : SerializableDictionary<GameEnums.Fonts, Font> { }
		#endregion

		#region PlacementsDictionary
		[Serializable]
		public class PlacementsDictionary : SerializableDictionary<GameEnums.Placements, string> { }
		#endregion
		
		#region Layers
		[Serializable]
		public class LayersDictionary : SerializableDictionary<GameEnums.Layers, string> {}
		#endregion
		
		#region TimeoutsDictionary
		/// <summary>
		/// Maps each file download priority to an integer timeout.
		/// </summary>
		[Serializable]
		public class TimeoutsDictionary : SerializableDictionary<GameEnums.FileDownloadPriority, int> { }
		#endregion
		
		#region LanguageDictionary
		/// <summary>
		/// Maps Unity's SystemLanguage values to strings.
		/// </summary>
		[Serializable]
		public class LanguageDictionary : SerializableDictionary<SystemLanguage, string> { }
		#endregion

		#region GameConfigDictionary
		[Serializable]
		public class GameConfigDictionary : SerializableDictionary<GameEnums.GameConfigs, string>{ }
		#endregion
		
		#region RemoteConfigDictionary
		[Serializable]
		public class RemoteConfigDictionary : SerializableDictionary<GameEnums.RemoteConfigs, string>{ }
		#endregion
		
		#region LocalizationDictionary
		/// <summary>
		/// Keys come from the localization module rather than GameEnums.
		/// </summary>
		[Serializable]
		public class LocalizationDictionary : SerializableDictionary<Briralix.Localization.LocalizationKey, string>{ }
		#endregion
		
		#region UserPrefsDictionary
		[Serializable]
		public class UserPrefsDictionary : SerializableDictionary<GameEnums.UserPrefsKeys, string>{ }
		#endregion

		#region EventsDictionary
		[Serializable]
		public class EventsDictionary : SerializableDictionary<GameEnums.Events, string>{ }
		#endregion
	}
}
