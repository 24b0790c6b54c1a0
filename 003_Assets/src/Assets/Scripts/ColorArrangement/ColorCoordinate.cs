/*
 * Manages named color coordinate schemes that swap part materials and UVs in the scene. They are
 * kept either as one shared list or, in Naigai mode, as two lists split by the JSON side field
 * into outside (slot 0) and inside (slot 1). Each Register method builds per-scheme dictionaries
 * from buzai name to a cloned base material and starts texture loads that fill those materials. It
 * also builds an index array whose first entry, -1, stands for the standard colors. SwitchOnOff
 * toggles the feature and its tool buttons, and the ChangeCoordinate methods step cyclically
 * through that array, applying materials by child object name and then UVs from the JSON target
 * codes. When other features raise OnPreviousSwitch, this feature turns off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UniRx;
using UnityEngine;
using Assets.Scripts.Core;
using Assets.Scripts.Core.BaseMaterial;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.VRMode;
using Assets.Scripts.SolarSimulation;
using Assets.Scripts.PhotoWall;

namespace Assets.Scripts.ColorArrangement
{
    public class ColorCoordinate : SingletonMonoBehaviour<ColorCoordinate>
	{
		/// <summary>
		/// One buzai's entry in a scheme: the texture URL to load, the cloned material that
		/// receives it, and the buzai's type, which is BuzaiType.None when the scene has no type
		/// for the name.
		/// </summary>
		public struct CoordinateColor
		{
			public string texture_url;
			public Material material;
			public BuzaiType buzaiType;
			
			public CoordinateColor(string texture_url, Material material, BuzaiType buzaiType)
			{
				this.texture_url = texture_url;
				this.material = material;
				this.buzaiType = buzaiType;
			}
		}

		[SerializeField]
		private GameObject colorCoordinateButton;
		[SerializeField]
		private GameObject colorCoordinateToolButton;
		[SerializeField]
		private GameObject colorCoordinateToolNaigaiButton;

		private SceneData sceneData;
		public ITexture2DLoader textureLoader;
		private CompositeDisposable loadTexturesDisposable;
		public bool IsSupported { get; private set; }
		public bool IsOn { get; private set; }

		/// <summary>
		/// Position in colorCoordinateIndexArray, not a scheme index; registration resets it to 0,
		/// the standard colors entry.
		/// </summary>
		private int currentCoordinateArrayIndex = -1;
		/// <summary>
		/// Scheme name to (buzai name to entry); ChangeCoordinate reads a scheme by its position in
		/// enumeration with ElementAt.
		/// </summary>
		public Dictionary<string, Dictionary<string, CoordinateColor>> colorCoordinateMaterialDics = new Dictionary<string, Dictionary<string, CoordinateColor>>();
		public Dictionary<string, CoordinateColor> currentCoordinateMaterialDic = null;
		/// <summary>
		/// Holds -1 followed by 0..n-1 for n schemes; 3 schemes give {-1, 0, 1, 2}.
		/// </summary>
		private int[] colorCoordinateIndexArray = null;
		private JsonCoordinates jsonCoordinates;

		public static event Action<bool> OnSwitch;
		public static event Action<bool> OnPreviousSwitch;

		/// <summary>
		/// Set by the last Register call; it selects which tool button SwitchOnOff shows and which
		/// path ChangeCoordinate_VR takes.
		/// </summary>
		private bool isNaigaiMode = false;

		/// <summary>
		/// The Naigai arrays below all use slot 0 for outside and slot 1 for inside.
		/// </summary>
		public Dictionary<string, Dictionary<string, CoordinateColor>>[] colorCoordinateMaterialDics_Naigai = new Dictionary<string, Dictionary<string, CoordinateColor>>[] { new Dictionary<string, Dictionary<string, CoordinateColor>>(), new Dictionary<string, Dictionary<string, CoordinateColor>>() };
		public Dictionary<string, CoordinateColor>[] currentCoordinateMaterialDic_Naigai = new Dictionary<string, CoordinateColor>[2];
		private int[] currentCoordinateArrayIndex_Naigai = new int[] { -1, -1 };
		/// <summary>
		/// Mesh codes targeted by any scheme of each side, without repeats; used when a side
		/// returns to standard colors, to reset only those meshes.
		/// </summary>
		private List<string>[] useMeshCodeArray_Naigai = new List<string>[] { new List<string>(), new List<string>() };
		private int[][] colorCoordinateIndexArray_Naigai = new int[2][];

		void Start()
		{
			DanmenModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
			MaterialModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
			SolarOperation.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
			ColorChange.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
			PhotoWallOperation.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
		}

		void OnDestroy()
		{
			loadTexturesDisposable?.Dispose();
			DanmenModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
			MaterialModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
			SolarOperation.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
			ColorChange.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
			PhotoWallOperation.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;

			colorCoordinateIndexArray = null;
		}

		/// <summary>
		/// When another feature reports it is turning on, this one goes off without raising its own
		/// events. IsOn is cleared, both tool buttons are hidden, the main button is untinted, and
		/// the VR counterpart is switched off when XR runs.
		/// </summary>
		private void OnCollisionFuncPreviousSwitch(bool flag)
		{
			if (flag)
			{
				IsOn = false;

				colorCoordinateToolNaigaiButton.SetActive(false);
				colorCoordinateToolButton.SetActive(false);
				colorCoordinateButton.GetComponent<ColorCoordinateButton>()?.UpdateButtonColorState(false);


				if (XRLib.GetXRRunning())
				{
					VRColorCoordinate.Instance.IsOn = false;
				}
			}
		}

		public void SwitchOnOff(bool flag)
		{
			// Returning on no change means the events below fire only on real transitions.
			if (IsOn == flag) { return; }

			// Raised before IsOn changes, so listeners can react while the old state still holds.
			OnPreviousSwitch?.Invoke(flag);

			//機能ON/OFF
			IsOn = flag;

			// Outside XR, only the tool button for the registered mode is toggled; in XR, the VR
			// component's IsOn is set instead.
			if (!XRLib.GetXRRunning())
			{
				if (isNaigaiMode)
					colorCoordinateToolNaigaiButton.SetActive(flag);
				else
					colorCoordinateToolButton.SetActive(flag);
			}
			else
			{
				VRColorCoordinate.Instance.IsOn = flag;
			}



			colorCoordinateButton.GetComponent<ColorCoordinateButton>()?.UpdateButtonColorState(flag);

			OnSwitch?.Invoke(flag);
		}

		/// <summary>
		/// Builds the shared scheme list. Disposing the previous CompositeDisposable first stops
		/// texture loads from an earlier registration. A scheme or buzai name repeated in the JSON
		/// makes Dictionary.Add throw.
		/// </summary>
		public void RegisterColorCoordinate(SceneData sceneData, JsonCoordinates jsonCoordinates, ITexture2DLoader textureLoader, CancellationToken token)
		{
			isNaigaiMode = false;

			//リセット(残っていることもあるので)
			currentCoordinateArrayIndex = 0;

			this.textureLoader = textureLoader;
			this.sceneData = sceneData;
			this.jsonCoordinates = jsonCoordinates;

			loadTexturesDisposable?.Dispose();
			loadTexturesDisposable = new CompositeDisposable();

			if (colorCoordinateMaterialDics != null)
				colorCoordinateMaterialDics.Clear();
			else
				colorCoordinateMaterialDics = new Dictionary<string, Dictionary<string, CoordinateColor>>();

			foreach (JsonCoordinates.JsonCoordinate coordinate in jsonCoordinates.coordinates)
			{
				var thisCoordinateMaterialDic = new Dictionary<string, CoordinateColor>();

				// Each distinct base material name is looked up once. Every buzai then gets its
				// own Instantiate copy, so a texture set on one entry leaves the base material and
				// other entries unchanged.
				var baseMaterialDic = coordinate.buzai_color_table
					.Select(i => i.base_material).Distinct()
					.ToDictionary(mat => mat, mat => MaterialTable.FindBaseMaterial(mat));

				foreach (JsonCoordinates.JsonBuzaiColor buzaiColor in coordinate.buzai_color_table)
				{
					BuzaiType buzaiType;
					// A buzai name missing from the scene's type table is still kept, with
					// BuzaiType.None.
					try
					{
						buzaiType = sceneData.buzaiTypeDic[buzaiColor.name];
					}
					catch (KeyNotFoundException)
					{
						buzaiType = BuzaiType.None;
					}

					var structCoordinate = new CoordinateColor(buzaiColor.texture_url, UnityEngine.Object.Instantiate(baseMaterialDic[buzaiColor.base_material]), buzaiType);
					thisCoordinateMaterialDic.Add(buzaiColor.name, structCoordinate);
				}

				// Each scheme's load runs alongside the others; a new registration cancels them
				// all.
				StartLoadTextures(thisCoordinateMaterialDic, token);
				colorCoordinateMaterialDics.Add(coordinate.name, thisCoordinateMaterialDic);
			}

			//コーディネート番号の配列を作る。
			int length = colorCoordinateMaterialDics.Count;
			if (length != 0) //0のまま座標系の変更を適用した場合や、カラーコーディネートの予約でカラーコーディネートが登録されていない場合
			{
				// The slot count is length + 1 because the loop starts at -1, so slot 0 holds the
				// standard colors entry.
				colorCoordinateIndexArray = new int[length + 1];
				for (int i = -1; i < length; i++)
					colorCoordinateIndexArray[i + 1] = i;
			}

			IsSupported = true;
			colorCoordinateButton.SetActive(true);
		}

		/// <summary>
		/// Same build as RegisterColorCoordinate, but each scheme goes to a side's list, and each
		/// side's target mesh codes are collected. Both side cursors are reset to the standard
		/// colors entry.
		/// </summary>
		public void RegisterColorCoordinate_Naigai(SceneData sceneData, JsonCoordinates jsonCoordinates, ITexture2DLoader textureLoader, CancellationToken token)
		{
			isNaigaiMode = true;

			//リセット(残っていることもあるので)
			currentCoordinateArrayIndex_Naigai[0] = currentCoordinateArrayIndex_Naigai[1] = 0;

			this.textureLoader = textureLoader;
			this.sceneData = sceneData;
			this.jsonCoordinates = jsonCoordinates;

			loadTexturesDisposable?.Dispose();
			loadTexturesDisposable = new CompositeDisposable();

			//辞書を初期化
			colorCoordinateMaterialDics_Naigai[0].Clear();
			colorCoordinateMaterialDics_Naigai[1].Clear();
			useMeshCodeArray_Naigai[0].Clear();
			useMeshCodeArray_Naigai[1].Clear();

			foreach (JsonCoordinates.JsonCoordinate coordinate in jsonCoordinates.coordinates)
			{
				// Any side value other than "outside", including null, goes to the inside slot.
				int index = coordinate.side == "outside" ? 0 : 1;
				var useMeshCodeArray = useMeshCodeArray_Naigai[index];
				var colorCoordinateMaterialDics = colorCoordinateMaterialDics_Naigai[index];

				var thisCoordinateMaterialDic = new Dictionary<string, CoordinateColor>();

				var baseMaterialDic = coordinate.buzai_color_table
					.Select(i => i.base_material).Distinct()
					.ToDictionary(mat => mat, mat => MaterialTable.FindBaseMaterial(mat));

				foreach (JsonCoordinates.JsonBuzaiColor buzaiColor in coordinate.buzai_color_table)
				{
					BuzaiType buzaiType;
					try
					{
						buzaiType = sceneData.buzaiTypeDic[buzaiColor.name];
					}
					catch (KeyNotFoundException)
					{
						buzaiType = BuzaiType.None;
					}


					var structCoordinate = new CoordinateColor(buzaiColor.texture_url, UnityEngine.Object.Instantiate(baseMaterialDic[buzaiColor.base_material]), buzaiType);
					thisCoordinateMaterialDic.Add(buzaiColor.name, structCoordinate);

					buzaiColor.target_codes.ForEach(x =>
					{
						if(!useMeshCodeArray.Contains(x.code))
							useMeshCodeArray.Add(x.code);
					});
				}

				StartLoadTextures(thisCoordinateMaterialDic, token);
				colorCoordinateMaterialDics.Add(coordinate.name, thisCoordinateMaterialDic);
			}

			//コーディネート番号の配列を作る。
			for (int i = 0; i < 2; i++)
			{
				int length = colorCoordinateMaterialDics_Naigai[i].Count;
				if (length != 0) //0のまま座標系の変更を適用した場合や、カラーコーディネートの予約でカラーコーディネートが登録されていない場合
				{
					colorCoordinateIndexArray_Naigai[i] = new int[length + 1];
					for (int k = -1; k < length; k++)
						colorCoordinateIndexArray_Naigai[i][k + 1] = k;
				}
			}

			IsSupported = true;
			colorCoordinateButton.SetActive(true);
		}

		/// <summary>
		/// Only hides the main button and marks the feature unsupported; IsOn and applied materials
		/// stay as they are.
		/// </summary>
		public void HideColorCoordinate()
		{
			IsSupported = false;
			colorCoordinateButton.SetActive(false);
		}

		/// <summary>
		/// Loads each distinct texture URL of one scheme once. The loader's token is linked to both
		/// the caller's token and the subscription's own token, so cancelling either, or disposing
		/// loadTexturesDisposable, stops it. Each loaded image is set on every material whose URL
		/// equals its path, so buzai sharing a texture share one load.
		/// </summary>
		private void StartLoadTextures(Dictionary<string, CoordinateColor> coodinateDic, CancellationToken token)
		{
			var texPathes = coodinateDic.Select(i => i.Value.texture_url).Distinct();

			loadTexturesDisposable.Add(Observable
				.FromCoroutineValue<Texture2DLoaderLoadedInfo>(
					(token2) =>
					{
						var cancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, token2);
						return textureLoader.LoadAsync(texPathes, compress: true, cancelTokenSource.Token);
					}, true)
				.Subscribe(info =>
				{
					var imgPath = info.GetImagePath();
					foreach (var mat in coodinateDic.Where(i => i.Value.texture_url == imgPath).Select(i => i.Value.material))
					{
						info.SetTextureTo(mat);
					}
				}));
		}

		/// <summary>
		/// Steps the shared cursor one entry and wraps at both ends; with {-1, 0, 1}, forward from
		/// index 2 goes to 0 (standard) and back from 0 goes to 2. Does nothing while IsOn is
		/// false.
		/// </summary>
		public void ChangeCoordinate(bool forward)
		{
			if (!IsOn) { return; }

			if (colorCoordinateMaterialDics == null || colorCoordinateMaterialDics.Count == 0)
			{
				DebugWindow.Logging.Warning("There is no color coordinate data.");
				return;
			}

			//加工
			if (forward)
			{
				currentCoordinateArrayIndex++;
			}
			else
			{
				currentCoordinateArrayIndex--;
			}

			if (currentCoordinateArrayIndex >= colorCoordinateIndexArray.Length)
			{
				currentCoordinateArrayIndex = 0;
			}
			else if (currentCoordinateArrayIndex < 0)
			{
				currentCoordinateArrayIndex = colorCoordinateIndexArray.Length - 1;
			}

			int indexInMaterialDics = colorCoordinateIndexArray[currentCoordinateArrayIndex];

			//標準カラーに戻す
			if (indexInMaterialDics == -1)
			{
				// The standard entry clears the current scheme and restores every part's material
				// and UVs.
				MessagePopup.Instance.Play("標準", 1);
				currentCoordinateMaterialDic = null;

				for (int i = 0; i < sceneData.parts.Count; i++)
				{
					Part part = sceneData.parts.items[i];
					part.ResetMaterial(sceneData);
					part.ResetUVs();
				}

				return;
			}

			// indexInMaterialDics is a position in the dictionary's enumeration, read with
			// ElementAt.
			var currentCoordinate = colorCoordinateMaterialDics.ElementAt(indexInMaterialDics);
			MessagePopup.Instance.Play(currentCoordinate.Key, 1);

			var materialDic = currentCoordinate.Value;
			currentCoordinateMaterialDic = materialDic;

			for (int i = 0; i < sceneData.parts.Count; i++)
			{
				Part part = sceneData.parts.items[i];

				var transforms = part.gameObject.GetComponentsInChildren<Transform>(true);

				foreach (var transform in transforms)
				{
					string name = transform.gameObject.name;
					// Names containing "(Clone)_Teleport" are matched on the text before it, so
					// such copies use the same buzai entry.
					var cloneIndex = name.IndexOf("(Clone)_Teleport");
					if (cloneIndex != -1)
						name = name.Substring(0, cloneIndex);

					// A matching child name applies that buzai's material through its part; a
					// non-matching one resets the part's material and UVs.
					if (materialDic.ContainsKey(name))
					{
						Material material = currentCoordinate.Value[name].material;

						part.ChangeMaterial(material);
					}
					else
					{
						part.ResetMaterial(sceneData);
						part.ResetUVs();
					}
				}
			}

			// After the materials, UVs from every target code of each JSON coordinate with the
			// selected name are applied by mesh code.
			foreach (var jsonCoordinate in jsonCoordinates.coordinates
				.Where(x => x.name == currentCoordinate.Key))
			{
				foreach (var buzaiColor in jsonCoordinate.buzai_color_table)
				{
					foreach (var targetCode in buzaiColor.target_codes)
					{
						sceneData.SetUVs(targetCode.code, targetCode.vuvs.ToArray());
					}
				}
			}
		}

		/// <summary>
		/// Clears scheme data for both modes; IsOn, IsSupported, the buttons and running texture
		/// loads are left as they are.
		/// </summary>
		public void ClearColorCoordinateInfo()
		{
			colorCoordinateMaterialDics?.Clear();
			currentCoordinateMaterialDic = null;
			colorCoordinateIndexArray = null;

			for (int i = 0;i < 2;i++)
			{
				colorCoordinateMaterialDics_Naigai[i]?.Clear();
				currentCoordinateMaterialDic_Naigai[i] = null;
				colorCoordinateIndexArray_Naigai[i] = null;
				useMeshCodeArray_Naigai[i]?.Clear();
			}
		}

		/// <summary>
		/// Same stepping as ChangeCoordinate, but on one side's list and cursor; outside true uses
		/// slot 0. Child objects without a match are left alone here, so the other side's applied
		/// scheme is kept.
		/// </summary>
		public void ChangeCoordinate_Naigai(bool forward, bool outside)
		{
			int index = outside ? 0 : 1;

			if (!IsOn) { return; }

			var colorCoordinateMaterialDics = colorCoordinateMaterialDics_Naigai[index];
			var useMeshCodeArray = useMeshCodeArray_Naigai[index];
			var colorCoordinateIndexArray = colorCoordinateIndexArray_Naigai[index];

			var currentCoordinateMaterialDic = this.currentCoordinateMaterialDic_Naigai[index];

			if (colorCoordinateMaterialDics == null || colorCoordinateMaterialDics.Count == 0)
			{
				DebugWindow.Logging.Warning("There is no color coordinate data.");
				return;
			}

			//加工
			if (forward)
			{
				this.currentCoordinateArrayIndex_Naigai[index]++;
			}
			else
			{
				this.currentCoordinateArrayIndex_Naigai[index]--;
			}

			if (this.currentCoordinateArrayIndex_Naigai[index] >= colorCoordinateIndexArray.Length)
			{
				this.currentCoordinateArrayIndex_Naigai[index] = 0;
			}
			else if (this.currentCoordinateArrayIndex_Naigai[index] < 0)
			{
				this.currentCoordinateArrayIndex_Naigai[index] = colorCoordinateIndexArray.Length - 1;
			}

			int indexInMaterialDics = colorCoordinateIndexArray[this.currentCoordinateArrayIndex_Naigai[index]];

			//標準カラーに戻す
			if (indexInMaterialDics == -1)
			{
				MessagePopup.Instance.Play("標準", 1);

				for (int i = 0; i < sceneData.parts.Count; i++)
				{
					Part part = sceneData.parts.items[i];
					// Only parts whose ResetUVs call returns true for this side's mesh codes get
					// their material reset.
					if(part.ResetUVs(useMeshCodeArray))
						part.ResetMaterial(sceneData);
				}

				return;
			}

			var currentCoordinate = colorCoordinateMaterialDics.ElementAt(indexInMaterialDics);
			MessagePopup.Instance.Play(currentCoordinate.Key, 1);

			var materialDic = currentCoordinate.Value;

			for (int i = 0; i < sceneData.parts.Count; i++)
			{
				Part part = sceneData.parts.items[i];

				var transforms = part.gameObject.GetComponentsInChildren<Transform>(true);

				foreach (var transform in transforms)
				{
					string name = transform.gameObject.name;
					var cloneIndex = name.IndexOf("(Clone)_Teleport");
					if (cloneIndex != -1)
						name = name.Substring(0, cloneIndex);

					if (!materialDic.ContainsKey(name)) continue;

					Material material = currentCoordinate.Value[name].material;

					part.ChangeMaterial(material);
				}
			}

			foreach (var jsonCoordinate in jsonCoordinates.coordinates
				.Where(x => x.name == currentCoordinate.Key))
			{
				foreach (var buzaiColor in jsonCoordinate.buzai_color_table)
				{
					foreach (var targetCode in buzaiColor.target_codes)
					{
						sceneData.SetUVs(targetCode.code, targetCode.vuvs.ToArray());
					}
				}
			}
		}

		/// <summary>
		/// In Naigai mode the side follows the main camera: inside when a self position is
		/// registered and contains the camera, otherwise outside. Otherwise the shared list is
		/// stepped.
		/// </summary>
		public void ChangeCoordinate_VR(bool forward)
        {
			if (isNaigaiMode)
			{
				bool isInside = CurrentSelfPosition.IsRegistered() && CurrentSelfPosition.IsInside(Camera.main.transform.position);
				ChangeCoordinate_Naigai(forward, !isInside);
			}
			else
				ChangeCoordinate(forward);
        }
	}
}
