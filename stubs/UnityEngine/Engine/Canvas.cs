// Stand-in for the Unity engine (UnityEngine): Canvas and CanvasGroup (state only).
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}
