/*
 * Holds the camera list from JSON plus an internal order of inside floors, and turns them into
 * pages of cameras for browsing. UpdateData can add a hidden appearance copy of the main view.
 * CreateViewPoint then normalizes and sorts every camera and groups the available non-main ones
 * into pages, and the floor navigation methods move one shared current-page index over those
 * pages, wrapping at both ends. Page-based members rely on CreateViewPoint having built the page
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.Core.JsonData
{
    /// <summary>
    /// 複数個のカメラポジションを定義する JSON データのクラス。
    ///
    /// 内部利用の表示順定義を保持します。
    /// </summary>
    [Serializable]
    public class JsonCameraSet : IDisposable
    {
        /// <summary>
        /// 内部利用の表示順。
        ///
        /// camera_set.json では定義できないため、camera_set.json と同等の JSON 形式でのみ定義する。
        /// </summary>
        [SerializeField] private string[] InternalFloorOrder;

        /// <summary>
        /// camera_set.json で定義する表示順。
        /// </summary>
        [SerializeField] private List<JsonCamera> CameraSet;

        /// <summary>
        /// Jagged array of pages, null until CreateViewPoint runs; each page holds cameras of a
        /// single type, in sorted order.
        /// </summary>
        private JsonCamera[][] _PageCamerasList = null;
        private const int PageCamerasCountMaxDefault = 5;
        /// <summary>
        /// Index into _PageCamerasList shared by every floor navigation method; ClearFloor resets
        /// it to 0.
        /// </summary>
        private int _CurrentPageCamerasListIndex = 0;

        private JsonCamera[] GetCurrentPageCameras()
        {
            // Returns an empty array instead of throwing when no pages are built or the index is
            // past the end, as happens with zero pages.
            return this._PageCamerasList == null || this._CurrentPageCamerasListIndex >= this._PageCamerasList.Length
                ? Array.Empty<JsonCamera>()
                : this._PageCamerasList[this._CurrentPageCamerasListIndex];
        }

        private static System.Nullable<JsonCamera.ViewType> GetPageCamerasType(IEnumerable<JsonCamera> pageCameras)
        {
            // A page's type and name come from its first camera; a null or empty page gives null.
            return pageCameras?.FirstOrDefault()?.type;
        }

        private static string GetPageCamerasName(IEnumerable<JsonCamera> pageCameras)
        {
            return pageCameras?.FirstOrDefault()?.floor_name;
        }

        private void NextPageCameras()
        {
            if (this._PageCamerasList == null)
            {
                // Navigating before CreateViewPoint throws, while an empty page list makes this a
                // no-op.
                throw new InvalidOperationException(nameof(NextPageCameras));
            }
            else if (this._PageCamerasList.Length == 0)
            {
                return;
            }

            // Wraps around: with 3 pages, index 2 moves to 0.
            this._CurrentPageCamerasListIndex =
                (this._CurrentPageCamerasListIndex + 1) % this._PageCamerasList.Length;
        }

        private void PrevPageCameras()
        {
            if (this._PageCamerasList == null)
            {
                throw new InvalidOperationException(nameof(PrevPageCameras));
            }
            else if (this._PageCamerasList.Length == 0)
            {
                return;
            }

            // Adding the length keeps the value non-negative: with 3 pages, index 0 moves to (0 -
            // 1 + 3) % 3 = 2.
            this._CurrentPageCamerasListIndex =
                (this._CurrentPageCamerasListIndex - 1 + this._PageCamerasList.Length) % this._PageCamerasList.Length;
        }

        private void SpecificPageCameras(JsonCamera.ViewType viewType)
        {
            if (this._PageCamerasList == null)
            {
                throw new InvalidOperationException(nameof(NextPageCameras));
            }

            // Jumps to the first page of the given type; if no page matches, the current index
            // stays as it was.
            var index =
                Array.FindIndex(this._PageCamerasList, pageCameras => GetPageCamerasType(pageCameras) == viewType);
            if (index >= 0)
            {
                this._CurrentPageCamerasListIndex = index;
            }
        }

        private bool IsAvailable(JsonCamera camera)
        {
            // A camera counts only if it is enabled, has a position and a target, and does not
            // look straight down. An inside camera must also name a floor listed in
            // InternalFloorOrder, so InternalFloorOrder must be non-null whenever an inside camera
            // reaches this check.
            var result = camera.is_available && camera.IsValid() && !camera.IsBirdEye();
            if (result)
            {
                result = camera.type != JsonCamera.ViewType.Inside || InternalFloorOrder.Contains(camera.floor_name);
            }

            return result;
        }

        public IEnumerable<JsonCamera> GetCameras()
        {
            // Filters on IsValid only, so disabled and bird's-eye cameras are included; a null
            // CameraSet gives an empty sequence.
            return this.CameraSet?.Where(i => i.IsValid()) ?? Enumerable.Empty<JsonCamera>();
        }

        public IEnumerable<JsonCamera> GetCameras(JsonCamera.ViewType viewType)
        {
            return this.CameraSet?.Where(i => i.type == viewType && i.IsValid()) ?? Enumerable.Empty<JsonCamera>();
        }

        public IEnumerable<JsonCamera> GetAvailableCameras()
        {
            return this.CameraSet?.Where(i => IsAvailable(i)) ?? Enumerable.Empty<JsonCamera>();
        }

        public IEnumerable<JsonCamera> GetAvailableCameras(JsonCamera.ViewType viewType)
        {
            return this.CameraSet?.Where(i => i.type == viewType && IsAvailable(i)) ?? Enumerable.Empty<JsonCamera>();
        }

        public Dictionary<string, IEnumerable<JsonCamera>> GetSharedThumbnailList()
        {
            if (this._PageCamerasList == null)
            {
                throw new System.InvalidOperationException(nameof(GetSharedThumbnailList));
            }

            // Pages sharing a floor name, such as a type split into several pages, are merged
            // under one key; a null floor name throws.
            return this._PageCamerasList.GroupBy(cameras => GetPageCamerasName(cameras))
                .ToDictionary(group => group.Key, group => group.SelectMany(cameras => cameras));
        }

        public JsonCamera GetStartViewCamera()
        {
            return this.GetAvailableCameras(JsonCamera.ViewType.MainVew).FirstOrDefault();
        }

        public JsonCamera GetFrontViewCamera()
        {
            // After UpdateData and the sort in CreateViewPoint, the added order-0 copy of the main
            // view comes ahead of the shifted originals here, even though that copy is disabled.
            return this.GetCameras(JsonCamera.ViewType.Appearance).FirstOrDefault();
        }

        public JsonCamera GetMainInsideViewCamera()
        {
            return this.GetCameras(JsonCamera.ViewType.Inside).FirstOrDefault();
        }

        public string GetTopThumbnailKeyUserVR()
        {
            throw new NotSupportedException(nameof(GetTopThumbnailKeyUserVR));
        }

        public string GetTopThumbnailKeyInternalVR()
        {
            throw new NotSupportedException(nameof(GetTopThumbnailKeyInternalVR));
        }

        public string GetTopThumbnailKeyAppearanceVR()
        {
            throw new NotSupportedException(nameof(GetTopThumbnailKeyAppearanceVR));
        }

        public System.Nullable<JsonCamera.ViewType> ThumbnailListType => CurrentFloorType();
        public int ThumbnailListIndex => this._CurrentPageCamerasListIndex;
        /// <summary>
        /// Throws if read before CreateViewPoint, because the page array is still null.
        /// </summary>
        public int ThumbnailListCount => this._PageCamerasList.Length;

        public JsonCameraSet UpdateData(Version dataVer)
        {
            var needUpdate = this.CameraSet != null;

            if (needUpdate)
            {
                // [外観]撮影を追加
                if (this.CameraSet.FirstOrDefault(i => i.type == JsonCamera.ViewType.Appearance) != null)
                {
                    // The copy is made only when both an appearance camera and a main-view camera
                    // exist.
                    var mainCam = this.CameraSet.FirstOrDefault(i => i.type == JsonCamera.ViewType.MainVew);
                    if (mainCam != null)
                    {
                        // Existing appearance cameras move back one place so the copy can take
                        // order 0; orders 0 and 1 become 1 and 2.
                        foreach (var cam in this.CameraSet.Where(i => i.type == JsonCamera.ViewType.Appearance))
                        {
                            cam.order++;
                        }
                        var addAppearance = mainCam.Clone() as JsonCamera;
                        addAppearance.type = JsonCamera.ViewType.Appearance;
                        // Marked unavailable, so it never lands in a page, but GetCameras and
                        // GetFrontViewCamera still return it.
                        addAppearance.is_available = false;
                        addAppearance.order = 0;
                        // A second call adds another copy and shifts the orders again, because
                        // nothing records that the set was already updated.
                        this.CameraSet.Add(addAppearance);
                    }
                }
            }

            return this;
        }

        public JsonCameraSet CreateViewPoint(int pageCamerasCountMax = PageCamerasCountMaxDefault)
        {
            // Returns null and leaves any existing pages untouched when there are no cameras or
            // the page size is not positive.
            if (this.CameraSet == null || pageCamerasCountMax <= 0)
            {
                return null;
            }

            // Every camera is normalized before filtering, because IsAvailable reads the rebuilt
            // vectors.
            this.CameraSet.ForEach(i => i.Create());
            this.CameraSet.Sort(this.CameraCompareOrder);

            // Pages are formed per type, not per floor. Main-view cameras are left out, groups
            // follow the sorted type order, and each type is cut into chunks of up to
            // pageCamerasCountMax. Seven available inside cameras with the default of 5 give pages
            // of 5 and 2, and each page is named after its own first camera's floor.
            this._PageCamerasList =
                this.GetAvailableCameras()
                    .Where(cam => cam.type != JsonCamera.ViewType.MainVew)
                    .GroupBy(cam => cam.type)
                    .SelectMany(typeCameras => typeCameras.Chunk(pageCamerasCountMax))
                    .ToArray();

            this.ClearFloor();

            return this;
        }

        private int CameraCompareOrder(JsonCamera a, JsonCamera b)
        {
            // Index of the floor in InternalFloorOrder, or -1 when it is not listed, so unlisted
            // floors sort before every listed one.
            int FloorOrderOf(string floorName)
            {
                for (var index = 0; index < this.InternalFloorOrder.Length; index++)
                {
                    if (this.InternalFloorOrder[index] == floorName)
                    {
                        return index;
                    }
                }

                return -1;
            }

            if (a.type != b.type)
            {
                // Types compare by enum value, so the order is MainVew, Appearance, Inside, then
                // UserReg.
                return a.type - b.type;
            }
            else if (a.type == JsonCamera.ViewType.Inside)
            {
                var floorA = FloorOrderOf(a.floor_name);
                var floorB = FloorOrderOf(b.floor_name);
                if (floorA != floorB)
                {
                    // With InternalFloorOrder ['1F', '2F'], a '2F' camera (1) compared with a '1F'
                    // camera (0) gives 1, so '1F' sorts first regardless of the order field.
                    return floorA - floorB;
                }
            }

            return a.order - b.order;
        }

        public void Dispose()
        {
        }

        public JsonCamera[] CurrentFloor()
        {
            return GetCurrentPageCameras();
        }

        public JsonCamera[] CurrentFloorVR()
        {
            throw new NotSupportedException(nameof(CurrentFloorVR));
        }

        public System.Nullable<JsonCamera.ViewType> CurrentFloorType()
        {
            return GetPageCamerasType(CurrentFloor());
        }

        public string CurrentFloorName()
        {
            var currentPageCameras = GetCurrentPageCameras();
            string GetShowUserFloorName()
            {
                var number = 1;
                // UserReg pages are numbered 1, 2, … in page order and matched to the current page
                // by reference. The first gets the plain user label and later ones append their
                // number; no match gives an empty string.
                foreach (var cameras in this._PageCamerasList
                    .Where(i => GetPageCamerasType(i) == JsonCamera.ViewType.UserReg))
                {
                    if (currentPageCameras == cameras)
                    {
                        return number == 1 ? "ユーザー" : $"ユーザー{number}";
                    }

                    number++;
                }

                return "";
            }

            // Appearance pages get a fixed label, inside pages their first camera's floor name,
            // and user pages a numbered label; anything else, including no page at all, gets an
            // empty string.
            return GetPageCamerasType(currentPageCameras) switch
            {
                JsonCamera.ViewType.Appearance => "外観",
                JsonCamera.ViewType.Inside => GetPageCamerasName(this.CurrentFloor()),
                JsonCamera.ViewType.UserReg => GetShowUserFloorName(),
                _ => ""
            };
        }

        public string CurrentFloorNameVR()
        {
            throw new NotSupportedException(nameof(CurrentFloorNameVR));
        }

        public JsonCamera[] ClearFloor()
        {
            this._CurrentPageCamerasListIndex = 0;
            return this.GetCurrentPageCameras();
        }

        public JsonCamera[] NextFloor()
        {
            this.NextPageCameras();
            return this.GetCurrentPageCameras();
        }

        public JsonCamera[] NextFloorVR()
        {
            throw new NotSupportedException(nameof(NextFloorVR));
        }

        public JsonCamera[] SpecificFloor(JsonCamera.ViewType viewType)
        {
            this.SpecificPageCameras(viewType);
            return this.GetCurrentPageCameras();
        }

        public JsonCamera[] SpecificFloorVR(string key)
        {
            throw new NotSupportedException(nameof(SpecificFloorVR));
        }

        public JsonCamera[] PreviousFloor()
        {
            this.PrevPageCameras();
            return this.GetCurrentPageCameras();
        }

        public JsonCamera[] PreviousFloorVR()
        {
            throw new NotSupportedException(nameof(PreviousFloorVR));
        }

        public JsonCamera[] GetFloor(JsonCamera.ViewType viewType)
        {
            // Returns the first page of that type, or null if there is none; throws before
            // CreateViewPoint because the page array is still null.
            return this._PageCamerasList.FirstOrDefault(cameras => GetPageCamerasType(cameras) == viewType);
        }

        public string GetCurrentThumbnailInfo()
        {
            throw new NotSupportedException(nameof(GetCurrentThumbnailInfo));
        }
    }
}
