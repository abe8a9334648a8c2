/*
 * Saved counts of magic items plus unlimited-use state. This class is not a DBModel, so no version
 * check applies.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Briralix;
using UnityEngine;

[System.Serializable]
public class MagicItemsModel
{
	public const string FileName = "MagicItems.save";

	[JsonProperty("magic_items", NullValueHandling = NullValueHandling.Ignore)]
	[JsonConverter(typeof(ByteEnumConverter<GameEnums.SymbolItems>))]
	public Dictionary<GameEnums.SymbolItems, uint> MagicItems = new Dictionary<GameEnums.SymbolItems, uint>
	{
		{ GameEnums.SymbolItems.MagicWand, 3 },
		{ GameEnums.SymbolItems.AllIn, 3 }
	};

	[JsonProperty("magic_items_unlim", NullValueHandling = NullValueHandling.Ignore)]
	public MagicItemsUnlimModel MagicItemsUnlim = new MagicItemsUnlimModel();

	[System.Serializable]
	public class MagicItemsUnlimModel
	{
		[JsonProperty("images_check_count")]
		public int ImagesCheckCount = 0;

		[JsonProperty("first_unlim_activate")]
		public bool FistUnlimActivate = false;

		/// <summary>
		/// An item that has an entry here counts as unlimited; this class does not read the stored
		/// DateTime values.
		/// </summary>
		[JsonProperty("magic_items")]
		public Dictionary<GameEnums.SymbolItems, DateTime> MagicItems = new Dictionary<GameEnums.SymbolItems, DateTime>();

		/// <summary>
		/// Defaults to DateTime.MinValue.
		/// </summary>
		[JsonProperty("last_show_banner_day")]
		public DateTime LastShowBannerDay = new DateTime();

		[JsonProperty("count_show_banner_day")]
		public int CountShowBannerDay = 0;

		public bool UnlimActive(GameEnums.SymbolItems item)
		{
			// True only when the item has an entry.
			if (MagicItems != null && MagicItems.Count > 0 && MagicItems.ContainsKey(item))
				return true;
			return false;
		}

		public bool UnlimActive(int count)
		{
			// True when at least count items are unlimited; a count of 0 or less is met by any
			// non-null dictionary, even an empty one.
			if (MagicItems != null && MagicItems.Count >= count)
				return true;
			return false;
		}
	}
}
