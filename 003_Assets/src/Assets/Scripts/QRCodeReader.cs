/*
 * Runs a QR code scanning screen: each frame while scanning is on, Update copies the centre of the
 * live camera image, decodes it with ZXing, and on success shows a regenerated QR image and asks
 * ContentProperty for the content it points to. Depending on the flag given to that lookup, the
 * reply either enables the download button or starts the download at once through DownloadWindow,
 * which reports back through the OnDownload* and OnSaveCompleted callbacks. ScreenBuilder switches
 * the visible buttons between fixed WindowState presets, and the current preset decides what
 * Cancel and dialog OK do. Launch or LaunchForDemo must come first, and Terminate releases the
 * textures, locks and quality changes they set up. The static qrcodeCache and dialog prefab are
 * shared by every instance of this component.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using Assets.Scripts.Core;
using Assets.Scripts.Core.UIComponent;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.OptionalController;
using Assets.Scripts.Platform.Media;
using Assets.Scripts.Platform.Network;
using Assets.Scripts.Platform.SystemSettings;
using Assets.Scripts.Quality;

namespace Assets.Scripts
{
namespace QRCode.QRCodeReaderUI
{
	public class QRCodeReader : MonoBehaviour 
	{
		/// <summary>
		/// Bounds in pixels for the regenerated QR texture and for resizing a picked image before
		/// decoding.
		/// </summary>
		private readonly int MaxWidth = 256;
		private readonly int MaxHeight = 256;
		/// <summary>
		/// Frame rate requested from the camera when the WebCamTexture is created.
		/// </summary>
		private readonly int qrFPS = 30;
		/// <summary>
		/// Scales the screen's width/height ratio in CreateCamera to choose the size of the camera
		/// preview.
		/// </summary>
		private readonly float Aspect = 0.5625f;

		/// <summary>
		/// Size of the centre square copied from each camera frame for decoding, which is 262144
		/// pixels per frame.
		/// </summary>
		private readonly int ClipWidth = 512;
		private readonly int ClipHeight = 512;

		/// <summary>
		/// Gates decoding in Update; suspending, resuming and dialog handlers flip it so the camera
		/// can stay visible without being scanned.
		/// </summary>
		private bool useCamera = true;

		[SerializeField]
		public GameObject qrcode;
		[SerializeField]
		public GameObject frame;
		[SerializeField]
		public GameObject monitor;
		[SerializeField]
		public LoadingWindow loadingWindow;
		[SerializeField]
		public GameObject downloader;
		[SerializeField]
		public GameObject statusbar;
		[SerializeField]
		public Text statusMessage;
		[SerializeField]
		public GameObject warningMessage;
		[SerializeField]
		public GameObject sampleDownloadButtons;
		[SerializeField]
		public Button photoGaleryButton;
		[SerializeField]
		public Button downloadButton;
		[SerializeField]
		public Button saveButton;
		[SerializeField]
		public Button cancelButton;

		private static readonly string DIALOG_NAME = "QR Code Dialog";
		private static readonly string DIALOG_TITLE = "QR コード 読込";

		private static readonly string READING_QRCODE = "QRコードを読み込んでください";
		private static readonly string READ_QRCODE = "A's 3D Player";
		private static readonly string NETWORK_DISCONNECTED = "ネットワークに接続してください。";
		private static readonly string DOWNLOAD_CANCELED = "ダウンロードを中止しました。";
		private static readonly string QRCODE_SAVED = "画像を保存しました。";
		private static readonly string QRCODE_SAVE_FAILED = "画像を保存できませんでした。\n\n" +
															"[設定] > [A's 3D Player] > [写真]を\n確認してください。";
		private static readonly string QRCODE_READ_FAILED = "QRコードを読み込めませんでした。";
		private static readonly string PROPERTY_READ_FAILED = "通信エラーが発生しました。";

		/// <summary>
		/// Each preset has a distinct id, so comparing presets with Equals tells them apart even
		/// where their flags match, as PreDownload and DemoDownload do.
		/// </summary>
		private static readonly WindowState WindowStateCamera = new WindowState()
		{
			id = 0,
			photo_button = true,
			download_button = false,
			save_button = false,
			cancel_button = true,
			qrcode = false,
			sample_data_download = true
		};
		private static readonly WindowState WindowStateQR = new WindowState()
		{
			id = 1,
			photo_button = false,
			download_button = true,
			save_button = true,
			cancel_button = true,
			qrcode = true,
			sample_data_download = false
		};
		private static readonly WindowState WindowStatePreDownload = new WindowState()
		{
			id = 2,
			photo_button = false,
			download_button = false,
			save_button = false,
			cancel_button = false,
			qrcode = false,
			sample_data_download = false
		};
		private static readonly WindowState WindowStateDownload = new WindowState()
		{
			id = 3,
			photo_button = false,
			download_button = false,
			save_button = false,
			cancel_button = true,
			qrcode = false,
			sample_data_download = false
		};
		/// <summary>
		/// Besides its flags, this preset tells OnNotificationPositiveAction to terminate the
		/// reader instead of returning to the camera.
		/// </summary>
		private static readonly WindowState WindowStateDemoDownload = new WindowState()
		{
			id = 4,
			photo_button = false,
			download_button = false,
			save_button = false,
			cancel_button = false,
			qrcode = false,
			sample_data_download = false
		};

		private BarcodeReader barcodeReader;
		private BarcodeWriter barcodeWriter;
		private ContentProperty property;
		private Color[] centerTexture;
		private Texture2D tempTexture;
		/// <summary>
		/// Static, so the last generated QR texture is shared by all instances; CreateQRCode and
		/// Terminate destroy it before clearing it.
		/// </summary>
		private static Texture2D qrcodeCache;

		private string token = string.Empty;
		private WebCamTexture webCamTexture;

		/// <summary>
		/// When false, ScreenBuilder hides Cancel in every state except Download and QR.
		/// </summary>
		private bool cancelable = true;
		private WindowState currentWindowState = WindowStateCamera;
		private WindowState previousWindowState = WindowStateCamera;

		/// <summary>
		/// Names the runtime permission whose answer OnPermissionGranted should handle; null means
		/// no request is pending.
		/// </summary>
		private string waitPermission;

		private static GameObject prefab;
		private GameObject dialog;
	#region	Callbacks
		public delegate void OnDataReceived(string data);
		public OnDataReceived onDataReceived;

		public delegate void OnCanceled();
		public OnCanceled onCanceled;
	#endregion
		private enum DialogIdentity
		{
			QRCodeReadFailed,
			QRCodeSaveSucceeded,
			QRCodeSaveFailed,
			ConfirmDownloadFromCamera,
			ConfirmDownloadFromPhoto,
			NetworkDisconnected,
			DownloadCanceled,
			DownloadFailed
		};

		/// <summary>
		/// A struct, so Equals compares every field by value, the id included.
		/// </summary>
		private struct WindowState
		{
			public int id;
			public bool photo_button;
			public bool download_button;
			public bool save_button;
			public bool cancel_button;
			public bool qrcode;
			public bool sample_data_download;
		};

		private bool cameraIsAllowed = false;

/* == MonoBehaviour methods overridden. == */
		void Update ()
		{
			// Decoding only happens while useCamera is set and the camera texture is playing;
			// otherwise result stays null and nothing happens.
			if(useCamera)
			{
				Result result = null;

				if(webCamTexture != null && webCamTexture.isPlaying)
				{
					monitor.GetComponent<RectTransform>().rotation = FinderRortation(Input.deviceOrientation);

					try
					{
						// Fills centerTexture with the middle 512x512 square, then converts it
						// through tempTexture to the Color32 array the ZXing decoder takes.
						ClipPixcels(ref centerTexture, webCamTexture, ClipWidth, ClipHeight);
						tempTexture.SetPixels(centerTexture);
						Color32[] color = tempTexture.GetPixels32();
						result = Read(color, ClipWidth, ClipHeight);
					}
					finally
					{
						// Runs even if clipping or decoding throws, so the buffer is zeroed before
						// the next frame.
						Array.Clear(centerTexture, 0, centerTexture.Length);
					}
				}

				// Suspending the camera clears useCamera, so this success path runs once per read
				// until scanning is resumed.
				if(result?.Text != null)
				{
					DebugWindow.Logging.Debug("QRCode : " + result.Text);
					DisplayReadResult(result);
					SuspendCamera();
					StartGetProperty(result.Text, true);
				}
			}
		}

		/// <summary>
		/// Copies a width by height block centred in the camera frame into fetchedTexture, which
		/// must already hold at least width*height colours or an exception is thrown.
		/// </summary>
		private void ClipPixcels(ref Color[] fetchedTexture, WebCamTexture webCam, int width, int height)
		{
			if(fetchedTexture == null)
				throw new ArgumentNullException();

			if(fetchedTexture.Length < width * height)
				throw new ArgumentOutOfRangeException();

			// With a 1280x720 camera frame and a 512x512 clip, startX = 384 and startY = 104.
			int startX = (webCam.width - width) / 2;
			int startY = (webCam.height - height) / 2;

			for(int x = 0; x < width; x++)
			{
				for(int y = 0; y < height; y++)
				{
					// The index is built as x * width + y, with x in the outer loop.
					fetchedTexture[x * width + y] = webCam.GetPixel(startX + x, startY + y);
				}
			}
		}
