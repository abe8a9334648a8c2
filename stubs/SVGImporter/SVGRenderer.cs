// Stand-in for SVG Importer (SVGImporter): the SVGRenderer component as plain state (sorting order and tint); it needs a MeshFilter and MeshRenderer beside it.
using UnityEngine;

namespace SVGImporter
{
	[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
	public class SVGRenderer : MonoBehaviour
	{
		public int sortingOrder;
		public Color color = Color.white;
	}
}
