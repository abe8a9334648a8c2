using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Leads the tutorial picture through GameConfig.TutorialActions in order: an action is allowed
    /// only when it is the next one in the list, and each allowed action moves the tutorial menu on
    /// by one step. Once the list is done every action is allowed, so the picture can be finished.
    /// </summary>
    public class TutorialManager
    {
        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly UITutorialMenu _tutorialMenu;
        [Inject] private readonly SignalBus _signalBus;

        private int _step;

        public static bool Activate => RuntimeGameConfig.ViewMode == GameEnums.ImageListMode.Tutorial;

        public bool CheckAction(GameEnums.TutorialAction action)
        {
            if (_step >= _gameConfig.TutorialActions.Count)
            {
                return true;
            }

            if (_gameConfig.TutorialActions[_step] != action)
            {
                return false;
            }

            _step++;
            // The tutorial hands over one wand and one fill-all at the steps that show them (boosters start empty in the tutorial).
            if (action == GameEnums.TutorialAction.MagicWardSelect || action == GameEnums.TutorialAction.AllInSelect)
            {
                _signalBus.Fire(new AddMagicItemSignal(action == GameEnums.TutorialAction.MagicWardSelect ? GameEnums.SymbolItems.MagicWand : GameEnums.SymbolItems.AllIn, 1));
            }
            _tutorialMenu.NextAction(_step);
            AnalyticsManager.LogTutorialStep(Time.timeSinceLevelLoad, _step, action.ToString());
            if (_step == _gameConfig.TutorialActions.Count)
            {
                AnalyticsManager.LogTutorialComplete(Time.timeSinceLevelLoad);
            }

            return true;
        }
    }
}
