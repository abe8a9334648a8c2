/*
 * One reward cell in the daily reward banner: UIDailyReward finds it by its inspector-set symbol,
 * and setting Count writes the amount as "+N" into the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDailyRewardItem : MonoBehaviour
{
    #region Inspector properties and methods

    [SerializeField]
    private GameEnums.SymbolItems _symbol;
    [SerializeField]
    private Image _itemImage;
    [SerializeField]
    private Text _countText;

    #endregion //Inspector properties and methods

    #region Public properties and methods

    public int Count { set { _countText.text = "+" + value; } }
    public GameEnums.SymbolItems Symbol { get { return _symbol; } }

    #endregion //Public properties and methods
}
