/*
 * Turns VR controller input into color-change actions and pages the color-change list for VR
 * thumbnails. Update acts only while XR runs, ColorChange is on, the VR menu is closed and IsOn is
 * set. The forward trigger applies a color set to the mesh under the last hit given to
 * UpdateTarget, and gamepad forward and backward step through patterns. UpdateThumbnailData splits
 * ColorChange's change list into labelled pages of nine, which NextList, PreviousList and
 * CurrentList walk with wraparound. Changing IsOn raises OnActivated, which menu buttons subscribe
 * to.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core;
using static Assets.Scripts.Core.JsonData.JsonColorChanges;
using Assets.Scripts.Core.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

namespace Assets.Scripts.VRMode
{
    public class VRColorChange : SingletonMonoBehaviour<VRColorChange>
    {
        [SerializeField]
        private SteamVR_Input_Sources forward;

        [SerializeField]
        private SteamVR_Input_Sources gamepad;

        /// <summary>
        /// Page labels are this text, followed by a 1-based page number when there are two or more
        /// pages.
        /// </summary>
        private static readonly string BaseLabel = "ｶﾗｰﾁｪﾝｼﾞ";
        private static readonly int MaxThumnailNumInPageVR = 9;

        private bool _IsActivate;

        private RaycastHit hit;
        /// <summary>
        /// currentCode is the mesh code whose color set was last applied, so a press on the same
        /// code steps colors instead of reselecting.
        /// </summary>
        private string targetCode;
        private string currentCode;

        private List<string> colorChangeThumbnailLabelList = new List<string>();
        private Dictionary<string, List<JsonColorChange>> colorChangeThumbnailDic
            = new Dictionary<string, List<JsonColorChange>>();
        private int currentChangeThumbnailIndex;




        public Action<bool> OnActivated;

        /// <summary>
        /// The setter raises OnActivated on every assignment, even when the value does not change.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return _IsActivate;
            }

            set
            {
                _IsActivate = value;
                OnActivated?.Invoke(_IsActivate);
            }
        }

        void Start()
        {
            Inactivate();
        }

        void Update()
        {
            if (!XRLib.GetXRRunning())
                return;

            if (!ColorChange.Instance.IsOn || VRMenuController.Instance.IsMenuOpened)
                return;

            if (IsOn)
            {
                // GetStateUp is true on the frame a button is released. The forward action is read
                // on both the forward source and the gamepad source.
                var f = SteamVR_Actions.default_Color_Change_Forward.GetStateUp(forward);
                var p = SteamVR_Actions.default_Color_Change_Forward.GetStateUp(gamepad);
                var b = SteamVR_Actions.default_Color_Change_Backward.GetStateUp(gamepad);

                // A forward-source press takes priority and returns, so gamepad actions are
                // ignored on that frame.
                if (f)
                {
                    SetChangeColor();
                    return;
                }

                // GamePad
                if (p)
                {
                    // When the displayed name matches the current pattern, the pattern steps;
                    // otherwise the displayed name is applied instead, the same call for both
                    // gamepad directions.
                    if (ColorChange.Instance.currentPatternName.Equals(ColorChange.Instance.currentPatternNameText.text))
                    {
                        ColorChange.Instance.ChangeColor(true, true);
                    }
                    else
                    {
                        ColorChange.Instance.SetChangeColorByName(ColorChange.Instance.currentPatternNameText.text, true, true);
                    }
                }
                else if (b)
                {
                    if (ColorChange.Instance.currentPatternName.Equals(ColorChange.Instance.currentPatternNameText.text))
                    {
                        ColorChange.Instance.ChangeColor(false, true);
                    }
                    else
                    {
                        ColorChange.Instance.SetChangeColorByName(ColorChange.Instance.currentPatternNameText.text, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the pages from scratch and resets to the first page. For example, 20 changes
        /// give ceil(20 / 9) = 3 pages with 9, 9 and 2 entries, labelled with suffixes 1, 2 and 3.
        /// Five changes give one page labelled with BaseLabel alone, since a null suffix adds
        /// nothing.
        /// </summary>
        public void UpdateThumbnailData()
        {
            colorChangeThumbnailLabelList.Clear();
            colorChangeThumbnailDic.Clear();
            currentChangeThumbnailIndex = 0;

            // With unsupported or empty data the pages stay empty, and CurrentList, NextList,
            // PreviousList and GetCurrentThumbnailInfo then throw when indexing them.
            if (!ColorChange.Instance.IsSupported)
                return;

            var changes = ColorChange.Instance.changes.colorchanges;
            if (changes == null || changes.Count == 0)
                return;

            var count = changes.Count;
            var maxpage = (int)System.Math.Ceiling((double)count / (double)MaxThumnailNumInPageVR);


            for (var p = 0; p < maxpage; p++)
            {
                string pagestr = null;
                if (maxpage >= 2)
                {
                    pagestr = (p + 1).ToString();
                }

                var pageBaseLabel = BaseLabel + pagestr;
                var list = new List<JsonColorChange>();
                var ni = p * MaxThumnailNumInPageVR;

                for (int i = ni; i < MaxThumnailNumInPageVR + ni; i++)
                {
                    if (i < count)
                    {
                        list.Add(changes[i]);
                    }
                }


                colorChangeThumbnailLabelList.Add(pageBaseLabel);
                colorChangeThumbnailDic.Add(pageBaseLabel, list);
            }
        }

        /// <summary>
        /// Advances one page and wraps from the last page back to the first; with 3 pages, index 2
        /// goes to 0.
        /// </summary>
        public List<JsonColorChange> NextList()
        {
            if (colorChangeThumbnailLabelList.Count - 1 > currentChangeThumbnailIndex)
            {
                currentChangeThumbnailIndex++;
            }
            else
            {
                currentChangeThumbnailIndex = 0;
            }

            var key = colorChangeThumbnailLabelList[currentChangeThumbnailIndex];
            return colorChangeThumbnailDic[key];
        }

        public List<JsonColorChange> PreviousList()
        {
            if (currentChangeThumbnailIndex == 0)
            {
                currentChangeThumbnailIndex = colorChangeThumbnailLabelList.Count - 1;
            }
            else
            {
                currentChangeThumbnailIndex--;
            }

            var key = colorChangeThumbnailLabelList[currentChangeThumbnailIndex];
            return colorChangeThumbnailDic[key];
        }

        public List<JsonColorChange> CurrentList()
        {
            var key = colorChangeThumbnailLabelList[currentChangeThumbnailIndex];
            return colorChangeThumbnailDic[key];
        }

        /// <summary>
        /// Returns the label with a 1-based position, so the second of three pages gives the label
        /// followed by "   2/3".
        /// </summary>
        public string GetCurrentThumbnailInfo()
        {
            int cur = currentChangeThumbnailIndex + 1;
            int max = colorChangeThumbnailLabelList.Count;
            string label = colorChangeThumbnailLabelList[currentChangeThumbnailIndex];

            return label + "   " + cur.ToString() + "/" + max.ToString();
        }

        /// <summary>
        /// Resolves the mesh code of the last hit collider through the scene data. targetCode is
        /// cleared whenever no usable code is found or the code cannot be applied.
        /// </summary>
        private void SetChangeColor()
        {
            if (hit.collider != null)
            {
                string code = string.Empty;
                if (Main.Instance.SceneData.GetMeshCodeFromGameObject(
                        ref code,
                        hit.collider.gameObject))
                {
                    if (code == null || code.Equals(string.Empty))
                    {
                        targetCode = null;
                        return;
                    }

                    targetCode = code;

                    if (!targetCode.Equals(currentCode))
                    {
                        // currentCode changes only when ColorChange accepts the code, so a
                        // rejected mesh leaves stepping on the previous one intact.
                        if (ColorChange.Instance.SetChangeColorByCode(targetCode))
                        {
                            currentCode = targetCode;
                        }
                        else
                        {
                            targetCode = null;
                        }
                    }
                    else
                    {
                        ColorChange.Instance.ChangeColor(true, false);
                    }

                    return;
                }
            }

            targetCode = null;
        }

        public void UpdateTarget(RaycastHit hit)
        {
            this.hit = hit;
        }

        public void Activate()
        {
            this.IsOn = true;
        }

        public void Inactivate()
        {
            this.IsOn = false;
            // Clearing currentCode makes the next forward press on any mesh select its color set
            // anew.
            this.targetCode = null;
            this.currentCode = null;
        }
    }
}
