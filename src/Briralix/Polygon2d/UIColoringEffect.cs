/*
 * Puts a material built from _shader on the sibling MaskableGraphic when it has none or has
 * Unity's default UI material, and lets callers set that material's "_Color". The material is
 * created once per component, reused by later calls, and destroyed in OnDestroy. DeleteMaterial
 * clears the graphic's material only when it uses _shader. SetColor first calls SetMaterial when
 * the current shader differs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    [AddComponentMenu("Briralix/UIColoringEffect"), RequireComponent(typeof(RectTransform))]
    public class UIColoringEffect : MonoBehaviour
    {
        [SerializeField] private bool _activate = true;
        
        [SerializeField] 
        private Shader _shader;

        private MaskableGraphic _mGraphic;

        /// <summary>
        /// Created on the first SetMaterial call and reused afterwards; only this component's own
        /// material is destroyed in OnDestroy.
        /// </summary>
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
                // A graphic holding any other material keeps it; only null or the built-in
                // "Default UI Material" is replaced.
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
                    // Setting null makes the Graphic fall back to its default material. A graphic
                    // using another shader is left alone.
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
                if (_mGraphic.material.shader != _shader)
                {
                    SetMaterial();
                }
                // The color goes to whatever material the graphic holds now. That is still a
                // different material when SetMaterial declined to replace it.
                _mGraphic.material.SetColor("_Color", color);
            }
            else
            {
                DebugManager.LogError("Please attach component to a Graphical UI component");
            }
        }
        
        private void OnDestroy()
        {
            if (_material != null)
            {
                Destroy(_material);
            }
        }
    }
}
