/*
 * Gives the graphic on this object a material built from _shader, so its colour can be set through
 * the material's _Color property. Start applies it when _activate is set. The material is created
 * once, reused by later SetMaterial calls and destroyed with the component.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Briralix/UIColoringEffect"), RequireComponent(typeof(RectTransform))]
public class UIColoringEffect : MonoBehaviour
{
	[SerializeField]
	private Shader _shader;

	[SerializeField]
	private bool _activate = true;

	private MaskableGraphic _mGraphic;
	private Material _material;

	private void Start()
	{
		if (_activate)
		{
			SetMaterial();
		}
	}

	public void SetMaterial()
	{
		_mGraphic = GetComponent<MaskableGraphic>();

		if (_mGraphic != null)
		{
			// Replaces only an unset material or Unity's default UI material and leaves any other
			// custom material in place.
			if (_mGraphic.material == null || _mGraphic.material.name == "Default UI Material")
			{
				if (_material == null)
				{
					_material = new Material(_shader);
				}
				_mGraphic.material = _material;
			}
		}
		else
		{
			DebugManager.LogError("Please attach component to a Graphical UI component");
		}
	}

	public void DeleteMaterial()
	{
		_mGraphic = GetComponent<MaskableGraphic>();

		if (_mGraphic != null)
		{
			if (_mGraphic.material.shader == _shader)
			{
				// Null makes the graphic fall back to its default material, while _material is
				// kept for reuse.
				_mGraphic.material = null;
			}
		}
		else
		{
			DebugManager.LogError("Please attach component to a Graphical UI component");
		}
	}

	public void SetColor(Color color)
	{
		_mGraphic = GetComponent<MaskableGraphic>();

		if (_mGraphic != null)
		{
			// If another custom material is assigned, SetMaterial keeps it, and the colour is
			// written to that material's _Color.
			if (_mGraphic.material.shader != _shader)
			{
				SetMaterial();
			}

			_mGraphic.material.SetColor("_Color", color);
		}
		else
		{
			DebugManager.LogError("Please attach component to a Graphical UI component");
		}
	}

	private void OnDestroy()
	{
		if(_material != null)
		{
			Destroy(_material);
		}
	}
}
