/*
 * On Awake, replaces the assigned Text's font with the one FontsManager returns for the configured
 * id, so FontsManager.Instance must already exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITextFontRuntimeChanger : Briralix.Polygon2d.UITextFontRuntimeChanger
{
}

namespace Briralix.Polygon2d
{
    [RequireComponent(typeof(Text))]
    public class UITextFontRuntimeChanger : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        [SerializeField]
        private GameEnums.Fonts _fontId;

        private void Awake()
        {
            _text.font = FontsManager.Instance.GetFont(_fontId);
        }
    }
}
