/*
 * Places one treasure chest in the scene from its JSON entry and reports taps on it. The static
 * Instantiate works out the world position from the floor's base height, gives the chest a random
 * yaw and attaches the finder callback. Awake swaps in the closed-chest model, and a tap during
 * the Search sub-phase swaps it for the opened model the first time. Every tap then raises
 * TreasureFound with the stored message and a flag saying whether this was the first find.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Core.JsonData;

namespace Assets.Scripts.TreasureHunt
{
	/// <summary>
	/// 宝物テンプレートオブジェクト
	/// </summary>
	public sealed class TreasureObject : MonoBehaviour
	{
		/// <summary>
		/// 発見イベントの引数
		/// </summary>
		public class FoundEventArgs
		{
			public string Message { get; private set; }
			public bool IsFoundNew { get; private set; }
			public void SetParams(FoundEventArgs src)
			{
				SetParams(src.Message, src.IsFoundNew);
			}
			public void SetParams(string message, bool isFoundNew)
			{
				Message = message;
				IsFoundNew = isFoundNew;
			}
		}
		/// <summary>
		/// 発見イベントの引数
		/// </summary>
		private readonly FoundEventArgs treasureFoundEventArgs = new FoundEventArgs();

		/// <summary>
		/// タップジェスチャー
		/// </summary>
		[SerializeField] private TapGesture tapGesture;
		/// <summary>
		/// 未発見の宝箱プレハブ
		/// </summary>
		[SerializeField] private GameObject unfoundTreasure;
		/// <summary>
		/// 発見済みの宝箱プレハブ
		/// </summary>
		[SerializeField] private GameObject foundTreasure;

		/// <summary>
		/// 発見しているか否か
		/// </summary>
		public bool IsFound { get; private set; }
		/// <summary>
		/// Jsonの宝データ
		/// </summary>
		private JsonTreasureHuntData.Floor.Treasure jsonData;
		/// <summary>
		/// オブジェクト(宝)
		/// </summary>
		private GameObject meshObj;

		/// <summary>
		/// 見つけたイベント
		/// </summary>
		public event EventHandler<FoundEventArgs> TreasureFound;

		/// <summary>
		/// インスタンス化
		/// </summary>
		/// <param name="original">複製元</param>
		/// <param name="parent">複製したオブジェクトの親</param>
		/// <param name="floorData">宝を置く床のJSONデータ</param>
		/// <param name="treasureData">宝のJSONデータ</param>
		/// <param name="onTreasureFound">見つけた時の処理</param>
		/// <returns>インスタンス化した TreasureObject</returns>
		public static TreasureObject Instantiate(GameObject original, Transform parent,
												 JsonTreasureHuntData.Floor floorData,
												 JsonTreasureHuntData.Floor.Treasure treasureData,
												 EventHandler<FoundEventArgs> onTreasureFound)
		{
			// Unity runs Awake inside Object.Instantiate when the prefab is active, so the
			// closed-chest meshObj already exists when these fields are assigned.
			var pos = GetTreasurePos(floorData, treasureData);
			var rot = Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360.0f), Vector3.up);
			var treasureObject = UnityEngine.Object.Instantiate(original, pos, rot, parent).GetComponent<TreasureObject>();
			treasureObject.jsonData = treasureData;
			// Assigning the event replaces any earlier handlers, so each chest has exactly the one
			// callback passed in.
			treasureObject.TreasureFound = onTreasureFound;
			return treasureObject;
		}

		// 階床の基準座標を取得
		private static float GetFloorBase(JsonTreasureHuntData.Floor floorData)
		{
			// A floor id with no entry in FloorBaseDic falls back to a base of 0.
			return TreasureHuntCommonData.Instance.FloorBaseDic.TryGetValue(floorData.floor_id, out var floorBase) ? floorBase : 0;
		}
		// 宝の座標を返す
		private static Vector3 GetTreasurePos(JsonTreasureHuntData.Floor floorData, JsonTreasureHuntData.Floor.Treasure treasureData)
		{
			var floorBase = GetFloorBase(floorData);
			var treasurePos = treasureData.GetPosOnUnity(floorBase);

			//宝がエリア外の場合は、エリア内にある宝としてfloorBaseを0にして求める
			if (floorData.floor_id == 1 && !CurrentSelfPosition.IsOnInsideArea(treasurePos, floorData.floor_id))
			{
				return treasureData.GetPosOnUnity(0);
			}
			return treasurePos;
		}
		
		/// <summary>
		/// 発見イベント送信
		/// </summary>
		public void RaiseFoundEvent()
		{
			// 死体蹴りを防ぐ
			if (TreasureHuntSearch.Instance.SubPhase != TreasureHuntSearchPhase.Search) return;

			//音を鳴らす
			TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Se.FoundTreasure);

			// The sound plays for every tap, but the model swap and IsFound change happen only on
			// the first find. Later taps report isFoundNew as false.
			var isFoundNew = !IsFound;
			if (isFoundNew)
			{
				IsFound = true;
				// 外見を開けた宝箱に変更
				var trans = meshObj.transform;
				// The local pose of the old model is copied before it is destroyed, so the opened
				// chest keeps the same offset and rotation.
				var pos = trans.localPosition;
				var rot = trans.localRotation;
				Destroy(meshObj);
				meshObj = Instantiate(foundTreasure, transform);
				meshObj.transform.localPosition = pos;
				meshObj.transform.localRotation = rot;
			}
			// 発見イベントを送信
			treasureFoundEventArgs.SetParams(jsonData.message, isFoundNew);
			TreasureFound?.Invoke(this, treasureFoundEventArgs);
		}

		private void Awake()
		{
			// The closed model is created as a child, and RaiseFoundEvent relies on meshObj being
			// present.
			meshObj = Instantiate(unfoundTreasure, transform);
		}
		private void OnEnable()
		{
			tapGesture.Tapped += OnTapped;
		}
		private void OnDisable()
		{
			tapGesture.Tapped -= OnTapped;
		}
		
		/// <summary>
		/// タップイベント
		/// </summary>
		private void OnTapped(object sender, EventArgs e)
		{
			RaiseFoundEvent();
		}
	}
}
