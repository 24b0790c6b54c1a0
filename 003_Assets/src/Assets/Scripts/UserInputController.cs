/*
 * Routes tap, screen-transform, mouse-wheel and middle-button input from TouchScript and Unity's
 * Input to the IUserInputTarget currently set, passing the GameObject under the pointer when a ray
 * finds one. Key presses, wheel moves and pointer presses other than the middle button also feed a
 * shared static subject. That subject raises the static OnInput event at most once per frame.
 * Gesture and pointer handlers are attached in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Utils;
using UniRx;
using UnityEngine;
using DebugWindow;
using TouchScript.Gestures.TransformGestures;
using TouchScript.Gestures;
using TouchScript;
using TouchScript.Pointers;

namespace Assets.Scripts
{
	public class UserInputController : SingletonMonoBehaviour<UserInputController>
	{
		//--  Event  --//

		// 操作が行われた状態（イベント）
		public static event Action OnInput;

		//--  Define  --//
		static Subject<Unit> inputSubject;

		//--  Field  --//
		private IUserInputTarget target;
		private TapGesture tap;
		private ScreenTransformGesture screen;
		private GameObject transformedGameObject;

		//--  Property  --//
		public IUserInputTarget Target
		{
			get { return target; }
			// Swapping the target calls OnUnSet on the old one before OnSet on the new one.
			// Assigning the same target again runs both on it.
			set
			{
				target?.OnUnSet();
				target = value;
				target?.OnSet();
			}
		}

		//--  Method  --//
		private void OnEnable()
		{
			tap = GetComponent<TapGesture>();
			screen = GetComponent<ScreenTransformGesture>();

			tap.Tapped += OnTapped;

			screen.TransformStarted += OnTransformStarted;
			screen.Transformed += OnTransformed;
			screen.TransformCompleted += OnTransformCompleted;

			// The subject is static and lives as long as the object that created it. Buffering by
			// EveryUpdate collects every signal from one frame, so OnInput fires at most once per
			// frame however many inputs arrived.
			if (inputSubject == null)
			{
				inputSubject = new Subject<Unit>();

				inputSubject.Buffer(Observable.EveryUpdate())
					.Where((IList<Unit> list) => list.Any())
					.Subscribe(_ =>
					{
						OnInput?.Invoke();
					}).AddTo(this);

				var created = inputSubject;
				// On destruction the static field is reset only if no other subject has replaced
				// it, which lets a later OnEnable create a new one.
				Disposable.Create(() => { if (inputSubject == created) inputSubject = null; }).AddTo(this);
			}


			// ユーザーの入力を上位クラスに通知する処理
			Observable.EveryUpdate()
				.Where(_ => Input.anyKeyDown)
				.TakeUntilDisable(this)
				.Subscribe(_ =>
				{
					// This stream and the wheel stream below end at each disable through
					// TakeUntilDisable, and the next OnEnable creates them again.
					inputSubject.OnNext(Unit.Default);
				});

			// マウスホイールを判定
			Observable.EveryUpdate()
				.Select(_ => Input.GetAxis("Mouse ScrollWheel"))
				.Where(i => i != 0f)
				.TakeUntilDisable(this)
				.Subscribe(val => OnMouseWheel(val));

			TouchManager.Instance.PointersPressed += pointersPressedHandler;
			TouchManager.Instance.PointersReleased += pointersReleasedHandler;
		}

		private void OnDisable()
		{
			tap.Tapped -= OnTapped;

			screen.TransformStarted -= OnTransformStarted;
			screen.Transformed -= OnTransformed;
			screen.TransformCompleted -= OnTransformCompleted;

			TouchManager.Instance.PointersPressed -= pointersPressedHandler;
			TouchManager.Instance.PointersReleased -= pointersReleasedHandler;
		}

		private void OnTapped(object sender, EventArgs e)
		{
			target?.OnTapped(GetRaycastHit(tap.ScreenPosition), tap);
		}

		private void OnTransformStarted(object sender, EventArgs e)
		{
			// The object hit at gesture start is kept for the whole gesture, so Transformed and
			// TransformCompleted still report it after the pointer moves off it.
			transformedGameObject = GetRaycastHit(screen.ScreenPosition);

			target?.OnTransformStarted(transformedGameObject, screen);
		}

		private void OnTransformed(object sender, EventArgs e)
		{
			target?.OnTransformed(transformedGameObject, screen);
		}

		private void OnTransformCompleted(object sender, EventArgs e)
		{
			target?.OnTransformCompleted(transformedGameObject, screen);

			transformedGameObject = null;
		}

		private void OnMouseWheel(float val)
		{
			target?.OnMouseWheel(GetRaycastHit(Input.mousePosition), val);

			inputSubject.OnNext(Unit.Default);
		}

		private void pointersPressedHandler(object sender, PointerEventArgs e)
		{
			// マウスの中ボタン押下時は入力通知を行わない
			foreach (Pointer pointer in e.Pointers)
			{
				// A middle-button press on any pointer goes only to the target and does not send
				// the input signal.
				if ((pointer.Buttons & Pointer.PointerButtonState.ThirdButtonPressed) != 0)
				{
					Logging.Debug("Mouse Wheel Presed.");

					target?.OnMouseThridButtonPressed();
					return;
				}
			}

			inputSubject.OnNext(Unit.Default);
		}

		private void pointersReleasedHandler(object sender, PointerEventArgs e)
		{
			Logging.Debug("Mouse Wheel Released.");

			// Runs for every pointer release, whatever button was used.
			target?.OnMouseThridButtonUp();
		}

		private GameObject GetRaycastHit(Vector3 position)
		{
			var ray = Camera.main.ScreenPointToRay(position);
			var hit = new RaycastHit();

			// Returns null when the ray from Camera.main through the screen point hits no
			// collider.
			if (!Physics.Raycast(ray, out hit))
				return null;

			return hit.collider.gameObject;
		}
	}
}
