/*
 * Manages switchable color patterns for building parts. A JSON description is registered,
 * materials are built per target code and textured asynchronously, and scene parts are mapped to
 * those codes. RegisterColorChangeAsync must run first: it fills the code dictionaries, builds the
 * pattern list UI and sets IsSupported, which gates the mapping and selection methods.
 * SetChangeColorByName loads the current pattern's targets, color count, labels and optional view
 * point. ChangeColor, which only acts while IsOn, may move the camera, then steps a per-pattern
 * index with wraparound, swaps materials, shows a popup and updates UVs. Switching raises
 * OnPreviousSwitch before the state change and OnSwitch after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using Assets.Scripts.Core.BaseMaterial;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.SolarSimulation;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Threading.Tasks;

namespace Assets.Scripts.ColorArrangement
{
    public class ColorChange : SingletonMonoBehaviour<ColorChange>
    {
        /// <summary>
        /// Milliseconds ChangeColor waits after starting a camera move before it recolors.
        /// </summary>
        private static readonly int MOVE_CAMERA_DELAY = 1300;

        /// <summary>
        /// Most rows the pattern list is sized to show; more rows scroll inside that height.
        /// </summary>
        private static readonly float COLOR_PATTERN_LIST_DISP_MAX = 5f;

        private static readonly float COLOR_PATTERN_LIST_MARGIN = 1f;

        [SerializeField]
        private GameObject colorChangeButton;

        [SerializeField]
        private GameObject colorChangeToolButton;

        [SerializeField]
        private GameObject currentPattern;

        [SerializeField]
        private GameObject scrollView;

        [SerializeField]
        public Text currentPatternNameText;

        [SerializeField]
        private GameObject scrollViewContents;

        [SerializeField]
        private ColorChangeItem colorChangeItemPrefab;

        public ITexture2DLoader textureLoader;

        private CompositeDisposable loadTexturesDisposable;

        public JsonColorChanges changes;

        /// <summary>
        /// Target codes of the current pattern, taken from the JSON entry picked by
        /// SetChangeColorByName.
        /// </summary>
        private List<string> currentCodeList;

        private CameraOperation.ViewPoint currentViewPoint;

        /// <summary>
        /// Number of colors in the current pattern; ChangeColor wraps its index within
        /// 0..currentColorNum-1.
        /// </summary>
        private int currentColorNum;

        /// <summary>
        /// Maps each registered target code to the first scene part mapped to it; null until
        /// CodePartMappping supplies one.
        /// </summary>
        public Dictionary<string, GameObject> codePartDic { get; private set; } = new Dictionary<string, GameObject>();
        /// <summary>
        /// Target code to the name of the pattern that lists it; when several patterns list a code,
        /// the last one registered wins.
        /// </summary>
        private Dictionary<string, string> codeMainColorDic = new Dictionary<string, string>();
        /// <summary>
        /// Target code to one material set per pattern, with materials in the same order as that
        /// pattern's colors.
        /// </summary>
        private Dictionary<string, List<ColorMaterialSet>> codeColorMaterialDic = new Dictionary<string, List<ColorMaterialSet>>();
        /// <summary>
        /// Pattern name to its current color index, starting at 0, so each pattern remembers its
        /// own position.
        /// </summary>
        private Dictionary<string, int> colorCurrentIndexDic = new Dictionary<string, int>();
        private List<string> currentColorLabelList = new List<string>();

        public bool IsSupported { get; private set; }

        public bool IsOn { get; private set; }

        public static event Action<bool> OnPreviousSwitch;

        public static event Action<bool> OnSwitch;

        public string currentPatternName { get; private set; }

        /// <summary>
        /// Row height of the list item prefab, used to size the scroll view in
        /// RegisterColorChangeAsync.
        /// </summary>
        private float ColorPatternListItemHeight
        {
            get => ((RectTransform)colorChangeItemPrefab.transform).sizeDelta.y;
        }

        /// <summary>
        /// Listens to the other modes so that any of them turning on closes this one; OnDestroy
        /// removes the same handlers.
        /// </summary>
        private void Start()
        {
            DanmenModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            MaterialModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            SolarOperation.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            ColorCoordinate.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            PhotoWall.PhotoWallOperation.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
        }

        private void OnDestroy()
        {
            loadTexturesDisposable?.Dispose();
            codePartDic = null;
            codeMainColorDic = null;
            codeColorMaterialDic = null;
            changes = null;
            textureLoader = null;
            colorCurrentIndexDic = null;
            DanmenModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            MaterialModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            SolarOperation.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            ColorCoordinate.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            PhotoWall.PhotoWallOperation.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
        }

        /// <summary>
        /// Runs when another mode announces a switch. Only a true flag matters: it hides this
        /// mode's UI and clears IsOn directly, without calling SwitchOnOff, so this mode's own
        /// events are not raised.
        /// </summary>
        private void OnCollisionFuncPreviousSwitch(bool flag)
        {
            if (flag)
            {
                IsOn = false;
                colorChangeToolButton.SetActive(false);
                currentPattern.SetActive(false);
                scrollView.SetActive(false);
                colorChangeButton.GetComponent<ColorChangeButton>()?.UpdateButtonColorState(false);
                if (VRMode.XRLib.GetXRRunning())
                {
                    SingletonMonoBehaviour<VRMode.VRColorChange>.Instance.Inactivate();
                }
            }
        }

        /// <summary>
        /// Repeating the current state does nothing. Otherwise it updates the buttons and the VR
        /// counterpart, and it always closes the pattern list.
        /// </summary>
        public void SwitchOnOff(bool flag)
        {
            if (IsOn == flag)
            {
                return;
            }

            // Raised before the state changes so that listeners can react first; OnSwitch at the
            // end reports the finished switch.
            OnPreviousSwitch?.Invoke(flag);

            IsOn = flag;
            ShowColorPatternList(false);
            colorChangeToolButton.SetActive(flag);
            currentPattern.SetActive(flag);
            colorChangeButton.GetComponent<ColorChangeButton>()?.UpdateButtonColorState(flag);
            // Re-selects the current pattern with both flags false, so no color or camera change
            // happens here.
            SetChangeColorByName(currentPatternName, false, false);

            if (VRMode.XRLib.GetXRRunning())
            {
                if (flag)
                {
                    SingletonMonoBehaviour<VRMode.VRColorChange>.Instance.Activate();
                }
                else
                {
                    SingletonMonoBehaviour<VRMode.VRColorChange>.Instance.Inactivate();
                }
            }

            OnSwitch?.Invoke(flag);
        }

        /// <summary>
        /// Coroutine that clears earlier data, stops earlier texture loads, destroys old list rows
        /// and rebuilds everything from changes. It yields once per target after starting that
        /// target's loads. Textures may arrive later and are then applied to materials already in
        /// use. It ends by setting IsSupported and selecting the first pattern, so
        /// changes.colorchanges must not be empty.
        /// </summary>
        public IEnumerator RegisterColorChangeAsync(JsonColorChanges changes, ITexture2DLoader textureLoader, CancellationToken token)
        {
            ClearColoChangeInfo();
            loadTexturesDisposable?.Dispose();
            loadTexturesDisposable = new CompositeDisposable();

            this.changes = changes;
            this.textureLoader = textureLoader;

            foreach (Transform c in scrollViewContents.transform)
            {
                Destroy(c.gameObject);
            }

            foreach (JsonColorChanges.JsonColorChange colorChange in changes.colorchanges)
            {
                foreach (string target in colorChange.targets)
                {
                    try
                    {
                        // A code listed twice keeps its first entry and only logs a warning; the
                        // material list below keeps collecting sets under the same key.
                        codePartDic.Add(target, null);
                    }
                    catch (ArgumentException)
                    {
                        DebugWindow.Logging.Warning("Same Part exists.");
                    }

                    if (codeMainColorDic.ContainsKey(target))
                    {
                        codeMainColorDic[target] = colorChange.name;
                    }
                    else
                    {
                        codeMainColorDic.Add(target, colorChange.name);
                    }


                    try
                    {
                        codeColorMaterialDic.Add(target, new List<ColorMaterialSet>());
                    }
                    catch (ArgumentException)
                    {
                        DebugWindow.Logging.Warning("Same Part exists.");
                    }

                    List<string> textureURLList = new List<string>();
                    List<MaterialTextureURLSet> materialTextureSetList = new List<MaterialTextureURLSet>();

                    // Created per target, so each target gets its own Material instances even when
                    // patterns share base materials.
                    ColorMaterialSet colorMaterial = new ColorMaterialSet(colorChange.name);

                    // Each color clones its base material. The URL list is de-duplicated, so
                    // colors sharing a texture load it once and receive it on every matching
                    // material.
                    foreach (JsonColorChanges.JsonColorInfo colorInfo in colorChange.colors)
                    {
                        Material material = Instantiate(MaterialTable.FindBaseMaterial(colorInfo.base_material));
                        MaterialTextureURLSet materialUriSet = new MaterialTextureURLSet { material = material, texture_url = colorInfo.texture_url };
                        materialTextureSetList.Add(materialUriSet);
                        if (!textureURLList.Contains(colorInfo.texture_url))
                        {
                            textureURLList.Add(colorInfo.texture_url);
                        }
                    }

                    // Each call adds its load to the running ones, so every target's textures can
                    // finish.
                    StartLoadTextures(materialTextureSetList, textureURLList, token);
                    yield return null;

                    // The set is added after all materials are in place, and its index within
                    // materialList matches the color index that ChangeColor uses.
                    List<ColorMaterialSet> colorSetList = codeColorMaterialDic[target];
                    foreach (MaterialTextureURLSet materialTexturePair in materialTextureSetList)
                    {
                        colorMaterial.AddMaterial(materialTexturePair.material);
                    }
                    colorSetList.Add(colorMaterial);
                }

                // One list row per pattern; clicking it calls back into SetChangeColorByName or
                // ChangeColor.
                ColorChangeItem item = Instantiate(colorChangeItemPrefab);
                item.SetColorName(colorChange.name);
                item.transform.SetParent(scrollViewContents.transform);
                item.transform.localScale = new Vector3(1f, 1f, 1f);

                // Pattern names must be distinct, because Dictionary.Add throws on a repeated key.
                colorCurrentIndexDic.Add(colorChange.name, 0);
            }

            int itemNum = changes.colorchanges.Count;
            float viewSize = 0f;
            // Height of five rows with margins between them. For a 40-unit row: 40 + 41 × 4 = 204.
            float maxSizeWithoutMargin = (ColorPatternListItemHeight + (ColorPatternListItemHeight + COLOR_PATTERN_LIST_MARGIN) * (COLOR_PATTERN_LIST_DISP_MAX - 1));
            // A single pattern leaves the height at 0. Three patterns with 40-unit rows give 40 +
            // 41 × 2 = 122, and eight give 327, which is capped to 204.
            if (itemNum > 1)
            {
                viewSize = ColorPatternListItemHeight + (ColorPatternListItemHeight + COLOR_PATTERN_LIST_MARGIN) * (itemNum - 1);
            }
            if (viewSize > maxSizeWithoutMargin)
            {
                viewSize = maxSizeWithoutMargin;
            }

            scrollView.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollView.GetComponent<RectTransform>().sizeDelta.x, viewSize);
            ChangeMode(true);
            currentPatternNameText.text = changes.colorchanges[0].name;
            SetChangeColorByName(changes.colorchanges[0].name, false, false);
        }

        /// <summary>
        /// Runs one loader coroutine as an observable and keeps its subscription in
        /// loadTexturesDisposable. Disposing that collection ends the load, and so does cancelling
        /// the caller's token.
        /// </summary>
        private void StartLoadTextures(List<MaterialTextureURLSet> materialTextureList, List<string> textureList, CancellationToken token)
        {
            loadTexturesDisposable.Add(Observable.FromCoroutineValue<Texture2DLoaderLoadedInfo>(innerToken =>
                {
                    // Links the caller's token with the one UniRx cancels when the subscription is
                    // disposed.
                    CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(token, innerToken);
                    return textureLoader.LoadAsync(textureList, true, linkedSource.Token);
                }, true)
                .Subscribe(info =>
                {
                    string imgPath = info.GetImagePath();
                    // Each loaded image is applied to every material in this batch whose texture
                    // URL equals the loaded path.
                    foreach (Material material in materialTextureList.Where(i => i.texture_url == imgPath).Select(i => i.material))
                    {
                        info.SetTextureTo(material);
                    }
                }));
        }

        /// <summary>
        /// Ignored before registration finishes or for codes no pattern targets. Only the first
        /// part mapped to a code is kept. The type argument is not used.
        /// </summary>
        public void CodePartMappping(string code, GameObject part, BuzaiType type)
        {
            if (!IsSupported)
            {
                return;
            }

            if (!codePartDic.ContainsKey(code))
            {
                return;
            }

            if (codePartDic[code] == null)
            {
                codePartDic[code] = part;
            }
        }

        public void HideColorChange()
        {
            ChangeMode(false);
        }

        /// <summary>
        /// Only RegisterColorChangeAsync (true) and HideColorChange (false) change support, which
        /// also shows or hides the main button.
        /// </summary>
        private void ChangeMode(bool isSupported)
        {
            IsSupported = isSupported;
            colorChangeButton.SetActive(isSupported);
        }

        /// <summary>
        /// A new name loads the first matching pattern's data. The label text is set even when no
        /// pattern matches. When withColorChange is true, it then steps forward once through
        /// ChangeColor.
        /// </summary>
        public void SetChangeColorByName(string name, bool withColorChange, bool withCameraMove)
        {
            if (!IsSupported)
            {
                return;
            }

            if (!name.Equals(currentPatternName))
            {
                currentPatternName = name;

                foreach (JsonColorChanges.JsonColorChange colorChange in changes.colorchanges)
                {
                    if (colorChange.name.Equals(name))
                    {
                        currentCodeList = colorChange.targets;
                        currentColorNum = colorChange.colors.Count;

                        currentColorLabelList.Clear();

                        foreach (JsonColorChanges.JsonColorInfo info in colorChange.colors)
                        {
                            currentColorLabelList.Add(info.maker + " " + info.name);
                        }

                        // A pattern without keep_view_point clears the view point, so ChangeColor
                        // skips the camera move for it.
                        if (colorChange.keep_view_point)
                        {
                            currentViewPoint = new CameraOperation.ViewPoint
                            {
                                position = colorChange.view_point.vposition.Value,
                                to = colorChange.view_point.vto.Value,
                                up = colorChange.view_point.vup.Value,
                                viewing_angle = colorChange.view_point.viewing_angle,
                                aori = colorChange.view_point.aori
                            };

                            break;
                        }
                        else
                        {
                            currentViewPoint = null;
                            break;
                        }
                    }
                }

                currentPatternNameText.text = name;
            }

            if (withColorChange)
            {
                ChangeColor(true, withCameraMove);
            }
        }

        /// <summary>
        /// Selects the pattern registered for code and steps it forward. It returns false when
        /// unsupported or when the code is unknown, and true otherwise, even if ChangeColor returns
        /// early because the mode is off.
        /// </summary>
        public bool SetChangeColorByCode(string code)
        {
            DebugWindow.Logging.Debug("SetChangeColorByCode has been called.");
            DebugWindow.Logging.Debug("code = " + code);

            if (!IsSupported)
            {
                return false;
            }

            try
            {
                string name = codeMainColorDic[code];
                DebugWindow.Logging.Debug("name = " + name);

                if (name.Equals(currentPatternName))
                {
                    ChangeColor(true, false);
                }
                else
                {
                    SetChangeColorByName(name, true, false);
                }
            }
            catch (KeyNotFoundException)
            {
                DebugWindow.Logging.Debug("This code is not target.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Async void, so callers do not wait for it. With a camera move it awaits the delay before
        /// recoloring, and the index is read only after that wait.
        /// </summary>
        public async void ChangeColor(bool forward, bool withCameraMove)
        {
            if (!IsOn) return;

            int delay = 0;

            if (currentViewPoint != null && withCameraMove)
            {
                if (!VRMode.XRLib.GetXRRunning())
                {
                    // Outside XR the whole position is compared; inside XR, below, only x and z
                    // are, and the VR camera is moved to the view point instead.
                    if (!Camera.main.transform.position.Equals(currentViewPoint.position))
                    {
                        CameraOperation.MoveCamera(currentViewPoint, false);
                        delay = MOVE_CAMERA_DELAY;
                    }
                }
                else
                {
                    if ((SingletonMonoBehaviour<VRMode.VRCamera>.Instance.transform.position.x != currentViewPoint.position.x) ||
                        (SingletonMonoBehaviour<VRMode.VRCamera>.Instance.transform.position.z != currentViewPoint.position.z))
                    {
                        SingletonMonoBehaviour<VRMode.VRCamera>.Instance.MoveMainCameraToColorChangeView(currentViewPoint.position, currentViewPoint.to);
                        delay = MOVE_CAMERA_DELAY;
                    }
                }
                // Applied whenever a view point exists and a move was requested, even if the
                // camera was already in place.
                AoriHoseiMode.EnableAoriHosei(currentViewPoint.aori);
            }

            if (delay > 0) await Task.Delay(delay);

            int index = colorCurrentIndexDic[currentPatternName];
            if (forward)
            {
                index++;
            }
            else
            {
                index--;
            }

            // Wraps in both directions. With 3 colors, forward from 2 gives 3, which becomes 0;
            // back from 0 gives -1, which becomes 2.
            if (index >= currentColorNum)
            {
                index = 0;
            }
            else if (index < 0)
            {
                index = currentColorNum - 1;
            }

            colorCurrentIndexDic[currentPatternName] = index;

            foreach (string code in currentCodeList)
            {
                // Codes with no mapped part are skipped, so parts can be mapped after registration
                // and before the first change.
                var part = codePartDic[code];
                if (part == null)
                {
                    continue;
                }
                List<ColorMaterialSet> colorSetList = codeColorMaterialDic[code];

                Material material;
                List<Material> materialList = null;
                foreach (ColorMaterialSet colorSet in colorSetList)
                {
                    if (colorSet.colorName.Equals(currentPatternName))
                    {
                        materialList = colorSet.materialList;
                        break;
                    }
                }
                // Picks the material set of the current pattern; the index matches that pattern's
                // color order.
                material = materialList.ElementAt(index);

                foreach (MeshRenderer meshRenderer in part.GetComponentsInChildren<MeshRenderer>())
                {
                    meshRenderer.material = material;
                }
            }

            // Shows the label with its position, for example "Maker Name\n(2/3)" for index 1 of 3.
            string message = currentColorLabelList.ElementAt(index) + "\n(" + (index + 1) + "/" + currentColorLabelList.Count + ")";
            MessagePopup.Instance.Play(message, 0.75f);

            var data = Main.Instance.SceneData;
            // Searches every pattern, not just the current one, and writes UVs for each color
            // whose label equals the displayed maker-and-name string.
            foreach (JsonColorChanges.JsonColorChange jsonColorChange in changes.colorchanges)
            {
                foreach (JsonColorChanges.JsonColorInfo colorInfo in jsonColorChange.colors.Where(i => i.label == currentColorLabelList.ElementAt(index)))
                {
                    foreach (JsonColorChanges.JsonUVInfo uvProp in colorInfo.target_codes)
                    {
                        data.SetUVs(uvProp.code, uvProp.vuvs.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// With fewer than two patterns the list is never shown and false is returned; otherwise it
        /// returns the view's resulting active state.
        /// </summary>
        public bool ShowColorPatternList(bool show)
        {
            if (changes.colorchanges.Count < 2)
            {
                return false;
            }
            scrollView.SetActive(show);
            return scrollView.activeSelf;
        }

        public bool IsColorPatternListShown()
        {
            return scrollView.activeSelf;
        }

        /// <summary>
        /// Resets the pattern data but not IsSupported, the list rows or running texture loads;
        /// RegisterColorChangeAsync handles those.
        /// </summary>
        public void ClearColoChangeInfo()
        {
            changes = null;
            textureLoader = null;
            codePartDic.Clear();
            codeMainColorDic.Clear();
            codeColorMaterialDic.Clear();
            colorCurrentIndexDic.Clear();
            currentPatternName = null;
            currentCodeList = null;
            currentColorLabelList.Clear();
            currentViewPoint = null;
            currentColorNum = 0;
        }

        /// <summary>
        /// A struct holding a list reference, so copies share one materialList and AddMaterial on
        /// any copy changes it.
        /// </summary>
        public struct ColorMaterialSet
        {
            public string colorName;
            public List<Material> materialList;

            public ColorMaterialSet(string colorName)
            {
                this.colorName = colorName;
                materialList = new List<Material>();
            }

            public void AddMaterial(Material material)
            {
                materialList.Add(material);
            }
        }

        /// <summary>
        /// Pairs a cloned material with the texture URL it waits for in StartLoadTextures.
        /// </summary>
        public struct MaterialTextureURLSet
        {
            public Material material;
            public string texture_url;
        }
    }
}
