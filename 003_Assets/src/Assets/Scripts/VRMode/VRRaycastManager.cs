/*
 * Drives a gaze marker for VR: each frame it casts a ray from the player along the camera's
 * forward direction, recolours the marker by whether the hit object has actions, and places and
 * scales it by the hit distance. The last RaycastHit is kept in a field so ActivateTategu can act
 * on whatever the marker currently points at. The object turns itself off in Awake and waits for
 * other code to enable it; enabling it also switches off Aori mode.
 */
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.SolarSimulation;
using Assets.Scripts.TateguSimulation;

namespace Assets.Scripts.VRMode
{
	public class VRRaycastManager : SingletonMonoBehaviour<VRRaycastManager>
	{
		[SerializeField] private float minDistance = 1.5f;
		[SerializeField] private float maxDistance = 6f;
		[SerializeField] private float minScale = 0.15f;
		[SerializeField] private float maxScale = 0.3f;
		/// <summary>
		/// Misses are treated as hits at this distance, which the marker clamps to maxDistance.
		/// </summary>
		private static readonly float rayDistance = 30f;

		Material markerMaterial;
		ActionProperty actionProperty;
		[SerializeField] GameObject vRPlayer = null;
		Camera vRCamera;
		private string hitObjectName;
		private float scaleLerp;
		private float distanceLerp;

		[SerializeField] Texture defaultTexture;
		[SerializeField] Color defaultColor;
		[SerializeField] Texture detectedTexture;
		[SerializeField] Color detectedColor;

		Vector3 originalScale;
		private float hitDistance;
		private RaycastHit hit;

		protected override void Awake()
		{
			base.Awake();
			// Runs after base.Awake so the singleton is registered before the object goes
			// inactive; OnEnable and Update then run only once something enables it.
			this.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			// あおりにしてるとき
			if(AoriHoseiMode.IsAoriEnabled())
			{
				AoriHoseiMode.SwitchAoriMode();
			}
		}

		// Start is called before the first frame update
		void Start()
		{
			markerMaterial = GetComponent<Renderer>().material;
			markerMaterial.color = defaultColor;
			vRCamera = Camera.main;
		}

		// Update is called once per frame
		void Update()
		{
			if(vRPlayer != null)
			{
				Ray ray = new Ray(vRPlayer.transform.position, vRCamera.transform.forward);

				if(Physics.Raycast(ray, out hit, rayDistance))
				{
					hitDistance = hit.distance;
					hitObjectName = hit.collider.gameObject.name;
					// The lookup goes up the parent chain, so a collider on a child of an object
					// that has an ActionProperty still counts.
					actionProperty = hit.collider.gameObject.GetComponentInParent<ActionProperty>();
					if(actionProperty != null)
					{
						if(actionProperty.GetActionList() != null)
						{
							DebugWindow.Logging.Debug(hitObjectName + " Has Actions");
							DetectedMarker();
						}
						else
						{
							DefaultMarker();
						}
					}
					else
					{
						DefaultMarker();
					}

				}
				else
				{
					// The marker texture is not changed on a miss; it keeps whatever state the
					// last hit gave it.
					hitDistance = rayDistance;
					hitObjectName = "None";
				}

				DisplayMarker(vRPlayer, hitDistance);
			}
		}

		public void ActivateTategu()
		{
			// On a miss Raycast leaves hit without a collider, so this does nothing until the ray
			// hits something.
			GameObject go = hit.collider != null ? hit.collider.gameObject : null;
			if(go != null)
			{
				Core.StructData.Part info = new Core.StructData.Part();
				if(Main.Instance.SceneData.GetPartDataFromGameObject(ref info, go))
				{
					info.OnTapped();
					DebugWindow.Logging.Debug("Activate Tategu");
				}
			}
		}

		private void DefaultMarker()
		{
			markerMaterial.mainTexture = defaultTexture;
			markerMaterial.color = defaultColor;
		}

		private void DetectedMarker()
		{
			markerMaterial.mainTexture = detectedTexture;
			markerMaterial.color = detectedColor;
		}

		private void DisplayMarker(GameObject player, float distance)
		{
			// Mathf.Lerp clamps t to 0..1, so distances outside minDistance..maxDistance pin the
			// marker to the bounds. With the defaults, a 3.75 hit gives t 0.5, a scale of 0.225
			// and a distance of 3.75, while a miss (30) gives t above 1, so scale 0.3 and distance
			// 6.
			float _rateLerp = ((distance - minDistance) / (maxDistance - minDistance));
			scaleLerp = Mathf.Lerp(minScale, maxScale, _rateLerp);
			distanceLerp = Mathf.Lerp(minDistance, maxDistance, _rateLerp);
			// Only X and Y are scaled; Z is set to zero.
			transform.localScale = scaleLerp * (Vector3.right + Vector3.up);
			transform.position = player.transform.position + vRCamera.transform.forward * distanceLerp;
			transform.LookAt(player.transform.position);
			// After LookAt points the forward axis at the player, this half turn points it away
			// from the player.
			transform.Rotate(0f, 180f, 0f);
		}
	}
}
