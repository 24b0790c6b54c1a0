/*
 * Drives the viewer's whole lifetime as a single component. Awake and Start set up the managers,
 * the license and input. LateStart then takes a data archive from the command line or asks for one
 * through a dialog. Every load goes through LoadSceneDataAsync, which checks the archive's data
 * version, reads the side JSON files and subscribes to an asynchronous scene build whose handlers
 * publish SceneData and raise OnReadySceneData. Clear tears that state down and runs before each
 * new load, so the old token and subscription are released first. Dialogs share one current slot
 * backed by a stack. Low-memory callbacks lower quality, cancel a load or clear the scene, tried
 * in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.UIComponent;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Config;
using Assets.Scripts.Help;
using Assets.Scripts.OptionalController;
using Assets.Scripts.PhotoWall;
using Assets.Scripts.Platform.SystemSettings;
using Assets.Scripts.Platform.Storage;
using Assets.Scripts.Preference;
using Assets.Scripts.QRCode;
using Assets.Scripts.Quality;
using Assets.Scripts.SolarSimulation;
using Assets.Scripts.TateguSimulation;
using Assets.Scripts.Thumbnail;
using Assets.Scripts.TreasureHunt;
using Assets.Scripts.VRMode;
using UniRx;
using UnityEngine;
using System.Threading;
using System.Diagnostics;

namespace Assets.Scripts {
  /// <summary>
  /// One instance owns the loaded scene, its loading subscription and the dialog stack, and reports
  /// scene readiness to others through static events.
  /// </summary>
  public sealed class Main : SingletonMonoBehaviour<Main> {
    /// <summary>
    /// Each value is passed to a CommonDialog as its integer identity. It comes back to the action
    /// handlers, which switch on it to pick the follow-up step.
    /// </summary>
    public enum DialogIdentity {
      LoadSceneData,
      ConfirmReloadSceneData,
      LoadSceneError,
      AppUpdate,
      DataUpdate,
      LowMemory,
      VRActivateError,
      QualityDown,
      Terminate,
      NotSupported
    }

    /// <summary>
    /// Each dialog has a GameObject name and a message held here. Titles that depend on the product
    /// name are properties further down instead.
    /// </summary>
    private static readonly string LOAD_DIALOG_NAME                     = "Load Dialog";
    private static readonly string LOAD_DIALOG_MESAGE = "住宅3Dデータを選んでください。";
    private static readonly string RELOAD_DIALOG_NAME                   = "Reload Dialog";
    private static readonly string RELOAD_DIALOG_MESAGE     = "取得済みの住宅3Dデータがあります。\n再表示しますか？";
    private static readonly string LOAD_SCENE_ERROR_DIALOG_NAME         = "Load Error Dialog";
    private static readonly string LOAD_SCENE_ERROR_DIALOG_MESAGE = "住宅3Dデータを表示できません。";
    private static readonly string APP_UPDATE_DIALOG_NAME               = "App Update Dialog";
    private static readonly string APP_UPDATE_DIALOG_MESAGE = "アプリケーションのバージョンが古いため\n住宅3Dデータを読み込めませんでした。\n最新版へアップデートしてください。";
    private static readonly string DATA_UPDATE_DIALOG_NAME              = "Data Update Dialog";
    private static readonly string DATA_UPDATE_DIALOG_MESAGE = "住宅3Dデータのバージョンが古いため\n読み込めませんでした。\n最新のCADプログラム（A's）で\nデータを作成してください。";
    private static readonly string LOW_MEMORY_DIALOG_NAME               = "Low Memory Dialog";
    private static readonly string LOW_MEMORY_DIALOG_MESAGE = "住宅3Dデータのサイズが制限を\n超えているため表示できません。\nQRコードの提供元にお問い合わせください。";
    private static readonly string VR_ACTIVATE_ERROR_DIALOG_NAME        = "VR Activate Error Dialog";
    private static readonly string VR_ACTIVATE_ERROR_DIALOG_TITLE       = "VRモード起動";
    private static readonly string VR_ACTIVATE_ERROR_DIALOG_MESAGE = "VRモード起動に失敗しました。\nVR機器が正しく接続されているか\n確認してください。";
    private static readonly string QUALITY_DOWN_DIALOG_NAME             = "Quality Down Dialog";
    private static readonly string QUALITY_DOWN_DIALOG_MESAGE = "住宅3Dデータのサイズが制限に近づいたため\nクオリティ設定を変更しました。";
    private static readonly string TERMINATE_DIALOG_NAME                = "Terminate Dialog";
    private static readonly string TERMINATE_DIALOG_MESAGE = "アプリケーションを終了しますか？";
    private static readonly string NOT_SUPPORTED_DIALOG_NAME            = "Not Supported Dialog";
    private static readonly string NOT_SUPPORTED_DIALOG_TITLE           = "警告";
    private static readonly string NOT_SUPPORTED_DIALOG_MESAGE = "この端末はサポートされていません。";

    /// <summary>
    /// Text played by LowMemoryAlert whenever a low-memory callback succeeds in lowering quality.
    /// </summary>
    private static readonly string QUALITY_AUTO_ADJUSTMENT = "●クオリティ自動調整";

    /// <summary>
    /// Seconds during which further OnLowMemory calls are dropped after one has been handled;
    /// Update counts this time.
    /// </summary>
    private static readonly float IGNORE_TIME = 0.5f;

    /// <summary>
    /// Native entry points. Init keeps the init result in licenseCode and treats zero as failure,
    /// and Quit hands the kept value back to the term call.
    /// </summary>
    [DllImport("CustomerMan", EntryPoint = "SV_InitWebLicense")]
    private static extern int SV_InitWebLicense();

    [DllImport("CustomerMan", EntryPoint = "SV_TermWebLicense")]
    private static extern int SV_TermWebLicense(int nInitResult);

    private static int InitWebLicense()
    {
      return SV_InitWebLicense();
    }

    private static int TermWebLicense(int nInitResult)
    {
      return SV_TermWebLicense(nInitResult);
    }

    /// <summary>
    /// Null until the OnNext handler of a load assigns it; Clear disposes it and sets it back to
    /// null.
    /// </summary>
    public SceneData SceneData { get; private set; }
    /// <summary>
    /// Set when a load completes, from the front view camera, and reset to None by Clear.
    /// </summary>
    public HDirection SceneFront { get; private set; }
    // ユーザ説明書から実行するかどうか
    public bool userManualMode { get; private set; }

    /// <summary>
    /// Raised once per load before the scene build starts. The argument can be null, since the plan
    /// is passed through a null-conditional call.
    /// </summary>
    public static event Action<JsonPlanData> OnLoadedPlanData;

    /// <summary>
    /// Error and notice dialog titles fall back to the product name; the welcome titles below
    /// append a greeting to it.
    /// </summary>
    private static string DefaultTitle {
      get {
        return Application.productName;
      }
    }

    private static string LOAD_DIALOG_TITLE {
      get {
        return Application.productName + "へ ようこそ";
      }
    }
    private static string RELOAD_DIALOG_TITLE {
      get {
        return Application.productName + "へ ようこそ";
      }
    }
    private static string LOAD_SCENE_ERROR_DIALOG_TITLE {
      get {
        return DefaultTitle;
      }
    }
    private static string APP_UPDATE_DIALOG_TITLE {
      get {
        return DefaultTitle;
      }
    }
    private static string DATA_UPDATE_DIALOG_TITLE {
      get {
        return DefaultTitle;
      }
    }
    private static string LOW_MEMORY_DIALOG_TITLE {
      get {
        return DefaultTitle;
      }
    }
    private static string QUALITY_DOWN_DIALOG_TITLE {
      get {
        return DefaultTitle;
      }
    }
    private static string TERMINATE_DIALOG_TITLE {
      get {
        return DefaultTitle;
      }
    }

    // 他のコンポーネントから参照する値よりこちらを優先したものはこの中に定義する

    public ApplicationPreferences appPrefs { get; private set; }
    /// <summary>
    /// True only between a successful load completion and the next Clear. ShowObject,
    /// IsSceneDataLoading and the quality-down notice check it.
    /// </summary>
    public bool IsReadySceneData { get; private set; }
    /// <summary>
    /// Handed to UserInputController in Start as its input target.
    /// </summary>
    private readonly MainCameraUserInput mainCameraUserInput = new MainCameraUserInput();

    /// <summary>
    /// Activated while Init runs its startup checks, and hidden only once the license call has
    /// returned nonzero.
    /// </summary>
    public GameObject Cover;
    [SerializeField]
    GameObject Player;

    /// <summary>
    /// Subscription of the scene build. It is set by LoadSceneDataAsync and nulled when Clear
    /// disposes it, which IsSceneDataLoading relies on.
    /// </summary>
    private IDisposable loadDisposable;
    /// <summary>
    /// Replaced on each load and cancelled by Clear and by the low-memory handlers. The scene build
    /// and the colour registration observe its token.
    /// </summary>
    private CancellationTokenSource tokenSource;

    public static event Action<bool> OnReadySceneData;

    /// <summary>
    /// Dialog prefab loaded from Resources on first use and shared by all later dialogs.
    /// </summary>
    private static GameObject prefab;
    /// <summary>
    /// Current top dialog. Earlier ones wait in reservedDialog and come back when this one is
    /// closed.
    /// </summary>
    private GameObject dialog;
    /// <summary>
    /// Set when a low-memory callback cancels a running load, so the completion handler shows the
    /// low-memory notice instead of the generic error.
    /// </summary>
    private bool IsLowMemory;
    /// <summary>
    /// Dialogs covered by a newer one, with the most recent on top.
    /// </summary>
    Stack<GameObject> reservedDialog = new Stack<GameObject>();
    /// <summary>
    /// Nonzero while the license is held. Quit(false) terminates it and zeroes it, so a later call
    /// such as the one from OnDestroy does not terminate it again.
    /// </summary>
    private int licenseCode;

    // Check if opened ConfirmationDialog(Quit) before Destroy app
    private bool isTerminateDialogOpening;

    // Whether to ignore low memory.
    private bool isIgnore = false;
    // Time since the start of processing to be ignored.
    private float timeElapsed = 0f;

    /// <summary>
    /// Runs the startup checks in order: a duplicate process logs an error and calls Quit(false), a
    /// zero license result quits with the cover still shown, and only after both does the update
    /// check start. GetUpperBound(0) &gt; 0 means the list of processes with this name has at least
    /// two entries, this one included.
    /// </summary>
    private void Init()
    {
      Cover.SetActive(true);

      // 2重起動チェック
      if (System.Diagnostics.Process.GetProcessesByName(
            System.Diagnostics.Process.GetCurrentProcess().ProcessName  // exeの名前を指定します。
            ).GetUpperBound(0) > 0)
      {
        DebugWindow.Logging.Error("同じアプリがすでに起動しています。");
        Quit(false);
      }

      licenseCode = InitWebLicense();
      if ( licenseCode == 0 )
      {
        Application.Quit();
        return;
      }
      Cover.SetActive(false);

      SingletonMonoBehaviour<UpdateManager>.Instance.CheckUpdate();
    }

    /// <summary>
    /// With confirm, only the termination dialog opens and its buttons decide what happens. Without
    /// it, the license is released once and the application quits.
    /// </summary>
    public void Quit(bool confirm)
    {
      if (confirm)
      {
        CreateTerminateDialog();
      }
      else
      {
        if ( licenseCode != 0 )
        {
          TermWebLicense(licenseCode);
          licenseCode = 0;
        }
        Application.Quit();
      }
    }

    /// <summary>
    /// Runs before Start, so the mode managers and appPrefs exist by the time Init and later loads
    /// use them. appPrefs supplies the version limit that hasCompatibility reads.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();
      Application.targetFrameRate = 90;

      XRLib.StopXR();

      MaterialModeManager.CreateInstance();
      DanmenModeManager.CreateInstance();
      SceneLightManager.CreateInstance();
      ToolShowModeManager.CreateInstance();

      var preferenceResourcePath =
          ApplicationPreferences.GetPreferenceResourcePath();
      // The as cast yields null instead of throwing when the loaded asset is not
      // ApplicationPreferences.
      appPrefs = Resources.Load(preferenceResourcePath)
                 as ApplicationPreferences;

      reservedDialog.Clear();
    }

    /// <summary>
    /// Destroys the serialized Player object when one is assigned; Unity's overloaded null check
    /// also treats an already destroyed object as null.
    /// </summary>
    private void RemoveVRPlayer()
    {
      if (Player != null)
      {
        Destroy(Player);
      }
    }

    /// <summary>
    /// Deep links are handled only while this component is enabled. Each link clears the current
    /// scene and starts a new fetch.
    /// </summary>
    void OnEnable()
    {
      DeepLinkProvider.OnLinkActivated += HandleDeepLink;
    }

    void OnDisable()
    {
      DeepLinkProvider.OnLinkActivated -= HandleDeepLink;
    }

    /// <summary>
    /// Init runs first. Tools then start hidden, and PostLoadSceneData shows them again when a load
    /// path finishes. The choice of data is left to LateStart.
    /// </summary>
    private void Start()
    {
      Init();

      SingletonMonoBehaviour<JoyStickSwitch>.Instance.StatusChange(true);
      SingletonMonoBehaviour<JoyStickSwitch>.Instance.SetShowOnlyToolHideMode(true);

      // 初期設定は非表示のまま。
      // 環境設定を反映するため、LoadSceneData の末尾で表示。
      ToolShowModeManager.Instance.SetToolShowMode(ToolShowMode.Invisible);

      SingletonMonoBehaviour<UserInputController>
          .Instance.Target = mainCameraUserInput;

      StartCoroutine(LateStart());
    }

    /// <summary>
    /// By the end of the first frame every Start in the scene has run. An argument at index 1
    /// (index 0 is the executable) replaces the stored CAD data and is loaded at once. Otherwise
    /// the user is asked to pick a file, or to reload the stored one when it exists.
    /// </summary>
    private IEnumerator LateStart()
    {
      yield return new WaitForEndOfFrame();

      // コマンドライン引数を受け取る
      var args = System.Environment.GetCommandLineArgs();
      if (args != null && 1 < args.Length)
      {
        // CommandLineArgs の取得には Start メソッドが参照
        // できるタイミングになるまで時間がかかる
        DebugWindow.Logging.Debug("CommandLineArgs : " + args[1]);
        DataManager.ReplaceCADData(args[1]);
        OnDataReceived(DataManager.GetCADDataPath());
        // The direct-load path returns here and skips the asset unload below.
        yield break;
      }
      else if (!DataManager.CADDataExists())
      {
        CreateNotificationDialog(
              LOAD_DIALOG_NAME,
              LOAD_DIALOG_TITLE,
              LOAD_DIALOG_MESAGE, DialogIdentity.LoadSceneData);
      }
      else
      {
        CreateConfirmationDialog(
              RELOAD_DIALOG_NAME,
              RELOAD_DIALOG_TITLE,
              RELOAD_DIALOG_MESAGE, DialogIdentity.ConfirmReloadSceneData);
      }

      // One more frame passes before unused assets are released.
      yield return null;

      Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// With a deep link prepared, the link load takes over. With no stored data the help window
    /// opens in user-manual mode. Otherwise the reload confirmation is shown.
    /// </summary>
    public void ReadyToStart()
    {
      // 両リンクでの起動時は、ダイアログを作るスキップ
      if (SingletonMonoBehaviour<DeepLinkProvider>.Instance.IsPrepared)
      {
        return;
      }

      if (!DataManager.CADDataExists())
      {
        userManualMode = true;
        HelpManager.ShowWindow();
      }
      else
      {
        CreateConfirmationDialog(
              RELOAD_DIALOG_NAME,
              RELOAD_DIALOG_TITLE,
              RELOAD_DIALOG_MESAGE, DialogIdentity.ConfirmReloadSceneData);
      }
    }

    private void HandleDeepLink(string url)
    {
      LoadSceneImmediate(url);
    }

    /// <summary>
    /// Closes only the top dialog and clears the scene before the QR reader fetches data for the
    /// URL; nothing is fetched when the reader singleton is absent.
    /// </summary>
    public void LoadSceneImmediate(string url)
    {
      CloseDialog();
      Clear();

      SingletonMonoBehaviour<QRCodeReaderIF>.Instance?.StartGetPropertyAndData(url);
    }

    /// <summary>
    /// Counts the low-memory ignore window. At 0.016 s per frame the sum passes 0.5 s on the 32nd
    /// frame (0.512), and the flag clears then. Billboards are updated every frame while a scene
    /// exists.
    /// </summary>
    void Update()
    {
      if(isIgnore)
      {
          timeElapsed += Time.deltaTime;
          if(timeElapsed > IGNORE_TIME) {
              timeElapsed = 0;
              isIgnore = false;
          }
      }
      SceneData?.UpdateBillboardPositions();
    }

    private bool IsLowMemoryIgnored()
    {
      return isIgnore;
    }

    private void StartLowMemoryIgnore()
    {
      isIgnore = true;
    }

    /// <summary>
    /// Releases the license if no earlier quit did. When licenseCode is already zero, this only
    /// calls Application.Quit.
    /// </summary>
    private void OnDestroy()
    {
      Quit(false);
    }

    /// <summary>
    /// A non-null path clears the current scene first, so Clear cancels the old token before
    /// LoadSceneDataAsync creates a new one. A null path only restores the tool display through
    /// PostLoadSceneData.
    /// </summary>
    public void OnDataReceived(string zipFilePath)
    {
      DebugWindow.Logging.Debug("OnDataReceived has been called.");

      userManualMode = false;

      DebugWindow.Logging.Debug("zipFilePath : " + zipFilePath);

      if (HelpManager.IsWindowShow)
      {
        HelpManager.HideWindow();
      }

      if (zipFilePath != null)
      {
        CloseDialog();
        Clear();
        LoadSceneDataAsync(zipFilePath);
      }
      else
      {
        PostLoadSceneData();
      }
    }

    /// <summary>
    /// Cancel on the load and reload dialogs reopens them, so they cannot be dismissed that way.
    /// For other identities nothing is done here.
    /// </summary>
    public void OnCancel()
    {
      DebugWindow.Logging.Debug("OnCancel was called.");

      // ダイアログが生成されていない場合は
      // コールバック処理を行わない。
      if (dialog == null)
      {
        return;
      }

      if (dialog.GetComponent<CommonDialog>().identity ==
          (int) DialogIdentity.LoadSceneData ||
          dialog.GetComponent<CommonDialog>().identity ==
          (int) DialogIdentity.ConfirmReloadSceneData)
      {
        DebugWindow.Logging.Debug("Reopen Dialog.");
        // キャンセルによるダイアログクローズを防ぐためにリオープンする
        dialog.GetComponent<CommonDialog>().Reopen();
      }
    }

    /// <summary>
    /// Tries the mildest step first: lower the quality if QualityManager still can. Failing that,
    /// it cancels a running load and sets IsLowMemory so completion shows the low-memory notice.
    /// Otherwise it drops the loaded scene behind the low-memory notice.
    /// </summary>
    public void OnLowMemory()
    {
      DebugWindow.Logging.Warning("Low Memory Warning Received");

      if (IsLowMemoryIgnored())
      {
        return;
      }

      // The ignore window starts before any handling, so a burst of calls within 0.5 s causes a
      // single step.
      StartLowMemoryIgnore();

      if (QualityManager.QualityDown())
      {
        DebugWindow.Logging.Debug("Quality Down");

        if (IsReadySceneData &&
            SingletonMonoBehaviour<ConfigWindow>.Instance.IsOpened())
        {
          // The quality-down notice appears only over an open settings window on a ready scene,
          // while the alert plays in every quality-down case.
          CreateQualityDownDialog();
        }

        SingletonMonoBehaviour<LowMemoryAlert>.Instance.Play(
              QUALITY_AUTO_ADJUSTMENT);
      }
      else if (IsSceneDataLoading())
      {
        DebugWindow.Logging.Debug("Cancel Loading");

        IsLowMemory = true;
        tokenSource.Cancel();
      }
      else
      {
        DebugWindow.Logging.Debug("Clear Data");

        CreateLowMemoryDialog();
        // The notice is created before Clear; Clear does not touch dialogs, so the notice stays
        // up.
        Clear();
      }
    }


    /// <summary>
    /// Levels arrive as strings and are compared as text, so "5" matches but "05" or " 5" does not.
    /// </summary>
    const string TRIM_MEMORY_RUNNING_MODERATE = "5";
    const string TRIM_MEMORY_RUNNING_LOW      = "10";
    const string TRIM_MEMORY_RUNNING_CRITICAL = "15";

    /// <summary>
    /// Moderate and low levels get the same three steps as OnLowMemory, but without the ignore
    /// window. The critical level skips the quality step and goes straight to cancelling or
    /// clearing. Any other level is only logged.
    /// </summary>
    public void OnTrimMemory(string level)
    {
      DebugWindow.Logging.Warning("Low Memory Warning Received");

      if (level == TRIM_MEMORY_RUNNING_MODERATE ||
          level == TRIM_MEMORY_RUNNING_LOW)
      {
        DebugWindow.Logging.Warning(
                          "Received TRIM_MEMORY_RUNNING_MODERATE");

        if (QualityManager.QualityDown())
        {
          DebugWindow.Logging.Debug("Quality Down");

          if (IsReadySceneData &&
              SingletonMonoBehaviour<ConfigWindow>.Instance.IsOpened())
          {
            CreateQualityDownDialog();
          }

          SingletonMonoBehaviour<LowMemoryAlert>.Instance.Play(
                QUALITY_AUTO_ADJUSTMENT);
        }
        else if (IsSceneDataLoading())
        {
          DebugWindow.Logging.Debug("Cancel Loading");

          IsLowMemory = true;
          tokenSource.Cancel();
        }
        else
        {
          DebugWindow.Logging.Debug("Clear Data");

          CreateLowMemoryDialog();
          Clear();
        }
      }
      else if (level == TRIM_MEMORY_RUNNING_CRITICAL)
      {
        DebugWindow.Logging.Warning(
                          "Received TRIM_MEMORY_RUNNING_CRITICAL");

        if (IsSceneDataLoading())
        {
          DebugWindow.Logging.Debug("Cancel Loading");

          IsLowMemory = true;
          tokenSource.Cancel();
        }
        else
        {
          DebugWindow.Logging.Debug("Clear Data");

          CreateLowMemoryDialog();
          Clear();
        }
      }
      else
      {
        DebugWindow.Logging.Warning("Unsupported Level : " + level);
      }
    }

    /// <summary>
    /// Only a failed activation produces anything, as a notification dialog.
    /// </summary>
    public void OnVRActivateResult(bool result)
    {
      if (!result)
      {
        CreateNotificationDialog(
              VR_ACTIVATE_ERROR_DIALOG_NAME,
              VR_ACTIVATE_ERROR_DIALOG_TITLE,
              VR_ACTIVATE_ERROR_DIALOG_MESAGE,
              DialogIdentity.VRActivateError);
      }
    }

    /// <summary>
    /// Releases everything tied to the current scene and returns the mode managers to their
    /// defaults. The token is cancelled first, so work observing it stops before the subscription
    /// is disposed. Listeners get OnReadySceneData(false) on every call, even when nothing was
    /// loaded.
    /// </summary>
    public void Clear()
    {
      tokenSource?.Cancel();

      IsReadySceneData = false;
      DebugWindow.Logging.Debug("Call OnReadySceneData.");
      OnReadySceneData?.Invoke(false);

      loadDisposable?.Dispose();
      loadDisposable = null;

      SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance?.Clear();

      SceneData?.Dispose();
      SceneData = null;
      SceneFront = HDirection.None;

      // components.json の再読込の際、
      // components.items[].ColorFlag が重複登録されるのを防ぐため。
      TextureDB.Reset();

      MaterialModeManager.Instance.SetMode(MaterialMode.標準, 0);
      DanmenModeManager.Instance.SwitchOff();
      SingletonMonoBehaviour<SolarOperation>.Instance.SwitchOnOff(false);
      SingletonMonoBehaviour<ColorCoordinate>.Instance.SwitchOnOff(false);
      SingletonMonoBehaviour<ColorCoordinate>.Instance.ClearColorCoordinateInfo();
      SingletonMonoBehaviour<ColorCoordinate>.Instance.HideColorCoordinate();
      SingletonMonoBehaviour<ColorChange>.Instance.SwitchOnOff(false);
      SingletonMonoBehaviour<ColorChange>.Instance.ClearColoChangeInfo();
      SingletonMonoBehaviour<ColorChange>.Instance.HideColorChange();
      SingletonMonoBehaviour<ActionFactory>.Instance.Clear();
      SingletonMonoBehaviour<PhotoWallOperation>.Instance?.SwitchOnOff(false);

      // Unused assets are unloaded first. The two collections run with finalizers in between, so
      // objects released by finalizers are reclaimed in the second pass.
      Resources.UnloadUnusedAssets();

      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();
    }

    /// <summary>
    /// True from the moment LoadSceneDataAsync subscribes until completion marks the scene ready or
    /// Clear disposes the subscription.
    /// </summary>
    public bool IsSceneDataLoading()
    {
      return (loadDisposable != null) && (!IsReadySceneData);
    }

    /// <summary>
    /// Reads app.json first. When the version check fails it stops before any loading screen,
    /// because hasCompatibility has already opened the matching dialog. The base-field preference,
    /// plan data and treasure data are then read synchronously. The scene is built by a coroutine
    /// wrapped in an observable, whose handlers publish the scene, report errors and finish
    /// registration.
    /// </summary>
    private void LoadSceneDataAsync(string zipFilePath)
    {
      DebugWindow.Logging.Debug("File Path : " + zipFilePath);

      // Reset per load so a flag left by an earlier cancelled load cannot turn this load's outcome
      // into a low-memory notice.
      IsLowMemory = false;

      // クオリティ自動調整に起因する初期化処理
      QualityManager.Initialize();

      ToolShowModeManager.Instance
        .SetToolShowMode(ToolShowMode.Invisible);

      // A fresh source for each load; both callers run Clear first, which cancels the previous
      // one.
      tokenSource = new CancellationTokenSource();

      // app.json を先に解凍し、JSON データのバージョンを確認する
      JsonApp appData = null;

      try
      {
        // A null result becomes a JsonApp with data_version 1.0.0, which then goes through the
        // same version check.
        appData = AccessData.FromJsonZipFile<JsonApp>(
            zipFilePath,
            JsonManager.InAppResourceFileName) ?? new JsonApp { data_version = "1.0.0" };
        var dataVersion = appData.data_version;

        DebugWindow.Logging.Debug("[App] product_version: "
            + appData.product_version);

        // An exception here, such as int.Parse on a non-numeric version part inside
        // hasCompatibility, lands in the catch below and shows the load error.
        if (!hasCompatibility(dataVersion))
          return;
      }
      catch (Exception e)
      {
        DebugWindow.Logging.Error(
              "Error occurred during prepareing Scene Data.");
        DebugWindow.Logging.Error(e.ToString());

        CreateLoadSceneErrorDialog();
        Clear();
        return;
      }

      // preference.json にて baseField を読み込む
      LoadBaseFieldSetting(zipFilePath);

      // 住棟位置情報を読み込む
      var planData = AccessData.FromJsonZipFile<JsonPlanData>(
          zipFilePath, JsonManager.InPlanResourceFileName)
          ?.UpdateData(appData.DataVersionTyped);
      // Subscribers get the plan before the build starts. The same plan later goes to
      // CurrentSelfPosition and to the treasure registry.
      OnLoadedPlanData?.Invoke(planData);

      // お宝発見であれば、お宝データを読み込み、定義登録
      if (SingletonMonoBehaviour<TreasureHunt.TreasureHuntCommonData>
          .Instance != null)
      {
        // Treasure data is read only when a TreasureHuntCommonData instance exists.
        JsonTreasureHuntData treasureInfo =
            TreasureHuntDataLoader.LoadJson(zipFilePath);
        Assets.Scripts.Core.Utils.SingletonMonoBehaviour<TreasureHunt
          .TreasureHuntCommonData>.Instance.RegisterData(
                treasureInfo, planData);
      }

      // OnNext closes this screen on success, and PostLoadSceneData in Finally closes it in every
      // case.
      SingletonMonoBehaviour<LoadingScreen>.Instance.Open(
          "住宅3Dデータ作成中...");

      // FromCoroutine passes the observer to the coroutine, which pushes the built SceneData.
      // AddTo ties the subscription to this GameObject, so destroying the object disposes it.
      loadDisposable = Observable.FromCoroutine<SceneData>(observer => AccessData.FromJsonMultiZipFileAsync(observer, tokenSource.Token, zipFilePath))
        .Finally(() =>
         {
           // Runs after completion or error, so the tools are shown again and memory is collected
           // whatever the result was.
           DebugWindow.Logging.Debug("Finally has been called.");

           PostLoadSceneData();

           GC.Collect();
           GC.WaitForPendingFinalizers();
           GC.Collect();
         })
        .Subscribe(
          (data) =>
          {
            // Stores the scene and fits a debug bounding box when one exists. Then it registers
            // the plan position, loads the view cameras from the archive and moves the main camera
            // to the start view.
            DebugWindow.Logging.Debug("OnNext has been called.");

            SingletonMonoBehaviour<LoadingScreen>.Instance.Close();

            try
            {
              SceneData = data;

              RangeFloat3    bounds = SceneData.GetBoundingBox();
              GameObject boundingBox =
                  GameObject.Find("Bounding Box (debug)");
              if (boundingBox != null)
              {
                boundingBox.transform.localScale = bounds.Scale;
                boundingBox.transform.position   = bounds.Center;
              }

              CurrentSelfPosition.Register(planData);

              // Thumbnail.CS が産生するファイルを事前に読み込み
              SingletonMonoBehaviour<As3DViewerThumbnailComposer>
                  .Instance.LoadFromZipFile(
                      zipFilePath,
                      JsonManager.InViewResourceFileName,
                      appData.DataVersionTyped);
              JsonCamera startViewCamera =
                  SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance
                  .GetStartViewCamera();

              SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance
                  .MoveMainCamera(startViewCamera, false);

              SingletonMonoBehaviour<MessagePopup>.Instance.PlayLong(
                  CurrentSelfPosition.ownerName);
            }
            catch (Exception e)
            {
              DebugWindow.Logging.Error(
                    "Error occurred during prepareing Scene Data.");
              DebugWindow.Logging.Error(e.ToString());

              // A failure here only cancels the token, since nothing is raised into the stream;
              // the completion handler decides the outcome.
              tokenSource.Cancel();
            }
          },
          (ex) =>
          {
            // Errors from the coroutine show the load error and clear the scene, and the Clear
            // also disposes this subscription.
            DebugWindow.Logging.Error(
                  "Exception occurred during prepareing Scene Data.");
            DebugWindow.Logging.Error(ex.ToString());

            CreateLoadSceneErrorDialog();
            Clear();
          },
          () =>
           {
              // A ready scene gets colour coordinates, thumbnail, front direction and solar region
              // registered before it is marked ready. Otherwise the checks report, in order, a
              // low-memory cancel, a plain cancel or an unexplained failure.
              try
              {
                if (SceneData != null && SceneData.IsReadyGameObjects)
                {
                  DebugWindow.Logging.Debug(
                        "Scene Data has been ready.");

                  JsonCoordinates carColorInfo =
                      AccessData.FromJsonZipFile<JsonCoordinates>(
                          zipFilePath, JsonManager.InCoordinateFileName);
                  // A missing coordinate file and an empty coordinate list both hide the
                  // coordinate UI with the same warning.
                  if (carColorInfo != null)
                  {
                    if (carColorInfo.coordinates.Count > 0)
                    {
                      foreach (var coordinate in
                              carColorInfo.coordinates)
                      {
                        foreach (var coloerTable in
                                coordinate.buzai_color_table)
                        {
                          foreach (var uvinfo in
                                  coloerTable.target_codes)
                          {
                            // Each UV entry is normalized on its own, so one bad entry only logs a
                            // warning and leaves the others usable.
                            try
                            {
                              uvinfo.Normalize();
                            }
                            catch (Exception e)
                            {
                              // UVMap の情報が正しくない場合、
                              // Normalize で例外が発生する。
                              DebugWindow.Logging.Warning(
                                    "色彩シミュレーション #ZZ正規化に失敗。"
                              + "影響: " + uvinfo.code );
                              DebugWindow.Logging.Warning(e.ToString());
                            }
                          }
                        }
                      }

                      // Version 2 goes through the Naigai registration and any other version
                      // through the plain one. Both read textures from the same archive and
                      // observe the load token.
                      if (carColorInfo.version == 2)  // 内外
                        SingletonMonoBehaviour
                          <ColorCoordinate>.Instance
                          .RegisterColorCoordinate_Naigai(
                              SceneData, carColorInfo,
                              new ZipFileTexture2DLoader(zipFilePath), tokenSource.Token);

                      else
                        SingletonMonoBehaviour
                          <ColorCoordinate>.Instance
                          .RegisterColorCoordinate(
                              SceneData, carColorInfo,
                              new ZipFileTexture2DLoader(zipFilePath), tokenSource.Token);
                    }
                    else
                    {
                      SingletonMonoBehaviour<ColorCoordinate>.
                  Instance.HideColorCoordinate();
                      DebugWindow.Logging.Warning(
                            "There is no color coordinate data.");
                    }
                  }
                  else
                  {
                    SingletonMonoBehaviour<ColorCoordinate>.
                Instance.HideColorCoordinate();
                    DebugWindow.Logging.Warning(
                          "There is no color coordinate data.");
                  }

                  SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.GenerateThumbnail();

                  // If there is no front camera, the scene front falls back to east (Right, +X).
                  SceneFront = SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance
                    ?.GetFrontViewCamera()
                    ?.GetEyeVectorR()
                    .ToHDirection() ?? HDirection.Right;

                  // The region read result is passed to the solar simulator as it is, whether or
                  // not the file was found.
                  SolarSimulator.Register(
                    AccessData.FromJsonZipFile<JsonRegion>(
                      zipFilePath,
                      JsonManager.InRegionResourceFileName));

                  // Set only after every registration above, so listeners of
                  // OnReadySceneData(true) see a complete scene.
                  IsReadySceneData = true;

                  OnReadySceneData?.Invoke(true);
                }
                else if (IsLowMemory)
                {
                  DebugWindow.Logging.Warning(
                         "Low Memory occurred during preparing Scene Data.");

                  // Reset before Clear so the flag cannot carry over to the next load.
                  IsLowMemory = false;

                  CreateLowMemoryDialog();
                  Clear();
                }
                else if (tokenSource.IsCancellationRequested)
                {
                  // A cancel without low memory, such as the one from a failed OnNext, is only
                  // logged and shows no dialog.
                  DebugWindow.Logging.Warning(
                        "Preparing Scene Data cancelled");
                }
                else
                {
                  // Finishing without a ready scene and without any cancel counts as a load error.
                  DebugWindow.Logging.Error(
                        "Error occurred during preparing Scene Data.");

                  CreateLoadSceneErrorDialog();
                  Clear();
                }
              }
              catch (Exception e)
              {
                DebugWindow.Logging.Error(
                      "Error occurred after Scene Data preparing.");
                DebugWindow.Logging.Error(e.ToString());

                CreateLoadSceneErrorDialog();
                Clear();
              }
           })
        .AddTo(gameObject);
    }

    /// <summary>
    /// Restores the viewer after a load outcome. It resets teleport to the current SceneData, which
    /// may be null, closes the loading screen and shows the tools that were hidden at load start.
    /// </summary>
    private void PostLoadSceneData()
    {
      SingletonMonoBehaviour<TeleportController>.Instance?.Reset(SceneData);

      SingletonMonoBehaviour<LoadingScreen>.Instance.Close();

      // 初期設定は非表示。
      // この場所が最後に非表示にした値を表示に戻す最適な場所。
      ToolShowModeManager.Instance
          .SetToolShowMode(ToolShowMode.Show);

      Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Applies the archive's auto_field preference to BaseField. A missing file leaves BaseField
    /// unchanged, and a read error is only logged, so the load carries on.
    /// </summary>
    private void LoadBaseFieldSetting(string zipFilePath)
    {
      try
      {
        var preference = AccessData.FromJsonZipFile<JsonPreference>(
            zipFilePath,
            JsonManager.InPreferencFileName);

        if (preference == null)
        {
          DebugWindow.Logging.Debug("AutoField setting not found.");
          return;
        }

        DebugWindow.Logging.Debug(
            string.Format("[Preference] AutoField: {0}",
              preference.auto_field));

        SingletonMonoBehaviour<BaseField>.Instance
          .StatusChange(preference.auto_field);
      }
      catch(Exception ex)
      {
        DebugWindow.Logging.Error(ex.ToString());
      }
    }

    /// <summary>
    /// A dialog already showing is pushed, not closed. Example: with the reload confirmation open,
    /// Quit(true) stacks it and shows the termination dialog; cancelling that dialog makes the
    /// reload confirmation current again.
    /// </summary>
    private void CreateConfirmationDialog(string dialogName, string title,
                                                       string message,
                                                       DialogIdentity id)
    {
      if (prefab == null)
      {
        prefab = Resources.Load<GameObject>("Prefabs/CommonDialog");
      }

      if (dialog != null)
      {
        reservedDialog.Push(dialog);
      }

      dialog = Instantiate(prefab);
      dialog.name = dialogName;

      var commonDialog = dialog.GetComponent<CommonDialog>();
      commonDialog.Initialize(title, message,
                              CommonDialog.DialogType.Confirmation,
                              (int) id,
                              OnConfirmationPositiveAction,
                              OnConfirmationNegativeAction);
      commonDialog.Open();
    }

    /// <summary>
    /// Unlike a confirmation, this replaces a quality-down notice in the slot instead of stacking
    /// it, so repeated memory events do not pile notices up; any other dialog is stacked.
    /// </summary>
    private void CreateNotificationDialog(string dialogName,
                                          string title,
                                          string message,
                                          DialogIdentity id)
    {
      if (prefab == null)
      {
        prefab = Resources.Load<GameObject>("Prefabs/CommonDialog");
      }

      if (dialog != null)
      {
        if (dialog.GetComponent<CommonDialog>().identity ==
            (int) DialogIdentity.QualityDown)
        {
          // 通知ダイアログであるならば
          // __進行を妨げない__ので
          // クローズしてインスタンスの強制破棄を行う
          dialog.GetComponent<CommonDialog>().Close();
          Destroy(dialog);
          dialog = null;
        }
        else
        {
          reservedDialog.Push(dialog);
        }
      }

      dialog = Instantiate(prefab);
      dialog.name = dialogName;

      var commonDialog = dialog.GetComponent<CommonDialog>();
      commonDialog.Initialize(title, message,
                              CommonDialog.DialogType.Notification,
                              (int) id, OnNotificationPositiveAction,
                              null);
      commonDialog.Open();
    }

    /// <summary>
    /// Removes one level only. With the reload confirmation under a low-memory notice, one call
    /// destroys the notice and makes the confirmation current again.
    /// </summary>
    private void CloseDialog()
    {
      if (dialog == null)
      {
        return;
      }

      dialog.GetComponent<CommonDialog>().Close();

      Destroy(dialog);

      if (reservedDialog.Count > 0)
      {
        dialog = reservedDialog.Pop();
      }
      else
      {
        dialog = null;
      }
    }

    /// <summary>
    /// Used on confirmed termination so the buttons cannot fire again while the application quits.
    /// </summary>
    private void DisableDialogButtons()
    {
      var comp = dialog?.GetComponent<CommonDialog>();
      if (comp == null) return;
      comp.DisableButtons();
    }

    /// <summary>
    /// Handlers receive the identity given when the dialog was created. Identities not listed just
    /// close the dialog.
    /// </summary>
    public void OnConfirmationPositiveAction(int id)
    {
      switch((DialogIdentity) id)
      {
        // Confirming reload clears the current scene and loads the stored CAD archive.
        case DialogIdentity.ConfirmReloadSceneData:
          CloseDialog();
          Clear();
          LoadSceneDataAsync(DataManager.GetCADDataPath());
          break;
        case DialogIdentity.Terminate:
          DisableDialogButtons();
          Quit(false);
          break;
        default:
          CloseDialog();
          break;
      }
    }

    public void OnConfirmationNegativeAction(int id)
    {
      switch((DialogIdentity) id)
      {
        case DialogIdentity.ConfirmReloadSceneData:
          // The dialog is hidden but stays current while the file picker opens. A later
          // OnDataReceived with a path closes and destroys it.
          dialog?.GetComponent<CommonDialog>().Hide();
          SingletonMonoBehaviour<FileAccessForWin>.Instance
                                          .SelectFileBytes();
          break;
        case DialogIdentity.Terminate:
          // Resetting the flag lets a later Quit(true) open the termination dialog again.
          isTerminateDialogOpening = false;
          CloseDialog();
          break;
        default:
          CloseDialog();
          break;
      }
    }

    public void OnNotificationPositiveAction(int id)
    {
      switch((DialogIdentity) id)
      {
        case DialogIdentity.LoadSceneData:
          // The same hide-and-pick flow as declining a reload.
          dialog?.GetComponent<CommonDialog>().Hide();
          SingletonMonoBehaviour<FileAccessForWin>.Instance
                                          .SelectFileBytes();
          break;
        case DialogIdentity.LoadSceneError:
        case DialogIdentity.AppUpdate:
        case DialogIdentity.DataUpdate:
          // Version-check failures return before the observable exists, so this is where the tools
          // become visible again after them.
          CloseDialog();
          PostLoadSceneData();
          break;
        case DialogIdentity.LowMemory:
          // Acknowledging the low-memory notice clears the scene once more.
          CloseDialog();
          Clear();
          break;
        case DialogIdentity.VRActivateError:
          CloseDialog();
          break;
        case DialogIdentity.QualityDown:
          CloseDialog();
          break;
        case DialogIdentity.NotSupported:
          CloseDialog();
          // Acknowledging an unsupported device quits without asking again.
          Quit(false);
          break;
        default:
          CloseDialog();
          break;
      }
    }

    /// <summary>
    /// Compares the archive's version to appPrefs.LowerCompatibility one part at a time, and opens
    /// the error or app-update dialog itself before returning false. With a limit of 2.1.0: 1.9.9
    /// passes at the major part, 2.3.0 fails at the minor part, 2.1.5 fails at the patch part,
    /// 2.1.0 passes, and 2.1 fails the length check with the load error.
    /// </summary>
    private bool hasCompatibility(string dataVersion)
    {
      if (dataVersion == null) {
        CreateLoadSceneErrorDialog();
        return false;
      };

      string[] appVersion = appPrefs.LowerCompatibility.Split('.');
      string[] sceneVersion = dataVersion.Split('.');

      // Only three-part versions are accepted, and the app limit must split into as many parts.
      if (sceneVersion.Length != 3)
      {
        CreateLoadSceneErrorDialog();
        return false;
      }

      if (appVersion.Length != sceneVersion.Length)
      {
        CreateLoadSceneErrorDialog();
        return false;
      }

      if (int.Parse(appVersion[0]) < int.Parse(sceneVersion[0]))
      {
        CreateAppUpdateDialog();
        return false;
      }

      if (int.Parse(appVersion[0]) > int.Parse(sceneVersion[0]))
        return true;

      if (int.Parse(appVersion[1]) < int.Parse(sceneVersion[1]))
      {
        CreateAppUpdateDialog();
        return false;
      }

      if (int.Parse(appVersion[1]) > int.Parse(sceneVersion[1]))
        return true;

      if (int.Parse(appVersion[2]) < int.Parse(sceneVersion[2]))
      {
        CreateAppUpdateDialog();
        return false;
      }

      return true;
    }

    /// <summary>
    /// This and the other notice wrappers below pair one identity with its name, title and message.
    /// </summary>
    private void CreateLoadSceneErrorDialog()
    {
      CreateNotificationDialog(
            LOAD_SCENE_ERROR_DIALOG_NAME,
            LOAD_SCENE_ERROR_DIALOG_TITLE,
            LOAD_SCENE_ERROR_DIALOG_MESAGE,
            DialogIdentity.LoadSceneError);
    }

    private void CreateAppUpdateDialog()
    {
      CreateNotificationDialog(
            APP_UPDATE_DIALOG_NAME,
            APP_UPDATE_DIALOG_TITLE,
            APP_UPDATE_DIALOG_MESAGE,
            DialogIdentity.AppUpdate);
    }

    private void CreateDataUpdateDialog()
    {
      CreateNotificationDialog(
            DATA_UPDATE_DIALOG_NAME,
            DATA_UPDATE_DIALOG_TITLE,
            DATA_UPDATE_DIALOG_MESAGE,
            DialogIdentity.DataUpdate);
    }

    private void CreateQualityDownDialog()
    {
      CreateNotificationDialog(
          QUALITY_DOWN_DIALOG_NAME,
          QUALITY_DOWN_DIALOG_TITLE,
          QUALITY_DOWN_DIALOG_MESAGE,
          DialogIdentity.QualityDown);
    }

    /// <summary>
    /// The flag blocks a second termination dialog while one is open, and only the cancel button
    /// clears it.
    /// </summary>
    private void CreateTerminateDialog()
    {
      if (isTerminateDialogOpening)
      {
        return;
      }
      isTerminateDialogOpening = true;
      CreateConfirmationDialog(
            TERMINATE_DIALOG_NAME,
            TERMINATE_DIALOG_TITLE,
            TERMINATE_DIALOG_MESAGE,
            DialogIdentity.Terminate);
    }

    private void CreateLowMemoryDialog()
    {
      CreateNotificationDialog(
          LOW_MEMORY_DIALOG_NAME,
          LOW_MEMORY_DIALOG_TITLE,
          LOW_MEMORY_DIALOG_MESAGE,
          DialogIdentity.LowMemory);
    }

    /// <summary>
    /// Shows or hides every component of the loaded scene; before the scene is ready, the call does
    /// nothing.
    /// </summary>
    public void ShowObject(bool mode)
    {
      if (!IsReadySceneData)
      {
        return;
      }

      foreach(Core.StructData.Component component in SceneData.components.items)
      {
        component.Show(mode);
      }
    }
  }
}
