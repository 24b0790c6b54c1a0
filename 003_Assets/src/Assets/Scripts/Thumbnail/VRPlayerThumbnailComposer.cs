/*
 * Builds and pages camera-view thumbnails for a loaded model, both in the flat shared thumbnail
 * strip and in the VR thumbnail panel. A load method reads a JsonCameraSet from a zip.
 * GenerateThumbnail then renders the start-view image plus one render texture per camera into
 * texDic. Paging methods ask the camera set for the next, previous or chosen group of cameras and
 * fill the slots from texDic. On the VR side, currentVRThumbnailMode selects camera groups,
 * color-change entries or fixed solar modes, and each slot's click listener is rewired on every
 * fill. GenerateThumbnail has to run before GenerateVRThumbnail, because the VR fill needs texDic.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using static Assets.Scripts.Core.JsonData.JsonColorChanges;
using static Assets.Scripts.Core.SolarSimulator;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.SolarSimulation;
using Assets.Scripts.VRMode;
using Assets.Scripts.VRMode.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Thumbnail
{
    /// <summary>
    /// Acts as the scene-wide thumbnail composer; the shared slot objects it fills belong to
    /// SharedThumbnail and SharedVRThumbnail, and this class only decides what goes into each slot.
    /// </summary>
    public class VRPlayerThumbnailComposer : SingletonMonoBehaviour<VRPlayerThumbnailComposer>,
        IThumbnailComposer
    {
        /// <summary>
        /// メインサムネ（モデルとは関係ない）
        /// </summary>
        [SerializeField]
        private ThumbnailImage MainThumbnail;

        /// <summary>
        /// 前のサムネへのボタン
        /// </summary>
        [SerializeField]
        private GameObject PreviousButton;

        /// <summary>
        /// 次のサムネへのボタン
        /// </summary>
        [SerializeField]
        private GameObject NextButton;

        //2枚目以降でも画像を使えるように保持しておく。
        private RenderTexture mainThumbnailTexture;
        //ビューポイントごとのサムネ画像
        private Dictionary<JsonCamera, RenderTexture> texDic;

        /// <summary>
        /// 外観・内観・ユーザー目線のサムネイルデータ
        /// </summary>
        public JsonCameraSet JsonCameraSet { get; private set; } = null;

        public event EventHandler<ThumbnailListChangedEventArgs> ThumbnailListChanged;

        private void InvokeThumbnailListChanged()
        {
            // Nothing is raised while no camera set is loaded or nobody has subscribed.
            if (this.JsonCameraSet == null || this.ThumbnailListChanged == null)
            {
                return;
            }

            // Each flag records only whether at least one camera of that view type is available,
            // so listeners can enable or disable the matching tab.
            var hasGaikan = this.JsonCameraSet.GetAvailableCameras(JsonCamera.ViewType.Appearance).Any();
            var hasNaikan = this.JsonCameraSet.GetAvailableCameras(JsonCamera.ViewType.Inside).Any();
            var hasUser = this.JsonCameraSet.GetAvailableCameras(JsonCamera.ViewType.UserReg).Any();

            var e = new ThumbnailListChangedEventArgs(
                this.JsonCameraSet.ThumbnailListType,
                this.JsonCameraSet.ThumbnailListIndex,
                this.JsonCameraSet.ThumbnailListCount,
                hasGaikan,
                hasNaikan,
                hasUser);
            this.ThumbnailListChanged(this, e);
        }

        #region VR

        /// <summary>
        /// Picks which source ChangeToNextVRThambnail, ChangeToPreviousVRThambnail and
        /// CurrentVRThumbnail page through: camera groups, color-change lists or the fixed solar
        /// modes.
        /// </summary>
        public IThumbnailComposer.Mode currentVRThumbnailMode { get; private set; }

        /// <summary>
        /// Set by the last VR fill and shown as page info in solar mode; in camera mode it ends as
        /// the type of the last camera processed.
        /// </summary>
        public IThumbnailComposer.ViewType currentVRViewType { get; private set; }

        #endregion VR

        /// <summary>
        /// サムネイルのクリアし、非表示にする
        /// </summary>
        public void Clear()
        {
            // Textures in texDic are not released here; they are freed only when GenerateThumbnail
            // rebuilds the dictionary.
            this.mainThumbnailTexture = null;
            this.MainThumbnail.gameObject.SetActive(false);

            this.PreviousButton.SetActive(false);
            this.NextButton.SetActive(false);

            // The set is disposed but the reference is kept until a load assigns a new one.
            this.JsonCameraSet?.Dispose();
        }
        public void LoadFromZipResource(string zipPath, string fileName, Version dataVer)
        {
            this.Clear();

            // The null-conditional chain leaves JsonCameraSet null when nothing is read, and
            // GenerateThumbnail then skips all rendering.
            this.JsonCameraSet = AccessData.FromJsonZipResource<JsonCameraSet>(zipPath, fileName)?
                .UpdateData(dataVer).CreateViewPoint(5);
        }

        public void LoadFromZipFile(string zipPath, string fileName, Version dataVer)
        {
            this.Clear();

            this.JsonCameraSet = AccessData.FromJsonZipFile<JsonCameraSet>(zipPath, fileName)?
                .UpdateData(dataVer).CreateViewPoint(5);
        }

        #region IThumbnailComposer IF

        public void GenerateThumbnail()
        {
            this.GenerateThumbnail(this.JsonCameraSet);
        }

        private void GenerateThumbnail(JsonCameraSet jsonCameraSet)
        {
            if (jsonCameraSet != null)
            {
                // The start-view image is kept in mainThumbnailTexture so the VR panel can reuse
                // it for that camera instead of a texDic entry.
                var cam = jsonCameraSet.GetStartViewCamera();
                if (cam != null)
                {
                    this.MainThumbnail.gameObject.SetActive(true);
                    this.mainThumbnailTexture = this.MainThumbnail.UpdateImage(cam.vposition.Value, cam.vto.Value,
                            cam.viewing_angle, cam.name, cam.aori);
                    this.MainThumbnail.SetAoriMode(cam.aori);
                }

                //外観と内観をわけ、それぞれのサムネイルを作る
                var targetCams = jsonCameraSet.GetSharedThumbnailList();

                //サムネ画像をreadonlyで持つ(スライド方式のため)
                //それに伴い、一度のサムネ生成を一箇所にしてそこから作る
                var imageSize = SharedThumbnail.Instance.SubThumbnails[0].Image.rectTransform.sizeDelta;
                // Old textures are released and destroyed before the rebuild; replacing the
                // dictionary alone would leave their GPU memory allocated.
                if (this.texDic != null)
                {
                    foreach (var oldTex in this.texDic.Values)
                    {
                        if (oldTex != null)
                        {
                            oldTex.Release();
                            Destroy(oldTex);
                        }
                    }
                }
                // Every camera in every group gets a texture sized to the first shared slot.
                // ToDictionary throws if the same camera object appears in more than one group.
                this.texDic = targetCams.SelectMany(i => i.Value.AsEnumerable()).ToDictionary(
                        i => i, i => ThumbnailImage.CreateTexture(imageSize,
                            i.vposition.Value, i.vto.Value, i.viewing_angle, i.aori));

                // Count() counts groups, not cameras: with one group the paging buttons stay
                // hidden, and with two or more both are shown.
                if (targetCams.Count() != 0)//サムネがあるとき
                {
                    if (targetCams.Count() > 1)//ページ送りボタンがいるとき
                    {
                        this.PreviousButton.SetActive(true);
                        this.NextButton.SetActive(true);
                    }

                    this.UpdateSharedThumbnails(jsonCameraSet.CurrentFloor());
                }
            }

            // The mode is reset to Normal even when no camera set is loaded.
            this.currentVRThumbnailMode = IThumbnailComposer.Mode.Normal;
        }

        public bool GenerateVRThumbnail()
        {
            return this.GenerateVRThumbnail(this.JsonCameraSet);
        }

        private bool GenerateVRThumbnail(JsonCameraSet jsonCameraSet)
        {
            // Starts true, so the result is true when there is no set or no textures yet; it
            // becomes false only when UpdateVRThumbnails hits its NullReferenceException path.
            var isSuccessed = true;

            if (isSuccessed)
            {
                if (jsonCameraSet != null && this.texDic != null)
                {
                    isSuccessed = this.UpdateVRThumbnails(jsonCameraSet.CurrentFloorVR(), jsonCameraSet.CurrentFloorNameVR());
                }
            }

            this.currentVRThumbnailMode = IThumbnailComposer.Mode.Normal;

            return isSuccessed;
        }

        public void ChangeToNextThambnail()
        {
            // NextFloor moves the set's current group before the popup reads CurrentFloorName, so
            // the popup shows the name of the newly shown group.
            this.UpdateSharedThumbnails(this.JsonCameraSet.NextFloor());

            MessagePopup.Instance.Play(this.JsonCameraSet.CurrentFloorName(), 1f);
        }

        public void ChangeToPreviousThambnail()
        {
            this.UpdateSharedThumbnails(this.JsonCameraSet.PreviousFloor());

            MessagePopup.Instance.Play(this.JsonCameraSet.CurrentFloorName(), 1f);
        }

        public void ChangeToThumbnail(JsonCamera.ViewType viewType)
        {
            this.UpdateSharedThumbnails(this.JsonCameraSet.GetFloor(viewType));
        }

        /// <summary>
        /// 共有したいサムネイルを更新する
        /// </summary>
        /// <param name="data"></param>
        private void UpdateSharedThumbnails(IEnumerable<JsonCamera> data)
        {
            // A null group leaves every slot as it was and raises no event.
            if (data == null)
            {
                return;
            }

            // Slot i shows the i-th camera of the group; with 3 cameras and 5 slots, slots 0 to 2
            // are filled and 3 and 4 are hidden, while cameras beyond the slot count are not
            // shown.
            for (var i = 0; i < SharedThumbnail.Instance.SubThumbnails.Count; i++)
            {
                var thumbnail = SharedThumbnail.Instance.SubThumbnails[i];
                var content = data.ElementAtOrDefault(i);

                if (content == null)
                {
                    thumbnail.gameObject.SetActive(false);
                    thumbnail.Clear();
                    continue;
                }

                thumbnail.SetLabel(content.name);

                // A camera with no rendered texture hides its slot rather than showing a stale
                // image.
                if (this.texDic.TryGetValue(content, out var tex))
                {
                    thumbnail.SetImage(tex);
                    thumbnail.SetPosition(content.vposition.Value, content.vto.Value, content.viewing_angle, content.name);
                    thumbnail.SetAoriMode(content.aori);
                    thumbnail.gameObject.SetActive(true);
                }
                else
                {
                    thumbnail.gameObject.SetActive(false);
                    thumbnail.Clear();
                }
            }

            this.InvokeThumbnailListChanged();
        }

        private bool UpdateVRThumbnails(IEnumerable<JsonCamera> data, string floorName)
        {
            for (var i = 0; i < SharedVRThumbnail.Instance.SubThumbnails.Count; i++)
            {
                var imageSet = SharedVRThumbnail.Instance.SubThumbnails[i];
                var thumbnail = imageSet.Image.GetComponent<VRThumbnailImage>();
                var toolButton = thumbnail.GetComponent<ToolButton>();
                // Listeners are cleared first so repeated fills do not stack click handlers on the
                // same button.
                toolButton.onClicked.RemoveAllListeners();

                var content = data.ElementAtOrDefault(i);

                if (content == null)
                {
                    imageSet.Image.SetActive(false);
                    thumbnail.Clear();
                    continue;
                }

                if (content.type == JsonCamera.ViewType.UserReg)
                {
                    this.currentVRViewType = IThumbnailComposer.ViewType.ユーザー;
                }
                else if (content.type == JsonCamera.ViewType.Inside)
                {
                    this.currentVRViewType = IThumbnailComposer.ViewType.内観;
                }
                else
                {
                    this.currentVRViewType = IThumbnailComposer.ViewType.外観;
                }


                // The start-view camera uses the main thumbnail texture instead of looking up
                // texDic.
                if (this.JsonCameraSet.GetStartViewCamera() == content)
                {
                    // Turning the object off and on makes Unity run its OnDisable and OnEnable
                    // again before the new image is set.
                    imageSet.Image.SetActive(false);
                    imageSet.Image.SetActive(true);

                    thumbnail.SetImage(this.mainThumbnailTexture);
                    thumbnail.SetPosition(content.vposition.Value, content.vto.Value, content.viewing_angle, content.name);
                    thumbnail.SetColorChangeName(null);
                    thumbnail.SetColorChangeKeepViewPoint(false);

                    imageSet.Label.GetComponent<Text>().text = content.name;

                    toolButton.onClicked.AddListener(() => { thumbnail.MoveMainCameraToThumbnailView(); });
                }
                else
                {
                    imageSet.Label.GetComponent<Text>().text = content.name;

                    try
                    {
                        if (this.texDic.TryGetValue(content, out var tex))
                        {
                            imageSet.Image.SetActive(false);
                            imageSet.Image.SetActive(true);

                            thumbnail.SetImage(tex);
                            thumbnail.SetPosition(content.vposition.Value, content.vto.Value, content.viewing_angle, content.name);
                            thumbnail.SetColorChangeName(null);
                            thumbnail.SetColorChangeKeepViewPoint(false);

                            toolButton.onClicked.AddListener(() => { thumbnail.MoveMainCameraToThumbnailView(); });
                        }
                        else
                        {
                            imageSet.Image.SetActive(false);
                            thumbnail.Clear();
                        }
                    }
                    catch (NullReferenceException)
                    {
                        //thumbnail.SetImage();がnullを返す処理があるとき、サムネが壊れやすくなってしまう問題が確認されている。
                        //何かしらで、一部のサムネイルでnull返しが混ざると、それより大きい番号のサムネを表示する
                        //処理が終わり、Labelは残っていて、Imageは表示されていない。
                        //それで困ることはないが、次のサムネイルへくり移ると
                        //NullRefernceExceptionを出して以後おかしくなる。
                        return false;
                    }
                }
            }

            // Page info and the change event are reached only when every slot filled without the
            // exception above.
            SharedVRThumbnail.Instance.UpdatePageInfo(this.JsonCameraSet.GetCurrentThumbnailInfo());

            this.InvokeThumbnailListChanged();

            return true;
        }

        public void UpdateVRSolarThumbnails()
        {
            void SetSolarThumbnail(string key, IReadOnlyDictionary<string, Sprite> thumbDict, VRThumbnailImage vrThumb)
            {
                vrThumb.ResetImage();

                if (thumbDict.TryGetValue(key, out var solarThumbnail))
                {
                    vrThumb.SetImage(solarThumbnail);
                }
            }

            // Fixed order of the solar slots; slot i shows modeIndex[i], and slots past the fifth
            // are hidden.
            var modeIndex = new MODE[] { MODE.春分, MODE.夏至, MODE.現在, MODE.秋分, MODE.冬至 };
            var thumbDict = VRSolarSimulation.Instance.ThumbnailData;

            for (var i = 0; i < SharedVRThumbnail.Instance.SubThumbnails.Count; i++)
            {
                // The type is solar for the whole panel, and the page info at the end shows this
                // type's name.
                this.currentVRViewType = IThumbnailComposer.ViewType.太陽光;

                var imageSet = SharedVRThumbnail.Instance.SubThumbnails[i];
                var thumbnail = imageSet.Image.GetComponent<VRThumbnailImage>();
                var toolButton = thumbnail.GetComponent<ToolButton>();
                toolButton.onClicked.RemoveAllListeners();

                if (i < modeIndex.Length)
                {
                    // The enum member name is used as the label, the key into the solar thumbnail
                    // sprites and the popup text.
                    var modeText = modeIndex[i].ToString();
                    imageSet.Label.GetComponent<Text>().text = modeText;

                    SetSolarThumbnail(modeText, thumbDict, thumbnail);
                    thumbnail.SetColorChangeName(modeText);
                    thumbnail.SetColorChangeKeepViewPoint(false);

                    imageSet.Image.SetActive(true);

                    // Copied into a per-iteration local so each lambda keeps its own mode;
                    // capturing i would give every button the final loop value.
                    var targetMode = modeIndex[i];
                    toolButton.onClicked.AddListener(() => { SolarOperation.Instance.OnStarted(targetMode); });
                    toolButton.onClicked.AddListener(() => { MessagePopup.Instance.Play(modeText, 1f); });

                }
                else
                {
                    imageSet.Image.SetActive(false);
                    thumbnail.Clear();
                }
            }

            SharedVRThumbnail.Instance.UpdatePageInfo(this.currentVRViewType.ToString());
        }

        public void UpdateVRColorThumbnails(List<JsonColorChange> data)
        {
            for (var i = 0; i < SharedVRThumbnail.Instance.SubThumbnails.Count; i++)
            {
                this.currentVRViewType = IThumbnailComposer.ViewType.カラーチェンジ;

                var imageSet = SharedVRThumbnail.Instance.SubThumbnails[i];
                var thumbnail = imageSet.Image.GetComponent<VRThumbnailImage>();
                var toolButton = thumbnail.GetComponent<ToolButton>();
                toolButton.onClicked.RemoveAllListeners();

                // Slots beyond the list length are hidden; the list must not be null.
                if (i < data.Count)
                {
                    var content = data[i];

                    imageSet.Label.GetComponent<Text>().text = content.name;

                    imageSet.Image.SetActive(false);
                    imageSet.Image.SetActive(true);

                    // No image is assigned here, only reset; the slot relies on the color-change
                    // name and the keep-viewpoint flag.
                    thumbnail.ResetImage();
                    thumbnail.SetColorChangeName(content.name);
                    thumbnail.SetColorChangeKeepViewPoint(content.keep_view_point);

                    toolButton.onClicked.AddListener(() => { thumbnail.MoveMainCameraToThumbnailView(); });

                }
                else
                {
                    imageSet.Image.SetActive(false);
                    thumbnail.Clear();
                }
            }

            SharedVRThumbnail.Instance.UpdatePageInfo(VRColorChange.Instance.GetCurrentThumbnailInfo());
        }

        public void ChangeToNextVRThambnail()
        {
            switch (this.currentVRThumbnailMode)
            {
                case IThumbnailComposer.Mode.Normal:
                    // Arguments are evaluated left to right, so CurrentFloorNameVR is read after
                    // NextFloorVR has moved the group. The success flag returned by
                    // UpdateVRThumbnails is not used.
                    this.UpdateVRThumbnails(this.JsonCameraSet.NextFloorVR(), this.JsonCameraSet.CurrentFloorNameVR());
                    break;
                case IThumbnailComposer.Mode.ColorChange:
                    this.UpdateVRColorThumbnails(VRColorChange.Instance.NextList());
                    break;
                // Solar mode has a single fixed page, so paging does nothing.
                case IThumbnailComposer.Mode.SolarSimulation:
                default:
                    return;
            }
        }

        public void ChangeToPreviousVRThambnail()
        {
            switch (this.currentVRThumbnailMode)
            {
                case IThumbnailComposer.Mode.Normal:
                    this.UpdateVRThumbnails(this.JsonCameraSet.PreviousFloorVR(), this.JsonCameraSet.CurrentFloorNameVR());
                    break;
                case IThumbnailComposer.Mode.ColorChange:
                    this.UpdateVRColorThumbnails(VRColorChange.Instance.PreviousList());
                    break;
                case IThumbnailComposer.Mode.SolarSimulation:
                default:
                    return;
            }
        }

        public void CurrentVRThumbnail()
        {
            if (this.currentVRThumbnailMode == IThumbnailComposer.Mode.ColorChange)
            {
                this.UpdateVRColorThumbnails(VRColorChange.Instance.CurrentList());
                return;
            }
            else if (this.currentVRThumbnailMode == IThumbnailComposer.Mode.SolarSimulation)
            {
                this.UpdateVRSolarThumbnails();
                return;
            }

            // Normal mode redraws the current camera group through GenerateVRThumbnail.
            this.GenerateVRThumbnail();
        }

        public void ChangeToSpecificVRThumbnail(string key)
        {
            // The mode switches to Normal only when the key resolves to a camera group; otherwise
            // the panel is left as it was.
            var cameras = this.JsonCameraSet.SpecificFloorVR(key);
            if (cameras != null)
            {
                this.currentVRThumbnailMode = IThumbnailComposer.Mode.Normal;
                this.UpdateVRThumbnails(cameras, key);
            }
        }

        public void ChangeColorChangeVRThumnbail()
        {
            this.currentVRThumbnailMode = IThumbnailComposer.Mode.ColorChange;
            this.UpdateVRColorThumbnails(VRColorChange.Instance.CurrentList());
        }

        public void ChangeSolarSimulationVRThumbnail()
        {
            this.currentVRThumbnailMode = IThumbnailComposer.Mode.SolarSimulation;
            this.UpdateVRSolarThumbnails();
        }

        public void ResetVRThumbnailMode()
        {
            this.currentVRThumbnailMode = IThumbnailComposer.Mode.Normal;
            this.currentVRViewType = IThumbnailComposer.ViewType.ユーザー;
        }

        public JsonCamera GetStartViewCamera()
        {
            // These lookups return null while no camera set is loaded.
            return this.JsonCameraSet?.GetStartViewCamera();
        }

        public JsonCamera GetFrontViewCamera()
        {
            return this.JsonCameraSet?.GetFrontViewCamera();
        }

        public JsonCamera GetMainInsideViewCamera()
        {
            return this.JsonCameraSet?.GetMainInsideViewCamera();
        }

        public bool MoveMainCamera(JsonCamera camera, bool directMove)
        {
            return ThumbnailComposerLib.MoveMainCamera(camera, directMove);
        }

        public bool MoveMainCameraToGaikanThumbnail(Vector3 dir, bool directMove)
        {
            // Only cameras of the appearance view type are offered as candidates for the direction
            // match.
            return ThumbnailComposerLib.MoveMainCameraToGaikanThumbnail(dir, directMove, this.JsonCameraSet.GetCameras(JsonCamera.ViewType.Appearance));
        }

        #endregion
    }
}
