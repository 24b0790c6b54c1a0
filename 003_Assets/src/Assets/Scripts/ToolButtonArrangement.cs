using UnityEngine;

namespace Assets.Scripts
{
	/// <summary>
	/// ツールボタン見出し表示判定クラス
	/// </summary>
	public class ToolButtonArrangement : MonoBehaviour
	{
		//--  Field  --//

		[SerializeField] 
		private bool StandAloneWindows;

		[SerializeField] 
		private bool iOS;

		[SerializeField] 
		private bool Android;

		//--  Method  --//

		private void Awake()
		{
			bool visible = false;

#if UNITY_STANDALONE_WIN
			visible = StandAloneWindows;
#elif UNITY_IOS
			visible = iOS;
#elif UNITY_ANDROID
			visible = Android;
#endif

			gameObject.SetActive(visible);
		}
	}
}
