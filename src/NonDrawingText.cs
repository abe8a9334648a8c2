/*
 * Text that never marks itself dirty and builds an empty mesh, so it draws nothing.
 */
using UnityEngine.UI;

public class NonDrawingText : Text
{
    public override void SetMaterialDirty() { }
    public override void SetVerticesDirty() { }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
