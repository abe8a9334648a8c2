/*
 * Reward slot for one booster symbol; the reward banner finds it by Symbol and shows its count as
 * "+N".
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
	public class UIDailyRewardItem : MonoBehaviour
	{
		[SerializeField]
		private GameEnums.SymbolItems _symbol;
		[SerializeField]
		private Image _itemImage;
		[SerializeField]
		private Text _countText;

		public int Count { set => _countText.text = "+" + value; }

		public GameEnums.SymbolItems Symbol { get => _symbol; }
	}
}