/* == End of overridden methods. ==*/

		public void Setup(OnDataReceived onDataReceived, OnCanceled onCanceled)
		{
			this.onDataReceived = onDataReceived;
			this.onCanceled = onCanceled;
		}

		/// <summary>
		/// Applies the rendering restrictions before the coroutine builds the reader, writer,
		/// buffers and camera screen.
		/// </summary>
		public void Launch(bool cancelable)
		{
			this.cancelable = cancelable;
			RestrictFunctions(true);
			IEnumerator coroutine = Initialize();
			StartCoroutine(coroutine);
		}

		/// <summary>
		/// Skips Initialize and scanning: no reader, writer or property object is created here, and
		/// the screen goes straight to the demo download of the given token.
		/// </summary>
		public void LaunchForDemo(string token)
		{
			this.cancelable = false;
			RestrictFunctions(true);
			frame.SetActive(true);
			statusbar.SetActive(true);
			statusMessage.gameObject.SetActive(true);
			this.token = token;
			qrcodeCache = null;
			StartDemoDownload();
		}

		private void RestrictFunctions(bool on)
		{
			if(on)
			{
				// Ambient Occlusionを無効化する
				EffectManager.LockAmbientOcclusion(FuncKey.QRCodeReader);
				// 指向性ライトの影を無効化する
				SceneLightManager.Instance.Lock(FuncKey.QRCodeReader);
				//テクスチャ品質を向上させる
				QualityManager.TextureQualityUp();
			}
			else
			{
				// Ambient Occlusionを無効化を解除する
				EffectManager.UnlockAmbientOcclusion(FuncKey.QRCodeReader);
				// 指向性ライトの影を無効化を解除する
				SceneLightManager.Instance.Unlock(FuncKey.QRCodeReader, false);
				//テクスチャ品質を元に戻す
				QualityManager.TextureQualityReset();
			}
		}

		/// <summary>
		/// Records the previous preset, then applies the new one's flags to the QR image, its
		/// caption and each button.
		/// </summary>
		private void ScreenBuilder(WindowState state)
		{
			previousWindowState = currentWindowState;
			currentWindowState = state;

			qrcode.SetActive(state.qrcode);
			if(state.qrcode)
			{
				qrcode.GetComponent<RawImage>().texture = qrcodeCache;
				// The caption is the name, or the name and suffix joined by a space, for example
				// "A" and "B" give "A B".
				if(property.json?.name != null)
				{
					qrcode.GetComponentInChildren<Text>().text =
						string.IsNullOrEmpty(property.json.name_suffix)
						? property.json.name
						: property.json.name + " " + property.json.name_suffix ;
				}
			}
			else
			{
				qrcode.GetComponent<RawImage>().texture = null;
				qrcode.GetComponentInChildren<Text>(true).text = null;
			}

			photoGaleryButton.gameObject.SetActive(state.photo_button);
			downloadButton.gameObject.SetActive(state.download_button);
			saveButton.gameObject.SetActive(state.save_button);
			sampleDownloadButtons.SetActive(state.sample_data_download);
			// Cancel stays available during a download or while a read code is shown, whatever
			// cancelable says; the QR state also disables Download until OnPostRespReceived
			// enables it.
			if(state.Equals(WindowStateDownload))
			{
				cancelButton.gameObject.SetActive(state.cancel_button);
			}
			else if(state.Equals(WindowStateQR))
			{
				cancelButton.gameObject.SetActive(state.cancel_button);
				downloadButton.interactable = false;
			}
			else
			{
				cancelButton.gameObject.SetActive(state.cancel_button && cancelable);
			}
		}

