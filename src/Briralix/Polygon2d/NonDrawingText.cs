using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    // Extend Text to create a version of Text that has no visible component, but can still be decected as Raycast Target by Raycast Graphic of GraphicRayCaster component.
    public class NonDrawingText : Text
    {
        /// <summary>
        /// Never marked dirty, so the text triggers no material or mesh rebuilds yet still takes
        /// raycasts.
        /// </summary>
        public override void SetMaterialDirty()
        {
            return;
        }

        public override void SetVerticesDirty()
        {
            return;
        }

        // Do not generate any geometry for this component, even the copy of base text.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
