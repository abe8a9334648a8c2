/*
 * Button whose colour-tint transition also cross-fades any number of extra graphics, each with its
 * own four state colours. On a state change the base tint runs first on the target graphic. Then,
 * while the object is active in the hierarchy and the transition mode is ColorTint, each
 * configured graphic fades toward the colour its own model gives for the new state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class MultiImageButton : Button
    {
        /// <summary>
        /// Each entry pairs a graphic with its own colour set; entries with no graphic assigned are
        /// skipped when tinting.
        /// </summary>
        [SerializeField] private GraphicModel[] _graphics;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);

            if (gameObject.activeInHierarchy)
            {
                switch (transition)
                {
                    case Selectable.Transition.ColorTint:
                        ColorTween(state, colors.colorMultiplier, instant);
                        break;
                }
            }
        }

        private void ColorTween(SelectionState state, float colorMultiplier, bool instant)
        {
            if (targetGraphic == null)
            {
                // With no target graphic, none of the extra graphics are tinted either.
                return;
            }
            
            foreach (var graphic in _graphics)
            {
                if(graphic.Graphic != null)
                {
                    // An instant transition uses a zero fade duration; otherwise the button's own
                    // fadeDuration applies to every graphic alike.
                    graphic.Graphic.CrossFadeColor(GetTargetColor(state, graphic), instant ? 0 : colors.fadeDuration, true, true);
                }
            }
        }

        protected Color GetTargetColor(SelectionState state, GraphicModel model)
        {
            switch (state)
            {
                case Selectable.SelectionState.Normal:
                    return model.Colors.normalColor;
                case Selectable.SelectionState.Highlighted:
                    return model.Colors.highlightedColor;
                case Selectable.SelectionState.Pressed:
                    return model.Colors.pressedColor;
                case Selectable.SelectionState.Disabled:
                    return model.Colors.disabledColor;
                default:
                    // Any state other than the four mapped ones falls back to black.
                    return Color.black;
            }
        }


        [Serializable]
        public class GraphicModel
        {
            public Graphic Graphic;
            public ColorsModel Colors;

            [Serializable]
            public class ColorsModel
            {
                public Color normalColor;
                public Color highlightedColor;
                public Color pressedColor;
                public Color disabledColor;
            }
        }
    }
}
