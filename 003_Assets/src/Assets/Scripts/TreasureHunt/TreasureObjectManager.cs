/*
 * Creates every treasure chest for a round and turns their find reports into one running tally.
 * DeployTreasureObjects takes the loaded treasure-hunt JSON, or random data around the start
 * position when none is loaded, and spawns a TreasureObject per entry under this transform. It
 * then sends a Reset update. Each find afterwards sends FoundNew or Refound with the total count
 * and the number found so far. The tally is read from the current treasureObjects array, so it
 * resets on each deploy.
 */
using System;
using System.Linq;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
	/// <summary>
	/// 宝物オブジェクト管理
	/// </summary>
	public sealed class TreasureObjectManager : MonoBehaviour
	{
		/// <summary>
		/// 宝物オブジェクト
		/// </summary>
		[SerializeField] private GameObject treasureObjectPrefab;

		/// <summary>
		/// 宝物更新イベントの引数
		/// </summary>
		public class UpdateTreasureFoundEventArgs
		{
			/// <summary>
			/// None is never set by this class. Reset is sent after deploying, and FoundNew or
			/// Refound is sent on each find.
			/// </summary>
			public enum UpdateType { None, Reset, FoundNew, Refound }
			public UpdateType Type { get; private set; }
			public int AllNum { get; private set; }
			public int FoundNum { get; private set; }
			public string Message { get; private set; }
			public void SetParams(UpdateType type, int allNum, int foundNum, string message)
			{
				Type = type;
				AllNum = allNum;
				FoundNum = foundNum;
				Message = message;
			}
		}
		/// <summary>
		/// 宝物更新イベントの引数
		/// </summary>
		private readonly UpdateTreasureFoundEventArgs updateTreasureFoundEventArgs = new UpdateTreasureFoundEventArgs();

		/// <summary>
		/// 見つけた宝の状態更新イベント
		/// </summary>
		public EventHandler<UpdateTreasureFoundEventArgs> UpdateTreasureFound;

		/// <summary>
		/// 宝物オブジェクト
		/// </summary>
		private TreasureObject[] treasureObjects;

		/// <summary>
		/// 宝物オブジェクトを生成して配置する
		/// </summary>
		public void DeployTreasureObjects()
		{
			var commonData = TreasureHuntCommonData.Instance;
			// Loaded JSON is always preferred, and random data is generated only when
			// TreasureHuntData is null.
			var jsonData = commonData.TreasureHuntData ?? CreateRandomJsonData(commonData.TreasureNum);
			//このスクリプトがぶら下がっているオブジェクトを親として、宝物オブジェクトを生成
			treasureObjects = jsonData.floors.SelectMany((floor) =>
				floor.treasures.Select((treasure) =>
					TreasureObject.Instantiate(treasureObjectPrefab, transform, floor, treasure, OnTreasureFound)
				)
			).Where((i) => i != null).ToArray();

			// リセットをイベント送信
			updateTreasureFoundEventArgs.SetParams(UpdateTreasureFoundEventArgs.UpdateType.Reset, treasureObjects.Count(), 0, null);
			// Listeners receive AllNum equal to the number of spawned chests and FoundNum 0. The
			// args object is shared between sends, as in TreasureObject.
			UpdateTreasureFound?.Invoke(this, updateTreasureFoundEventArgs);
		}

		/// <summary>
		/// 宝物オブジェクトを削除する
		/// </summary>
		public void DestroyTreasureObjects()
		{
			// Destroys the chests from the latest deploy. Calling it before any deploy does
			// nothing.
			if (treasureObjects != null)
			{
				foreach (var obj in treasureObjects)
				{
					Destroy(obj.gameObject);
				}
			}
		}
		
		/// <summary>
		/// 宝発見イベント
		/// </summary>
		private void OnTreasureFound(object sender, TreasureObject.FoundEventArgs args)
		{
			// イベント送信
			updateTreasureFoundEventArgs.SetParams(args.IsFoundNew ? UpdateTreasureFoundEventArgs.UpdateType.FoundNew : UpdateTreasureFoundEventArgs.UpdateType.Refound,
												   treasureObjects.Count(), treasureObjects.Count((i) => i.IsFound), args.Message);
			// FoundNum is recounted from each chest's IsFound on every event. For 5 chests with 2
			// already open, a new find sends FoundNew, 5, 3.
			UpdateTreasureFound?.Invoke(this, updateTreasureFoundEventArgs);
		}
		
		// jsonが無い場合は、ランダムな宝データを生成する
		private static JsonTreasureHuntData CreateRandomJsonData(int treasureNum)
		{
			// ランダムな床データを生成
			JsonTreasureHuntData.Floor[] GetFloors(int aTreasureNum)
			{
				// The random layout always has a single floor with id 1. That floor also gets the
				// area fallback in TreasureObject.GetTreasurePos.
				var floor = new JsonTreasureHuntData.Floor()
				{
					floor_id = 1, //1階固定
					treasures = GetTreasures(aTreasureNum),
				};
				return new[] { floor };
			}
			// ランダムな宝データを生成
			JsonTreasureHuntData.Floor.Treasure[] GetTreasures(int count)
			{
				var startCamera = TreasureHunt.GetStartPosition();
				// Missing start values become the zero vector. If both are missing, forward is
				// zero after Normalize and origin is the origin itself.
				var pos = startCamera.vposition ?? Vector3.zero;
				var forward = (startCamera.vto ?? Vector3.zero) - pos;
				forward.Normalize();
				// The scatter centre is 2 units ahead of the start camera. For example, a position
				// of (0,1,0) looking at (0,1,4) gives forward (0,0,1) and origin (0,1,2).
				var origin = pos + (forward * 2);
				
				JsonTreasureHuntData.Floor.Treasure GetTreasure(int _)
				{
					var treasure = new JsonTreasureHuntData.Floor.Treasure();
					// pos holds the horizontal x and z only, each within ±1.5 of the centre. The
					// vertical value goes into height.
					treasure.pos = new double[] { (double)origin.x + UnityEngine.Random.Range(-1.5f, 1.5f), (double)origin.z + UnityEngine.Random.Range(-1.5f, 1.5f) };
					// height ranges from 0.5 below to 1 above the centre's y.
					treasure.height = (double)origin.y + UnityEngine.Random.Range(-0.5f, 1f);
					treasure.message = "発見！";
					return treasure;
				}
				return Enumerable.Range(0, count).Select(GetTreasure).ToArray();
			}
			//床データのリストから床データを作成
			return new JsonTreasureHuntData
			{
				floors = GetFloors(treasureNum),
				limit_time_minutes = 3,
			};
		}
	}
}
