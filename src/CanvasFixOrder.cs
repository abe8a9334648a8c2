using UnityEngine;
/// <summary>
/// Данный класс нужен для фикса вывода слоёв в канвасе.
/// </summary>
public class CanvasFixOrder : MonoBehaviour
{
	/// <summary>
	/// Bumping the order up and back makes the canvas re-sort without changing its final order.
	/// </summary>
	void Start ()
	{
		GetComponent<Canvas>().sortingOrder++;
		GetComponent<Canvas>().sortingOrder--;
	}
}
