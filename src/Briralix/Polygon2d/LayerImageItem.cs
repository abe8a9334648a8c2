/*
 * Each instance is one piece of a polygon picture tied to a LayerSymbolItem. The first instance to
 * Awake becomes a static hub. It deactivates its own GameObject and holds the services the static
 * accessors use, the symbol-to-items dictionary, one number material per symbol and a pool of
 * hiding materials. The hub handles SetSymbolSignal by passing the symbol to the items of the
 * previous and new active symbol. Those items show their background and move their number onto the
 * symbol's material copy, and the hub pulses a hint colour on the shared background material.
 * HideImageItemCoroutine reveals a finished piece with a growing radius, then ItemComplete swaps
 * in the image material. Initialize writes into the hub's dictionary, so the hub must have woken
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Briralix.Polygon2d;
using UnityEngine;
using Zenject;

public class LayerImageItem : Briralix.Polygon2d.LayerImageItem
{
}

namespace Briralix.Polygon2d
{
    public class LayerImageItem : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer _meshRenderer;

        [SerializeField]
        private MeshFilter _meshFilter;

        [SerializeField]
        private Collider _colliderMeshFilter;

        [SerializeField]
        private Collider2D _collider2D;

        [SerializeField]
        private MeshRenderer _imageMeshRenderer;

        [SerializeField]
        private MeshRenderer _numberRenderer;

        [SerializeField]
        private MeshRenderer _backgroundRenderer;

        [Inject]
        private readonly GameConfig gameConfig;

        [Inject]
        private readonly RuntimeGameConfig runtimeGameConfig;

        [Inject]
        private readonly CoroutineManager coroutineManager;

        [Inject]
        private readonly SignalBus signalBus;

        private Vector3 _meshSize = Vector3.one;
        private float _meshMagnitudeSize = 1.0f;

        /// <summary>
        /// One number material per symbol, shared by every item of that symbol and created on the
        /// first selection of any of them.
        /// </summary>
        private readonly Dictionary<LayerSymbolItem, Material> _numbersMaterials = new Dictionary<LayerSymbolItem, Material>();
        /// <summary>
        /// Hiding materials handed back after an animation; the createHiddenMaterial getter reuses
        /// these before cloning a new one.
        /// </summary>
        private readonly List<Material> _createHiddenMaterials = new List<Material>();

        /// <summary>
        /// The first instance to wake; every static accessor below reads through it, so using them
        /// before it exists throws.
        /// </summary>
        private static LayerImageItem _instance;

        private bool _isActive;
        private float _currentZoom;

        private Color _lastColor = Color.white;
        private float _lastNumberOpacity = 1.0f;

        private Color _newNumberColor = Color.white;

        private Material _hintMaterials;
        private Material _createHiddenMaterial;
        private Mesh _coloredMesh;
        private Mesh _numberMesh;
        private Mesh _backgroundMesh;

        private bool _otherAction;

        private Color _hintColor;

        private Coroutine _hintCoroutine;

        private LayerSymbolItem _symbolItem;
        private bool _selected;

        private List<Color> _newMeshColors;

        private readonly Dictionary<LayerSymbolItem, List<LayerImageItem>> _itemsDictionary = new Dictionary<LayerSymbolItem, List<LayerImageItem>>();

        private Coroutine _changeNumberOpacityCoroutine;

        private LayerSymbolItem _activateSymbol;

        public static LayerImageItem Instance { get { return _instance; } }

        /// <summary>
        /// These wrappers read the hub's injected fields, so every item uses the hub's services
        /// rather than its own.
        /// </summary>
        private static GameConfig _gameConfig { get { return _instance.gameConfig; } }
        private static RuntimeGameConfig _runtimeGameConfig { get { return _instance.runtimeGameConfig; } }
        private static CoroutineManager _coroutineManager { get { return _instance.coroutineManager; } }
        private static SignalBus _signalBus { get { return _instance.signalBus; } }

        public bool IsComplete { get; set; }

        #region '[PROPERTIES] NEW UPDATE'

        /// <summary>
        /// The getter takes the first pooled material or clones HiddingEffectMaterial. Setting null
        /// puts the current material back in the pool once, so a finished animation releases it by
        /// assigning null rather than destroying it.
        /// </summary>
        private Material createHiddenMaterial
        {
            get
            {
                if (_createHiddenMaterial == null)
                {
                    if (_instance._createHiddenMaterials.Any())
                    {
                        _createHiddenMaterial = _instance._createHiddenMaterials.ElementAt(0);
                        _instance._createHiddenMaterials.RemoveAt(0);
                    }
                    else _createHiddenMaterial = new Material(_gameConfig.HiddingEffectMaterial);
                }
                return _createHiddenMaterial;
            }
            set
            {
                if (value == null && _createHiddenMaterial != null && !_instance._createHiddenMaterials.Contains(_createHiddenMaterial))
                    _instance._createHiddenMaterials.Add(_createHiddenMaterial);

                _createHiddenMaterial = value;
            }
        }

        /// <summary>
        /// Reads and writes the hub's dictionary under this item's symbol. The setter adds only
        /// when the key is absent, so the first material stored for a symbol wins. The getter
        /// yields null with no hub or no symbol.
        /// </summary>
        private Material _createNumberMaterial
        {
            get
            {
                if (_instance != null && _symbolItem != null && _instance._numbersMaterials.ContainsKey(_symbolItem))
                    return _instance._numbersMaterials[_symbolItem];
                return null;
            }
            set
            {
                if (_instance != null && _symbolItem != null && !_instance._numbersMaterials.ContainsKey(_symbolItem))
                    _instance._numbersMaterials.Add(_symbolItem, value);
            }
        }

        public LayerSymbolItem Symbol { get { return _symbolItem; } }

        public string Key { get { return _symbolItem.Key; } }

        public Mesh GetMesh { get { return _meshFilter.sharedMesh; } }

        public Vector3 GetSize()
        {
            return _meshSize;
        }

        public float GetMagnitudeSize()
        {
            return _meshMagnitudeSize;
        }

        public Vector3 GetCenter()
        {
            return transform.position;
        }

        #endregion

        #region '[ANIMATIONS]'

        /// <summary>
        /// Only the first instance does any setup here; later instances leave Awake without
        /// touching the shared materials or the signal bus.
        /// </summary>
        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this;

                gameObject.SetActive(false);

                _hintColor = _gameConfig.NumberHintColor;

                // Both shared materials start untinted; the hint pulse and the hub's number fade
                // change these same colours later.
                _gameConfig.BackgroundMaterial.SetColor("_Color", Color.white);
                _gameConfig.NumbersMaterial.SetColor("_Color", Color.white);

                _signalBus.Subscribe<SetSymbolSignal>(OnSetSymbol);
                _signalBus.Subscribe<OtherActionSignal>(OnOtherAction);
            }
        }

        /// <summary>
        /// Items of the same symbol share one list in the hub, which OnSetSymbol walks to select or
        /// deselect them together.
        /// </summary>
        public void Initialize(LayerSymbolItem symbol)
        {
            if (_instance._itemsDictionary.ContainsKey(symbol))
                _instance._itemsDictionary[symbol].Add(this);
            else _instance._itemsDictionary.Add(symbol, new List<LayerImageItem>() { this });

            _symbolItem = symbol;

            ReInitialize();
        }

        /// <summary>
        /// Resets the piece for play or replay. The collider is enabled only for an incomplete
        /// piece outside replay. The image renderer shows only for a completed piece outside
        /// replay.
        /// </summary>
        public void ReInitialize(bool forReplay = false)
        {
            _meshRenderer.materials = new Material[0];

            _meshSize = _meshFilter.sharedMesh.bounds.size;
            // Example: bounds of 3 by 4 by 0 give a magnitude of 5.
            _meshMagnitudeSize = _meshSize.magnitude;

            SetColliderStatus(!forReplay && !IsComplete);
            _meshRenderer.enabled = false;

            if (_imageMeshRenderer != null)
                _imageMeshRenderer.enabled = !forReplay && IsComplete;

            // The background and number setup inside runs once per item because the mesh fields
            // stay cached afterwards; later calls only reset visibility and opacity.
            if (!IsComplete && !forReplay)
            {
                if (_backgroundRenderer != null)
                {
                    if (_backgroundMesh == null)
                    {
                        _backgroundMesh = _backgroundRenderer.GetComponent<MeshFilter>().sharedMesh;

                        _backgroundRenderer.sharedMaterial = _gameConfig.BackgroundMaterial;
                        _backgroundRenderer.gameObject.SetActive(true);

                        // The symbol colour goes into the background mesh's vertex colours,
                        // leaving the shared material's _Color free for the hint tint.
                        SetMeshColor(_backgroundMesh, _symbolItem.Color);
                    }

                    _backgroundRenderer.enabled = false;
                }

                if (_numberRenderer != null)
                {
                    if (_numberMesh == null)
                    {
                        _numberMesh = _numberRenderer.GetComponent<MeshFilter>().sharedMesh;

                        _numberRenderer.sharedMaterial = _gameConfig.NumbersMaterial;
                        _numberRenderer.gameObject.SetActive(true);
                    }

                    _numberRenderer.enabled = true;

                    SetNumberOpacity(1.0f);
                }
            }
        }

        /// <summary>
        /// The list length comes from the vertex count of the first mesh passed in; later calls
        /// refill a list of that same length.
        /// </summary>
        private void SetMeshColor(Mesh mesh, Color color)
        {
            if (_newMeshColors == null)
                _newMeshColors = Enumerable.Repeat(color, mesh.vertexCount).ToList();
            else _newMeshColors = Enumerable.Repeat(color, _newMeshColors.Count).ToList();
            mesh.SetColors(_newMeshColors);
        }

        /// <summary>
        /// Does nothing unless IsComplete is already true. Otherwise it shows the image mesh,
        /// disables input and hides the background and number.
        /// </summary>
        public void ItemComplete(bool changeLayer)
        {
            if (IsComplete)
            {
                InitializeCompleteImage();

                _meshRenderer.enabled = true;
                SetColliderStatus(false);

                // Unlike ReInitialize, these lines do not check the renderers for null, so a
                // completed item needs both assigned.
                _backgroundRenderer.sharedMaterial = _gameConfig.BackgroundMaterial;

                SetMaterial(_gameConfig.ImageMaterial);

                _backgroundRenderer.enabled = false;
                _numberRenderer.enabled = false;

                if (changeLayer)
                    SetSvgLayers(true);
            }
        }

        /// <summary>
        /// Clones _meshRenderer into a separate image renderer on the Image layer the first time it
        /// is needed, then simply enables it.
        /// </summary>
        private void InitializeCompleteImage()
        {
            // The first call takes the background mesh; any later call takes the piece's own mesh.
            if (_coloredMesh == null)
                _coloredMesh = _backgroundMesh;
            else _coloredMesh = _meshFilter.sharedMesh;

            if (_imageMeshRenderer == null)
            {
                _imageMeshRenderer = Instantiate(_meshRenderer, _meshRenderer.transform.parent);
                _imageMeshRenderer.gameObject.layer = _gameConfig.GetLayer(GameEnums.Layers.Image);
                _imageMeshRenderer.sharedMaterial = _gameConfig.ImageMaterial;
            }

            _imageMeshRenderer.enabled = true;
        }

        public void SetSvgLayers(bool complete)
        {
            if (_imageMeshRenderer != null)
                _imageMeshRenderer.enabled = complete;
        }

        /// <summary>
        /// A null material clears the renderer's material list instead of assigning null.
        /// </summary>
        public void SetMaterial(Material material)
        {
            if (material != null)
                _meshRenderer.sharedMaterial = material;
            else _meshRenderer.sharedMaterials = new Material[0];
        }

        #endregion

        private void OnSetSymbol(SetSymbolSignal signal)
        {
            OnSetSymbol(signal.SymbolItem);
        }

        /// <summary>
        /// On the hub, this routes the selection. It first forwards the new symbol to the
        /// previously active symbol's items so they can deselect. Only a null or AutoSelect symbol
        /// then becomes active, stops any hint and is forwarded to its own items. The hint pulses
        /// with the configured count and delay when hints are enabled, or once with no delay during
        /// the tutorial. On any other item this branch is skipped for complete or unassigned
        /// pieces.
        /// </summary>
        private void OnSetSymbol(LayerSymbolItem symbolItem)
        {
            if (_instance == this)
            {
                if (_itemsDictionary.Any())
                {
                    if (_activateSymbol != null && _itemsDictionary.ContainsKey(_activateSymbol))
                        _itemsDictionary[_activateSymbol].ForEach(i => { i.OnSetSymbol(symbolItem); });

                    if (symbolItem == null || symbolItem.AutoSelect)
                    {
                        StopHintCoroutine();

                        if (_activateSymbol != symbolItem)
                            _activateSymbol = symbolItem;

                        if (_activateSymbol != null && _itemsDictionary.ContainsKey(_activateSymbol))
                        {
                            _itemsDictionary[_activateSymbol].ForEach(i => { i.OnSetSymbol(symbolItem); });

                            if (!TutorialManager.Activate)
                            {
                                if (_runtimeGameConfig.Settings.HintsEnable)
                                    _hintCoroutine = _coroutineManager.StartCoroutine(HintPulseCoroutine(_gameConfig.GetHighlightPulseCount, 2.0f, _gameConfig.GetHighlightDelay));
                            }
                            else _hintCoroutine = _coroutineManager.StartCoroutine(HintPulseCoroutine(0, 2.0f, 0));

                            return;
                        }
                    }
                }
            }
            else if (!IsComplete && _symbolItem != null)
            {
                if (symbolItem != _symbolItem)
                {
                    // A selected item gives up its selection only for a null or AutoSelect symbol,
                    // returning to the shared white number material.
                    if (_selected && (symbolItem == null || symbolItem.AutoSelect))
                    {
                        _selected = false;
                        _backgroundRenderer.enabled = false;
                        _lastColor = Color.white;
                        _numberRenderer.sharedMaterial = _gameConfig.NumbersMaterial;
                    }
                }
                else
                {
                    // The matching item shows its background. On its first selection it moves the
                    // number onto the symbol's own material, so the number colour can change apart
                    // from unselected items.
                    _backgroundRenderer.enabled = true;

                    if (!_selected)
                    {
                        if (_createNumberMaterial == null)
                            _createNumberMaterial = new Material(_gameConfig.NumbersMaterial);
                        _numberRenderer.sharedMaterial = _createNumberMaterial;

                        _selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored for complete items. A running fade is cancelled first so it cannot overwrite
        /// this value on its next frame. _lastNumberOpacity is not updated here, so the next fade
        /// starts from its previous value.
        /// </summary>
        public void SetNumberOpacity(float value)
        {
            if (!IsComplete)
            {
                if (_changeNumberOpacityCoroutine != null)
                {
                    _coroutineManager.StopCoroutine(_changeNumberOpacityCoroutine);
                    _changeNumberOpacityCoroutine = null;
                }

                SetNumberMeshOpacity(value);
            }
        }

        /// <summary>
        /// Maps the opacity to a grey between black and white, snapping to white above
        /// NumbersOpacityWhite. Example: 0.5 gives grey 0.5 when the threshold is higher. The hub
        /// writes the shared numbers material, which every unselected item uses. Other items write
        /// their symbol's material. The global flag skips selected or complete items.
        /// </summary>
        private void SetNumberMeshOpacity(float value, bool global = false)
        {
            if (global)
            {
                if (_selected || IsComplete) return;
            }

            _newNumberColor = Color.Lerp(Color.black, Color.white, value);
            if (value > _gameConfig.NumbersOpacityWhite)
                _newNumberColor = Color.white;

            if (_instance != this)
            {
                if (_numberMesh != null && _numberRenderer != null)
                    SetNumberMeshColor(_newNumberColor, true);
            }
            else _gameConfig.NumbersMaterial.SetColor("_Color", _newNumberColor);
        }

        /// <summary>
        /// The material written here is shared by every item of the symbol, so one call recolours
        /// all of them.
        /// </summary>
        private void SetNumberMeshColor(Color color, bool force)
        {
            if ((_selected || IsComplete) && !force) return;

            if (_createNumberMaterial != null)
                _createNumberMaterial.SetColor("_Color", color);
        }

        /// <summary>
        /// Restarts the fade at speed 1, so going from 1 to 0.25 takes about 0.75 seconds.
        /// </summary>
        public void ChangeNumberOpacity(float value)
        {
            if (!IsComplete && _coroutineManager != null)
            {
                if (_changeNumberOpacityCoroutine != null)
                    _coroutineManager.StopCoroutine(_changeNumberOpacityCoroutine);
                _changeNumberOpacityCoroutine = _coroutineManager.StartCoroutine(ChangeNumberOpacityCoroutine(value, 1.0f));
            }
        }

        /// <summary>
        /// Steps the opacity by deltaTime times speed each frame and clamps at the target. When
        /// start and target are equal, the loop never runs.
        /// </summary>
        private IEnumerator ChangeNumberOpacityCoroutine(float value, float speed)
        {
            var currentValue = _lastNumberOpacity;

            var forward = currentValue < value;

            while (forward ? currentValue < value : currentValue > value)
            {
                currentValue += (forward ? Time.deltaTime : -Time.deltaTime) * speed;

                if (forward)
                {
                    if (currentValue > value)
                        currentValue = value;
                }
                else
                {
                    if (currentValue < value)
                        currentValue = value;
                }

                _lastNumberOpacity = currentValue;

                SetNumberMeshOpacity(currentValue, _instance == this);

                yield return null;
            }

            // After a non-hub item fades upward, it is put back on the shared numbers material.
            if ((_instance != this) && forward) _numberRenderer.sharedMaterial = _gameConfig.NumbersMaterial;

            _changeNumberOpacityCoroutine = null;
        }

        /// <summary>
        /// Only the hub subscribes; the flag makes the hint delay wait one more period.
        /// </summary>
        private void OnOtherAction()
        {
            _otherAction = true;
        }

        private void StopHintCoroutine()
        {
            if (_hintCoroutine != null)
            {
                _coroutineManager.StopCoroutine(_hintCoroutine);
                _hintCoroutine = null;
            }
        }

        /// <summary>
        /// After the delay, runs count+1 passes of t between 0 and 1, alternating direction.
        /// Example: count 2 and speed 2 give up, down, up, each about 0.5 seconds, ending near the
        /// hint colour. A count of 0 gives a single rise.
        /// </summary>
        private IEnumerator HintPulseCoroutine(int count, float speed, float delay)
        {
            _gameConfig.BackgroundMaterial.SetColor("_Color", Color.white);

            // The wait repeats in whole delay periods until one passes with no OtherActionSignal.
            if (delay > 0.0f)
            {
                _otherAction = true;

                var waitDelay = new WaitForSeconds(delay);

                while (_otherAction)
                {
                    _otherAction = false;
                    yield return waitDelay;
                }
            }

            float t = 0.0f;

            bool forward = true;

            for (int i = 0; i < count + 1; i++)
            {
                while (forward ? t < 1.0f : t > 0.0f)
                {
                    _lastColor = Color.Lerp(Color.white, _instance._hintColor, t);
                    _gameConfig.BackgroundMaterial.SetColor("_Color", _lastColor);

                    t += (forward ? Time.deltaTime : -Time.deltaTime) * speed;

                    yield return null;
                }

                forward = !forward;
            }

            _hintCoroutine = null;
        }

        #region '[SHIDING CONTROLS]'

        /// <summary>
        /// With changeLayer, the piece is marked complete and stops taking input before the wait,
        /// so it cannot be hit again mid-animation. Without changeLayer, ItemComplete acts only if
        /// IsComplete was set elsewhere.
        /// </summary>
        public IEnumerator HideImageItemCoroutine(Vector2 position, bool changeLayer = false, float delay = 0.0f, Action callback = null)
        {
            InitializeCompleteImage();

            if (changeLayer)
            {
                IsComplete = true;
                SetColliderStatus(false);
            }

            if (delay > 0)
                yield return new WaitForSeconds(delay);
            else yield return null;

            _meshRenderer.enabled = true;

            if (!_runtimeGameConfig.Settings.DisableAnimations && _meshFilter != null && _meshFilter.sharedMesh != null)
            {
                var meshSize = _meshFilter.sharedMesh.bounds.size;

                var dMax = Mathf.Max(meshSize.x, meshSize.y);

                // The radius grows from 0.25 up to the larger side. The speed scales with size, so
                // the reveal takes about AddvanceHiddingSpeed seconds for any piece. Example: a
                // side of 10 with a setting of 2 gives 5 per second, about 1.95 seconds.
                var speed = dMax / _gameConfig.AddvanceHiddingSpeed;

                createHiddenMaterial.SetColor("_Color", Color.clear);
                createHiddenMaterial.SetVector("_ClickPos", position);
                SetMaterial(createHiddenMaterial);

                float value = 0.25f;

                while (value < dMax)
                {
                    createHiddenMaterial.SetFloat("_Radius", value);
                    value += Time.deltaTime * speed;
                    yield return null;
                }

                // Assigning null returns the material to the hub's pool for reuse.
                createHiddenMaterial = null;
            }

            ItemComplete(changeLayer);

            if (callback != null)
                callback();
        }

        /// <summary>
        /// A 3D collider takes priority; the 2D one is touched only when there is no 3D collider.
        /// </summary>
        private void SetColliderStatus(bool status)
        {
            if (_colliderMeshFilter != null)
                _colliderMeshFilter.enabled = status;
            else if (_collider2D != null)
                _collider2D.enabled = status;
        }

        private void OnDestroy()
        {
            if (_createHiddenMaterial != null)
                Destroy(_createHiddenMaterial);
            if (_createNumberMaterial != null)
                Destroy(_createNumberMaterial);
            // The hub also destroys every pooled hiding material.
            if (_instance == this)
            {
                foreach (var hiddenMaterial in _createHiddenMaterials)
                    Destroy(hiddenMaterial);
            }
        }

        #endregion
    }
}