#region	Functions for Callback
		/// <summary>
		/// Resets all per-session state, including the static QR cache and any pending permission,
		/// locks the joystick, and shows the camera preset.
		/// </summary>
		private IEnumerator Initialize()
		{
			DebugWindow.Logging.Debug("QR Code Reader has been launched.");

			barcodeReader = new BarcodeReader();
			barcodeWriter = new BarcodeWriter
			{
				Format = ZXing.BarcodeFormat.QR_CODE
			};

			property = new ContentProperty();
			centerTexture = new Color[ClipWidth * ClipHeight];
			tempTexture = new Texture2D(ClipWidth, ClipHeight);

			cameraIsAllowed = false;

			token = string.Empty;
			qrcodeCache = null;
			waitPermission = null;

			JoyStickSwitch.Instance.Lock(Core.FuncKey.QRCodeReader);

			ScreenBuilder(WindowStateCamera);
			DebugWindow.Logging.Warning("Camera Device is not allowed.");
			yield break;
		}

		/// <summary>
		/// Tears down in order: closes the download window, removes the camera, drops the decoder
		/// objects, destroys both owned textures, then releases the joystick lock and rendering
		/// restrictions.
		/// </summary>
		private void Terminate()
		{
			DebugWindow.Logging.Debug("QR Code Reader will be terminated.");

			downloader.GetComponent<DownloadWindow>().Close();
			RemoveCamera();
			barcodeReader = null;
			barcodeWriter = null;
			property = null;
			centerTexture = null;
			waitPermission = null;

			if(qrcodeCache != null)
			{
				Destroy(qrcodeCache);
				qrcodeCache = null;
			}

			if(tempTexture)
			{
				Destroy(tempTexture);
				tempTexture = null;
			}

			JoyStickSwitch.Instance.Unlock(Core.FuncKey.QRCodeReader);
			RestrictFunctions(false);
		}

		public void OnPostStarted()
		{
		}

		/// <summary>
		/// Called by ContentProperty with a flag: when true the user confirms with the Download
		/// button, when false the download starts at once, as for sample buttons.
		/// </summary>
		public void OnPostRespReceived(bool confirmDownload)
		{
			if(confirmDownload)
			{
				downloadButton.interactable = true;
				
				// ここで名前のセットをしているだけでSaveとの連動はない
				if(property.json?.name != null)
				{
					qrcode.GetComponentInChildren<Text>().text =
						string.IsNullOrEmpty(property.json.name_suffix)
						? property.json.name
						: property.json.name + " " + property.json.name_suffix ;
				}
			}
			else
			{
				StartDownload();
			}
		}

		public void OnPostCanceled()
		{
		}

		/// <summary>
		/// A non-empty server message is shown as is; otherwise the status is appended in brackets,
		/// so status "500" shows the read-failed text followed by "[500]".
		/// </summary>
		public void OnPostFailed(string status, string message)
		{
			// Only an exact empty string takes the fallback text; a null message takes this
			// branch.
			if(message != string.Empty)
			{
				CreateNotificationDialog(message, QRCodeReader.DialogIdentity.DownloadFailed);
			}
			else
			{
				string text = PROPERTY_READ_FAILED + "[" + status + "]";
				CreateNotificationDialog(text, QRCodeReader.DialogIdentity.DownloadFailed);
			}
		}

		public void OnDownloadStarted()
		{
			DebugWindow.Logging.Debug("Download has been started.");
		}

		public void OnDownloadCanceled()
		{
			DebugWindow.Logging.Debug("Download has been canceled.");
			CreateNotificationDialog(DOWNLOAD_CANCELED, QRCodeReader.DialogIdentity.DownloadCanceled);
		}

		public void OnDemoDownloadCanceled()
		{
			DebugWindow.Logging.Debug("Demo Download has been canceled.");
		}

		public void OnDownloadFailed(string message)
		{
			DebugWindow.Logging.Debug("Download has been failed.");
			CreateNotificationDialog(message, QRCodeReader.DialogIdentity.DownloadFailed);
		}

		public void OnDownloadCompleted()
		{
			DebugWindow.Logging.Debug("Download has been completed.");
			cancelButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Closes the download window and tears the reader down before handing the saved path to
		/// the caller.
		/// </summary>
		public void OnSaveCompleted(string path)
		{
			DebugWindow.Logging.Debug("File Save has been completed.");
			downloader.GetComponent<DownloadWindow>().Close();
			Terminate();
			onDataReceived?.Invoke(path);
		}
#endregion
		private Result Read(Color32[] color, int width, int height)
		{
			return barcodeReader.Decode(color, width, height);
		}

		/// <summary>
		/// Turns on TryHarder and PureBarcode on the reader's shared options for one decode, then
		/// turns them off so later plain reads use the defaults again.
		/// </summary>
		private Result ReadWithOptions(Color32[] color, int width, int height)
		{
			DecodingOptions options = barcodeReader.Options;
			options.TryHarder = true;
			options.PureBarcode = true;

			Result result = barcodeReader.Decode(color, width, height);

			options.TryHarder = false;
			options.PureBarcode = false;

			return result;
		}

		/// <summary>
		/// Replaces the shared cached texture: the previous one is destroyed first, then a width by
		/// height texture is filled from the ZXing writer's pixels, for example 65536 pixels at
		/// 256x256.
		/// </summary>
		private Texture2D CreateQRCode(string source, int width, int height)
		{
			if(qrcodeCache != null)
			{
				Destroy(qrcodeCache);
				qrcodeCache = null;
			}

			barcodeWriter.Options.Width = width;
			barcodeWriter.Options.Height = height;
			Color32[] pixcels = barcodeWriter.Write(source);
			Texture2D tex = new Texture2D(width, height);
			tex.SetPixels32(pixcels);
			tex.Apply();
			qrcodeCache = tex;
			return qrcodeCache;
		}

		/// <summary>
		/// Does nothing unless camera permission was granted; with no camera device it returns
		/// after setting useCamera, leaving webCamTexture null so Update skips decoding.
		/// </summary>
		private void CreateCamera()
		{
			// Camera Device が使用不可能
			if(!cameraIsAllowed)
			{
				return;
			}

			useCamera = true;

			if(0 == WebCamTexture.devices.Length)
			{
				return;
			}

			WebCamDevice device = WebCamTexture.devices[0];
			DebugWindow.Logging.Debug("Available Camera : " + device.name);
			DebugWindow.Logging.Debug("Screen Width = " + Screen.width.ToString());
			DebugWindow.Logging.Debug("Screen Height = " + Screen.height.ToString());

			// For a 1920x1080 screen the factor is exactly 1, giving a 1920x1080 preview; for
			// 2400x1080 it is 1.25, giving 2400x1350; for portrait 1080x1920 it is about 0.316,
			// giving about 3413x1920.
			float aspectScreen = Aspect * ((float)Screen.width / (float)Screen.height);
			float width;
			float height;

			if(aspectScreen > 1f)
			{
				width = Screen.width;
				height = Screen.height * aspectScreen;
			}
			else
			{
				width = Screen.width / aspectScreen;
				height = Screen.height;
			}

			monitor.GetComponent<RawImage>().rectTransform.sizeDelta = new Vector2(width, height);
			webCamTexture = new WebCamTexture(device.name, (int)width, (int)height, this.qrFPS);
			DeviceCameraSwitch(true);

			monitor.GetComponent<RawImage>().texture = webCamTexture;
			// The -1 Y scale flips the preview vertically, and the rotation follows the current
			// device orientation.
			monitor.GetComponent<RectTransform>().localScale = new Vector3(1.0f, -1.0f, 1.0f);
			monitor.GetComponent<RectTransform>().rotation = FinderRortation(Input.deviceOrientation);
			DebugWindow.Logging.Debug("Camera Texture has been created.");
			webCamTexture.Play();
			DebugWindow.Logging.Debug("Camera has been started.");
		}

		private void SuspendCamera()
		{
			// Camera Device が使用不可能
			if(!cameraIsAllowed)
			{
				return;
			}

			useCamera = false;
			DeviceCameraSwitch(false);
		}

		/// <summary>
		/// Restarts the camera texture and shows the preview; passing false keeps decoding off
		/// until something else sets useCamera, such as the read-failed dialog's OK.
		/// </summary>
		private void ResumeCamera(bool immediately)
		{
			// Camera Device が使用不可能
			if(!cameraIsAllowed)
			{
				return;
			}

			webCamTexture?.Stop();
			webCamTexture?.Play();
			useCamera = immediately;
			DeviceCameraSwitch(true);
		}

		/// <summary>
		/// Returns early without camera permission, so in that case the texture is neither stopped
		/// nor destroyed.
		/// </summary>
		private void RemoveCamera()
		{
			// Camera Device が使用不可能
			if(!cameraIsAllowed)
			{
				return;
			}

			useCamera = false;
			webCamTexture?.Stop();
			Destroy(webCamTexture);
			webCamTexture = null;
			monitor.GetComponent<RawImage>().texture = null;
			DeviceCameraSwitch(false);
		}

		/// <summary>
		/// The preview and the frame image are shown alternately, never both at once.
		/// </summary>
		private void DeviceCameraSwitch(bool mode)
		{
			monitor.SetActive(mode);
			frame.SetActive(!mode);
		}

		/// <summary>
		/// LandscapeRight turns the preview 180 degrees about Z; every other orientation leaves it
		/// unrotated.
		/// </summary>
		private Quaternion FinderRortation(DeviceOrientation current)
		{
			Quaternion offset = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
			if(current == DeviceOrientation.LandscapeLeft)
			{
				offset = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
			}
			else if(current == DeviceOrientation.LandscapeRight)
			{
				offset = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
			}
			return offset;
		}

		/// <summary>
		/// When an image is available it is shrunk to at most 256x256, decoded plainly and then
		/// with the harder options, and handled like a camera read or a failed read.
		/// </summary>
		public void OnImageSelected(string message)
		{
			Texture2D image = null;

			if(image != null)
			{
				Texture2D resized = ResizeTexture(image, this.MaxWidth, this.MaxHeight);
				Result result = Read(resized.GetPixels32(), resized.width, resized.height);
				if(result == null)
				{
					result = ReadWithOptions(resized.GetPixels32(), resized.width, resized.height);
				}

				if(result != null)
				{
					DebugWindow.Logging.Debug("Result : " + result.Text);
					DisplayReadResult(result);
					SuspendCamera();
					StartGetProperty(result.Text, true);
				}
				else
				{
					ShowReadFailedDialog();
				}

				Destroy(resized);
				resized = null;
			}
			else
			{
				// With no image and the screen still in the camera preset, scanning resumes at
				// once.
				if(currentWindowState.Equals(WindowStateCamera))
				{
					ResumeCamera(true);
				}
			}
			DebugWindow.Logging.Debug("OnImageSelected End.");
		}

		/// <summary>
		/// Without a network it only shows the disconnected dialog; otherwise it clears the
		/// previous property and requests the one named by token, passing the confirm flag on.
		/// </summary>
		public void StartGetProperty(string token, bool confirmDownload)
		{
			if(!NetworkCondition.IsAvailable())
			{
				CreateNotificationDialog(NETWORK_DISCONNECTED, QRCodeReader.DialogIdentity.NetworkDisconnected);
				return;
			}

			property.Clear();
			property.Get
			(
				new ContentProperty.OnPostStarted(this.OnPostStarted),
				new ContentProperty.OnPostCanceled(this.OnPostCanceled),
				new ContentProperty.OnDataReceived(this.OnPostRespReceived),
				new ContentProperty.OnFailed(this.OnPostFailed),
				token,
				confirmDownload
			);
		}

		public void StartGetPropertyAndData(string token)
		{
			statusMessage.text = READ_QRCODE;
			loadingWindow.StartGetProperty(token);
		}

		public void ClearPropertyAndData()
		{
			downloader.GetComponent<DownloadWindow>().CancelDownload();
		}

		/// <summary>
		/// Returns false after showing the disconnected dialog when offline, so callers can keep
		/// the current screen unchanged.
		/// </summary>
		private bool StartDownload()
		{
			if(!NetworkCondition.IsAvailable())
			{
				CreateNotificationDialog(NETWORK_DISCONNECTED, QRCodeReader.DialogIdentity.NetworkDisconnected);
				return false;
			}

			ScreenBuilder(WindowStateDownload);

			downloader.GetComponent<DownloadWindow>().Open
			(
				this.OnDownloadStarted,
				this.OnDownloadCanceled,
				this.OnDownloadCompleted,
				this.OnSaveCompleted,
				this.OnDownloadFailed,
				property.json?.url
			);
			return true;
		}

		/// <summary>
		/// When offline the preset is set directly without rebuilding the screen, so the dialog's
		/// OK terminates the reader as for a demo download.
		/// </summary>
		private bool StartDemoDownload()
		{
			if(!NetworkCondition.IsAvailable())
			{
				CreateNotificationDialog(NETWORK_DISCONNECTED, QRCodeReader.DialogIdentity.NetworkDisconnected);
				currentWindowState = WindowStateDemoDownload;
				return false;
			}

			ScreenBuilder(WindowStateDemoDownload);

			downloader.GetComponent<DownloadWindow>().Open
			(
				this.OnDownloadStarted,
				this.OnDemoDownloadCanceled,
				this.OnDownloadCompleted,
				this.OnSaveCompleted,
				this.OnDownloadFailed,
				this.token
			);
			return true;
		}

		/// <summary>
		/// ScreenBuilder runs before the new QR texture exists, so the image it assigns is then
		/// replaced by the freshly written one.
		/// </summary>
		private void DisplayReadResult(Result result)
		{
			ScreenBuilder(WindowStateQR);
			this.token = result.Text;
			qrcode.GetComponent<RawImage>().texture = CreateQRCode(token, this.MaxWidth, this.MaxHeight);
			statusMessage.text = READ_QRCODE;
			QualityManager.TextureQualityUp();
		}

		/// <summary>
		/// Fits the image inside maxwidth by maxheight keeping its ratio: 1024x512 into 256x256
		/// becomes 256x128, and 512x1024 becomes 128x256.
		/// </summary>
		private static Texture2D ResizeTexture(Texture2D src_image, int maxwidth, int maxheight)
		{
			DebugWindow.Logging.Debug("ResizeTexture Start.");
			DebugWindow.Logging.Debug("Original Width : " + src_image.width.ToString());
			DebugWindow.Logging.Debug("Original Height : " + src_image.height.ToString());
			Texture2D fetch_image = src_image;

			float aspect_ratio = 1.0f * src_image.width / src_image.height;
			int set_width = maxwidth;
			int set_height = maxheight;
			bool do_resizing = false;

			// Comparing cross products picks the side that limits the fit without dividing by the
			// height.
			if(src_image.width * maxheight > src_image.height * maxwidth)
			{
				set_height = Mathf.FloorToInt(set_width / aspect_ratio);
				do_resizing = src_image.width > maxwidth;
			}
			else
			{
				set_width = Mathf.FloorToInt(set_height * aspect_ratio);
				do_resizing = src_image.height > set_height;
			}

			if(do_resizing)
			{
				// Re-encodes the source to PNG and loads it into a new texture, blits that into a
				// render texture of the target size, and reads the pixels back.
				Texture2D temp_texture = new Texture2D(4, 4);
				temp_texture.LoadImage(src_image.EncodeToPNG());

				RenderTexture render_texture = new RenderTexture(set_width, set_height, 0);
				render_texture.enableRandomWrite = true;
				render_texture.Create();

				Graphics.Blit(temp_texture, render_texture);

				temp_texture.Reinitialize(render_texture.width, render_texture.height);
				temp_texture.Apply();
				RenderTexture.active = render_texture;
				temp_texture.ReadPixels(new Rect(0, 0, temp_texture.width, temp_texture.height), 0, 0);
				temp_texture.Apply();
				RenderTexture.active = null;

				DestroyImmediate(render_texture);
				render_texture = null;
				DebugWindow.Logging.Debug("ResizeTexture End with Resizing.");
				return temp_texture;
			}
			DebugWindow.Logging.Debug("ResizeTexture End.");
			// No resize was needed, for example 200x100 with 256x256 bounds, so the source texture
			// itself is returned.
			return fetch_image;
		}

		public void OnImageSaved(string message)
		{
			if(message.Equals("saved"))
			{
				CreateNotificationDialog(QRCODE_SAVED, QRCodeReader.DialogIdentity.QRCodeSaveSucceeded);
			}
			else
			{
				CreateNotificationDialog(QRCODE_SAVE_FAILED, QRCodeReader.DialogIdentity.QRCodeSaveFailed);
				DebugWindow.Logging.Error(message);
			}
		}

		/// <summary>
		/// Re-enables scanning only while the camera preview is visible.
		/// </summary>
		public void OnImageSavedWithoutMessage(string message)
		{
			if(monitor.activeSelf)
			{
				useCamera = true;
			}
		}

		/// <summary>
		/// Handles the answer only for the permission recorded in waitPermission; the answer string
		/// must be exactly "granted" to enable the camera or the gallery write.
		/// </summary>
		public void OnPermissionGranted(string result)
		{
			DebugWindow.Logging.Debug("OnPermissionGranted has been called.");

			if(this.waitPermission == null)
			{
				return;
			}

			DebugWindow.Logging.Debug("OnPermissionGranted : " + result);
			if(this.waitPermission.Equals(RuntimePermission.PERMISSION_CAMERA))
			{
				ScreenBuilder(WindowStateCamera);
				if(result.Equals("granted"))
				{
					cameraIsAllowed = true;
					CreateCamera();
				}
			}
			else if(this.waitPermission.Equals(RuntimePermission.PERMISSION_WRITE_EXTERNAL_STORAGE))
			{
				DebugWindow.Logging.Debug("Permission : RuntimePermission.PERMISSION_WRITE_EXTERNAL_STORAGE");
				if(result.Equals("granted"))
				{
					// Joins name and suffix with no space, so "A" and "B" give "AB.png".
					string filename = property.json.name + property.json.name_suffix + ".png";
					DebugWindow.Logging.Debug("START ImageWriter.WriteImageToGarelly.");
					ImageWriter.WriteImageToGarelly
					(
						qrcodeCache,
						HierarchyUtil.GetHierarchyPath(this.transform),
						"OnImageSavedWithoutMessage",
						filename,
						ImageType.QR_CODE
					);
					DebugWindow.Logging.Debug("END ImageWriter.WriteImageToGarelly.");
				}
			}
			else
			{
				DebugWindow.Logging.Error("Unexpected call.");
			}

			// Closes the loading screen and clears the pending permission whatever the answer was.
			LoadingScreen.Instance.Close();
			this.waitPermission = null;
		}

#region	Callbacks for UI
		public void OnPhotoButtonClicked()
		{
			SuspendCamera();
			ImagePicker.ImagePickerOpen(HierarchyUtil.GetHierarchyPath(this.transform), "OnImageSelected");
		}

		/// <summary>
		/// The QR panel is cleared only when the download actually started.
		/// </summary>
		public void OnDownloadButtonClicked()
		{
			if(StartDownload())
			{
				qrcode.SetActive(false);
				qrcode.GetComponent<RawImage>().texture = null;
				qrcode.GetComponentInChildren<Text>(true).text = null;
			}
		}

		public void OnSaveButtonClicked()
		{
			DebugWindow.Logging.Debug("OnSaveButtonClicked has been called.");

			// json.fileNameが取得できないので「json.name」を使用しファイル名を生成
			string filename = property.json.name + property.json.name_suffix + ".png";

			throw new NotSupportedException();
		}

		/// <summary>
		/// Cancel depends on the current preset: during a download it cancels it, on a shown code
		/// it goes back to scanning, otherwise it ends the reader and tells the caller.
		/// </summary>
		public void OnCancelButtonClicked()
		{
			if(currentWindowState.Equals(WindowStateDownload))
			{
				downloader.GetComponent<DownloadWindow>().CancelDownload();	// onDownloadを呼ぶDownloaderまで繋がる
				cancelButton.gameObject.SetActive(false);
			}
			else if(currentWindowState.Equals(WindowStateQR))
			{
				ScreenBuilder(WindowStateCamera);
				ResumeCamera(true);
				statusMessage.text = READING_QRCODE;
			}
			else
			{
				DebugWindow.Logging.Debug("QR Code Reader has been canceled.");
				Terminate();
				// Called without a null check, so Setup must have supplied onCanceled before this
				// path is reached.
				onCanceled.Invoke();
			}
		}

		/// <summary>
		/// The pre-download preset hides every button, and the false flag makes the property reply
		/// start the download directly.
		/// </summary>
		public void OnSampleButtonClicked(string url)
		{
			SuspendCamera();
			ScreenBuilder(WindowStatePreDownload);
			StartGetProperty(url, false);
		}
#endregion

		/// <summary>
		/// Decoding stays off after resuming; the read-failed dialog's OK turns it back on while
		/// the preview is visible.
		/// </summary>
		private void ShowReadFailedDialog()
		{
			DebugWindow.Logging.Debug("Failed to Load Image");
			ScreenBuilder(WindowStateCamera);
			ResumeCamera(false);
			CreateNotificationDialog(QRCODE_READ_FAILED, QRCodeReader.DialogIdentity.QRCodeReadFailed);
		}

		/// <summary>
		/// Closes any open dialog first, so at most one dialog exists; the prefab is loaded once
		/// and kept in a static field.
		/// </summary>
		private void CreateNotificationDialog(string message, QRCodeReader.DialogIdentity id)
		{
			CloseDialog();

			if(prefab == null)
			{
				prefab = Resources.Load<GameObject>("Prefabs/CommonDialog");
			}

			dialog = GameObject.Instantiate(prefab);
			dialog.name = DIALOG_NAME;
			CommonDialog dlg = dialog.GetComponent<CommonDialog>();
			dlg.Initialize
			(
				DIALOG_TITLE,
				message,
				CommonDialog.DialogType.Notification,  // ボタン1つ
				(int)id,
				// OKボタン押下時
				new CommonDialog.PositiveAction(OnNotificationPositiveAction),
				null
			);

			dlg.Open();
		}

		private void CreateConfirmationDialog(string message, QRCodeReader.DialogIdentity id)
		{
			CloseDialog();

			if(prefab == null)
			{
				prefab = Resources.Load<GameObject>("Prefabs/CommonDialog");
			}

			dialog = GameObject.Instantiate(prefab);
			dialog.name = DIALOG_NAME;
			CommonDialog dlg = dialog.GetComponent<CommonDialog>();
			dlg.Initialize
			(
				DIALOG_TITLE,
				message,
				CommonDialog.DialogType.Confirmation,	// ボタン2つ
				(int)id,
				// OKボタン押下時
				new CommonDialog.PositiveAction(OnConfirmationPositiveAction),
				// cancelボタン押下時
				new CommonDialog.NegativeAction(OnConfirmationNegativeAction)
			);

			dlg.Open();
		}

		/// <summary>
		/// The id given to the dialog comes back here and is cast back to the enum to choose what
		/// OK does.
		/// </summary>
		public void OnNotificationPositiveAction(int id)
		{
			QRCodeReader.DialogIdentity event_id = (QRCodeReader.DialogIdentity)id;
			switch(event_id)
			{
			case QRCodeReader.DialogIdentity.QRCodeReadFailed:
			case QRCodeReader.DialogIdentity.QRCodeSaveSucceeded:
			case QRCodeReader.DialogIdentity.QRCodeSaveFailed:
				// Read and save outcomes only resume decoding, and only while the camera preview
				// is shown.
				if(monitor.activeSelf)
				{
					useCamera = true;
				}
				break;
			case QRCodeReader.DialogIdentity.NetworkDisconnected:
			case QRCodeReader.DialogIdentity.DownloadCanceled:
			case QRCodeReader.DialogIdentity.DownloadFailed:
				// Network and download failures end the reader in the demo preset; otherwise the
				// download window closes and scanning restarts.
				if(currentWindowState.Equals(WindowStateDemoDownload))
				{
					Terminate();
					onCanceled.Invoke();
				}
				else
				{
					downloader.GetComponent<DownloadWindow>().Close();
					ScreenBuilder(WindowStateCamera);
					ResumeCamera(true);
					statusMessage.text = READING_QRCODE;
				}
				break;
			default:
				break;
			}
			CloseDialog();
		}

		public void OnConfirmationPositiveAction(int id)
		{
			CloseDialog();
		}

		public void OnConfirmationNegativeAction(int id)
		{
			CloseDialog();
		}

		/// <summary>
		/// Safe to call when no dialog exists; otherwise the dialog is closed, destroyed and its
		/// reference cleared.
		/// </summary>
		public void CloseDialog()
		{
			if(dialog == null)
			{
				return;
			}

			dialog.GetComponent<CommonDialog>().Close();
			Destroy(dialog);
			dialog = null;
		}
	}
}
}
