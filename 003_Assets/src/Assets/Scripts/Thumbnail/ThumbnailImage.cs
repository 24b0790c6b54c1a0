/*
 * A clickable thumbnail made of a RawImage showing a rendered view, a Button and a label. It also
 * stores the pose the view came from: position, rotation, viewing angle, name and aori flag. The
 * composer fills it through SetImage, SetPosition, SetAoriMode and SetLabel.
 * MoveMainCameraToThumbnailView sends the main camera to the stored pose, and the static
 * CreateTexture renders through ThumbnailCamera at twice the image size.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Thumbnail
{
	public class ThumbnailImage : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField]
		private Material pressedButtonMaterial = null;
		[SerializeField]
		private TextMeshProUGUI _Text;

		/// <summary>
		/// Applied to the main camera in MoveMainCameraToThumbnailView and passed to CreateTexture
		/// by UpdateImage.
		/// </summary>
		private bool AoriHoseiEnable = false;

		public Vector3 Position { get; private set; }
		public Quaternion Rotation { get; private set; }
		public float ViewingAngle { get; private set; }
		public string Name { get; private set; }

		public RectTransform Rt => this.transform as RectTransform;

		private RawImage _Image;
		/// <summary>
		/// Cached once GetComponent has found a RawImage; the Button property below works the same
		/// way.
		/// </summary>
		public RawImage Image
		{
			get
			{
				if (_Image == null)
				{
					_Image = GetComponent<RawImage>();
				}
				return _Image;
			}
		}

		private Button _Button;
		public Button Button
		{
			get
			{
				if (_Button == null)
				{
					_Button = GetComponent<Button>();
				}
				return _Button;
			}
		}

		/// <summary>
		/// Enabling restores a one-second fade and interactivity; OnDisable zeroes the fade and
		/// blocks input, so the pointer handlers return early while the thumbnail is disabled.
		/// </summary>
		private void OnEnable()
		{
			if (this.Button == null)
				return;

			this.Button.SetFadeDuration(1.0f);
			Button.interactable = true;
		}

		private void OnDisable()
		{
			if (this.Button == null)
				return;

			this.Button.SetFadeDuration(0.0f);
			Button.interactable = false;
		}

		/// <summary>
		/// A short 0.1 s fade for the pressed material; OnPointerUp swaps the material back.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			if (this.Button.interactable == false)
				return;

			this.Button.SetFadeDuration(0.1f);
			this.Image.material = pressedButtonMaterial;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (this.Button.interactable == false)
				return;

			this.Image.material = null;
		}

		/// <summary>
		/// Resets only the stored pose and name; the texture, label and aori flag stay as they
		/// were.
		/// </summary>
		public void Clear()
		{
			this.Position = default(Vector3);
			this.Rotation = default(Quaternion);
			this.ViewingAngle = 0.0f;
			this.Name = "";
		}

		public void SetPosition(Vector3 position, Vector3 direction, float viewingAngle, string name)
		{
			this.Position = position;
			// direction is used as a target point, and the rotation faces from position toward it.
			this.Rotation = Quaternion.LookRotation(direction - position);
			this.ViewingAngle = viewingAngle;
			this.Name = name;
		}

		/// <summary>
		/// Also resets the fade to one second and makes the button interactable, even for a null
		/// texture.
		/// </summary>
		public void SetImage(Texture texture)
		{
			Image.texture = texture;

			Button.SetFadeDuration(1.0f);
			Button.interactable = true;
		}

		public void SetAoriMode(bool mode)
		{
			this.AoriHoseiEnable = mode;
		}

		/// <summary>
		/// Re-renders from the stored pose at the image's current size and shows the result; the
		/// previously shown texture is not released here.
		/// </summary>
		public RenderTexture UpdateImage()
		{
			var tex = CreateTexture(
				this.Image.rectTransform.sizeDelta, this.Position, this.Rotation, this.ViewingAngle, this.AoriHoseiEnable);
			this.SetImage(tex);
			return tex;
		}

		public static RenderTexture CreateTexture(Vector2 imageSize, Vector3 position, Quaternion rotation, float viewingAngle, bool aori)
		{
			// Truncates each side and then doubles it; for example, 120.7x80 becomes 240x160.
			int width = (int)imageSize.x * 2;
			int height = (int)imageSize.y * 2;
			return SingletonMonoBehaviour<ThumbnailCamera>.Instance.CreateViewTexture(position, rotation, viewingAngle, width, height, aori);
		}

		public static RenderTexture CreateTexture(Vector2 imageSize, Vector3 position, Vector3 direction, float viewingAngle, bool aori)
		{
			// Directon の向き先が Local Z（前面） を向くような Quaternion を作成
			return CreateTexture(imageSize, position, Quaternion.LookRotation(direction - position), viewingAngle, aori);
		}

		public RenderTexture UpdateImage(Vector3 position, Vector3 direction, float viewingAngle, string name, bool aori)
		{
			this.SetPosition(position, direction, viewingAngle, name);
			this.SetAoriMode(aori);
			return this.UpdateImage();
		}

		public void MoveMainCameraToThumbnailView()
		{
			AoriHoseiMode.EnableAoriHosei(this.AoriHoseiEnable);
			SingletonMonoBehaviour<MessagePopup>.Instance.Play(Name);
			// The aori mode is switched before the move starts, and the completion callback does
			// nothing.
			SingletonMonoBehaviour<MainCamera>.Instance.SmoothMove.StartMove(Position, Rotation, ViewingAngle, () => { });
		}

		public void SetLabel(string text)
		{
			_Text.text = text;
		}
	}
}
