/*
 * Looks fonts up by id in the injected GameConfig's Fonts map, behind a lazily created shared
 * instance.
 */
using Zenject;
using UnityEngine;
using Briralix.Polygon2d;

namespace Briralix
{
    public class FontsManager
    {
        private static FontsManager _instance;
        public static FontsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    return _instance = new();
                }

                return _instance;
            }
        }

        [Inject] private readonly GameConfig _gameConfig;

        /// <summary>
        /// TryGetValue leaves value at its default, null, when the id is missing, so callers get
        /// null rather than an exception.
        /// </summary>
        public Font GetFont(GameEnums.Fonts fontId)
        {
            _gameConfig.Fonts.TryGetValue(fontId, out var value);
            return value;
        }
    }
}
