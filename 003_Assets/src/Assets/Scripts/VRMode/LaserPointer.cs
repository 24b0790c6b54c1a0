/*
 * Casts a 30-unit ray from a tracked SteamVR controller while activated and shows a laser up to
 * the hit point. A click is turned into either the laser's menu event or the closing of the VR
 * menu. Layers that VRLayerController removes from the mask are never hit.
 */
using Assets.Scripts.Core;
using UnityEngine;
using Valve.VR;
using Assets.Scripts.Core.Utils;
using DebugWindow;

namespace Assets.Scripts.VRMode
{
  public class LaserPointer : MonoBehaviour
  {
    SteamVR_Behaviour_Pose trackedObj; // コントローラ
    [SerializeField]
    private GameObject laserPrefab;
    private GameObject laser;
    private Transform laserTransform;
    private RaycastHit laserHit;
    private int raycastLayerMask = 65535;  // デフォルト値でLayer0～15がrayの反応対象
    #region Public Field / Method

    public bool IsActive { get; private set; }

    private void Awake()
    {
      trackedObj = GetComponent<SteamVR_Behaviour_Pose>();

      // The mask is adjusted once here, before any raycast uses it.
      raycastLayerMask = VRLayerController.RemoveLayer(raycastLayerMask, VRLayerController.LayerStructure);
    }

    // Use this for initialization
    void Start()
    {

      // Start resets IsActive, so an Activate call made before Start does not last.
      IsActive = false;

      laser = Instantiate(laserPrefab);

      laserTransform = laser.transform;

    }

    // Update is called once per frame
    void Update()
    {
      if (!trackedObj.isActive)
      {
        laser.SetActive(false);
        return;
      }

      // laserHit is refreshed only while active, so HitTransform keeps the last hit from the
      // active period.
      if (IsActive)
      {
        Physics.Raycast(trackedObj.gameObject.transform.position, transform.forward, out laserHit, 30f, raycastLayerMask);
        ShowLaser(laserHit);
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

    public void OnClick()
    {
      // An untracked controller ignores clicks. Otherwise the click goes to the laser's
      // LaserEventHandler when the laser is showing a hit, and closes the menu when it is not.
      if (!trackedObj.isActive)
      {
        return;
      }

      // レーザー表示中ならイベントを処理
      if (IsActive && laser.activeSelf)
      {
        laser.GetComponent<LaserEventHandler>().HandleEvent();
        return;
      }

      // メニューを閉じる
      SingletonMonoBehaviour<VRMenuController>.Instance.CloseMenu();
    }

    private void ShowLaser(RaycastHit hit)
    {
      // A hit point at the origin counts as no hit and hides the laser.
      if (hit.point.magnitude > 0)
      {
        laserTransform.position = Vector3.Lerp(trackedObj.gameObject.transform.position, hit.point, 0.5f);
        laserTransform.LookAt(hit.point);
        laserTransform.localScale = new Vector3(laserTransform.localScale.x, laserTransform.localScale.y, hit.distance);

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
    }

    public void Inactivate()
    {
      IsActive = false;
      laser?.SetActive(false);
    }
    #endregion
  }
}
