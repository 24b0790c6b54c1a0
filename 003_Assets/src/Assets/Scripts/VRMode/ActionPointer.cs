/*
 * Draws a laser from a tracked SteamVR controller. While the pointer is activated, its raycast hit
 * goes to the colour-change or VRTateguSimulation feature, whichever is on. The laser is
 * instantiated in Start and tinted from pointerColors for the current mode when it is created and
 * on each Activate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.ColorArrangement;

namespace Assets.Scripts.VRMode
{
  public class ActionPointer : MonoBehaviour
  {
    /// <summary>
    /// Each value doubles as an index into pointerColors, so the order of that list must follow
    /// these numbers.
    /// </summary>
    public enum PointerColorType
    {
      Default = 0,
      ColorChange = 1,
      TateguSimulation = 2,
    }

    SteamVR_Behaviour_Pose trackedObj; // コントローラ
    [SerializeField]
    private GameObject laserPrefab;
    [SerializeField]
    private List<Color32> pointerColors;
    private GameObject laser;
    private Transform laserTransform;
    private RaycastHit laserHit;
    private int raycastLayerMask = 65535;  // デフォルト値でLayer0～15がrayの反応対象

    private SteamVR_Input_Sources Controller;

    #region Public Field / Method

    public bool IsActive { get; private set; }

    private void Awake()
    {
      trackedObj = GetComponent<SteamVR_Behaviour_Pose>();
    }

    // Use this for initialization
    void Start()
    {
      laser = Instantiate(laserPrefab);

      laserTransform = laser.transform;

      laser.SetActive(true);
      SetPointerColor();
    }

    // Update is called once per frame
    void Update()
    {
      if (!trackedObj.isActive)
      {
        laser.SetActive(false);
        return;
      }

      // 常にレイキャスト
      Physics.Raycast(trackedObj.gameObject.transform.position, transform.forward, out laserHit, 30f, raycastLayerMask);

      // The raycast above runs every frame the controller is tracked, so HitTransform stays
      // current even while inactive. Only the laser display and the target updates wait for
      // IsActive.
      if (IsActive)
      {
        if (SingletonMonoBehaviour<ColorChange>.Instance.IsOn)
        {
          ShowLaser(laserHit, true);
          SingletonMonoBehaviour<VRColorChange>.Instance.UpdateTarget(laserHit);
        }
        else if (SingletonMonoBehaviour<VRTateguSimulation>.Instance.isAvailable())
        {
          ShowLaser(laserHit, true);
          SingletonMonoBehaviour<VRTateguSimulation>.Instance.UpdateTarget(laserHit);
        }
        else
        {
          laser.SetActive(false);
        }
      }
    }

    private void OnDisable()
    {
      Inactivate();
    }

    public bool IsShow
    {
      get
      {
        return laser.activeSelf;
      }
    }

    public Transform HitTransform
    {
      get
      {
        return laserHit.collider?.transform;
      }
    }

    private void ShowLaser(RaycastHit hit, bool needLay)
    {
      if (laser == null) return;

      // A hit point at the origin counts as no hit and hides the laser.
      if (hit.point.magnitude > 0)
      {
        // ray描画をするときは
        if (needLay)
        {
          // The laser's centre sits halfway to the hit and its z scale equals the hit distance.
          // For example, a hit 4 units away puts the centre 2 units out with z scale 4.
          laserTransform.position = Vector3.Lerp(trackedObj.gameObject.transform.position, hit.point, 0.5f);
          laserTransform.LookAt(hit.point);
          laserTransform.localScale = new Vector3(laserTransform.localScale.x, laserTransform.localScale.y, hit.distance);
        }

        // The PointMark is moved to the hit point even when needLay is false.
        var mark = laser.GetComponent<PointMark>();
        mark.UpdatePosition(hit.point);

        laser.SetActive(true);
      }
      else
      {
        laser.SetActive(false);
      }
    }

    public void Activate()
    {
      IsActive = true;
      SetPointerColor();
    }

    public void Inactivate()
    {
      IsActive = false;
      // The null check allows this call before Start has created the laser.
      laser?.SetActive(false);
    }

    private void SetPointerColor()
    {
      if (laser == null)
      {
        return;
      }

      // 現在のモードに合わせたレーザー色を決める
      PointerColorType type = SingletonMonoBehaviour<VRTateguSimulation>.Instance?.isAvailable() == true ? PointerColorType.TateguSimulation
        : SingletonMonoBehaviour<ColorChange>.Instance?.IsOn == true ? PointerColorType.ColorChange : PointerColorType.Default;

      try
      {
        // A type with no matching list entry raises ArgumentOutOfRangeException from the List
        // indexer and falls back to the colour at index 0.
        Color32 color = pointerColors[(int)type];
        laser.GetComponent<PointerColor>().SetColor(color);
      }
      catch (ArgumentOutOfRangeException)
      {
        // リストに記載された色に存在しないEnum値だった場合にデフォルト値としている黒色にする
        Color32 color = pointerColors[(int)PointerColorType.Default];
        laser.GetComponent<PointerColor>().SetColor(color);
      }
    }
    #endregion
  }
}
