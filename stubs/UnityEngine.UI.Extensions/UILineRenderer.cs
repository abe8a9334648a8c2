// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions): UILineRenderer, a graphic drawing a line through its points.
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		public Vector2[] Points = new Vector2[0];
		public float LineThickness = 2f;

		/// One quad per segment, LineThickness wide.
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			for (int i = 1; i < Points.Length; i++)
			{
				Vector2 direction = (Points[i] - Points[i - 1]).normalized;
				Vector2 side = new Vector2(-direction.y, direction.x) * (LineThickness / 2f);
				int first = vh.currentVertCount;
				vh.AddVert(Points[i - 1] - side, color, Vector2.zero);
				vh.AddVert(Points[i - 1] + side, color, Vector2.up);
				vh.AddVert(Points[i] + side, color, Vector2.one);
				vh.AddVert(Points[i] - side, color, Vector2.right);
				vh.AddTriangle(first, first + 1, first + 2);
				vh.AddTriangle(first + 2, first + 3, first);
			}
		}
	}
}
