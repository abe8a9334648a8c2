/*
 * A list item for a daily image that, beyond the base item, shows the image's day of month; its
 * SetPremium has an empty body.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
	public class UIDailyImageItem : UIImageItem
	{
		[SerializeField]
		private Text _dayText;
		
		public DateTime DailyDate { get => _imageItem.Value.DailyDate; }

		public override void SetItem(string listType, KeyValuePair<string, ImageModel> imageItem)
		{
			base.SetItem(listType, imageItem);

			_dayText.text = imageItem.Value.DailyDate.Day.ToString();
		}

		protected override void SetPremium(bool premium)
		{
		}
	}
}
