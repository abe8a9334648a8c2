/*
 * Tutorial overlay over the viewer: outside Tutorial view mode it deactivates itself; otherwise it
 * shows a back button that calls the viewer's SaveBeforeBack, and it forwards step actions to its
 * tutorial item.
 */
using Briralix.Polygon2d;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UITutorialMenu : MonoBehaviour, IInitializable
    {
        public const string PrefabName = "UITutorialMenu";
        
        [SerializeField] private Button _backButton;

        [SerializeField] private UITutorialItem _tutorialItem;
        
        [Inject] private readonly UIViewerMenu _viewerMenu;
        [Inject] private readonly UICamera _uiCamera;
        [Inject] private readonly GameConfig _gameConfig;

        private UITutorialItem _activateTutorialItem;


        public void Initialize()
        {
            GetComponent<Canvas>().worldCamera = _uiCamera.Camera;
            
            if (RuntimeGameConfig.ViewMode != GameEnums.ImageListMode.Tutorial)
            {
                gameObject.SetActive(false);
            }
            else
            {
                _backButton.gameObject.SetActive(true);
            }


            if (GetComponent<SetCanvasBounds>() != null)
            {
                GetComponent<SetCanvasBounds>().Initialize();
            }
            

            // The item is activated even when the menu itself was just deactivated.
            _activateTutorialItem = _tutorialItem;
            
            _activateTutorialItem.gameObject.SetActive(true);
        }

        private void Awake()
        {
            _backButton.onClick.AddListener(_viewerMenu.SaveBeforeBack);
        }

        public void NextAction(int step)
        {
            // Once the item reports true for a step, the back button is hidden.
            if (_activateTutorialItem.NextAction(step))
            {
                _backButton.gameObject.SetActive(false);
            }
        }
    }
}
