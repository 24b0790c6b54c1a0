namespace InsMan
{
    /// <summary>
    /// プロダクトの機能
    /// </summary>
    public enum ProductShape
    {
        /// <summary>
        /// 不明
        /// </summary>
        Non = 0,
        /// <summary>
        /// 建物autwork
        /// </summary>
        As,
        /// <summary>
        /// 燃費ナビ
        /// </summary>
        Nenpinavi,
        /// <summary>
        /// 見積り書
        /// </summary>
        Flesty,
        /// <summary>
        /// デザイナー
        /// </summary>
        Designer,
        /// <summary>
        /// リフォームソフト
        /// </summary>
        Reform,
        /// <summary>
        /// マイホームパレット
        /// </summary>
        MyHomePalette,

        /// <summary>
        /// IXNERENAsVR
        /// </summary>
        AsVR,

        /// <summary>
        /// VRayServer
        /// </summary>
        VRayServer,

        /// <summary>
        /// AsCloud
        /// </summary>
        AsCloud,

        /// <summary>
        /// IxnerenDriveSuccess
        /// </summary>
        IxnerenDrive,
        /// <summary>
        /// These two members have no explicit value and follow IxnerenDrive in order, so inserting
        /// a member above them shifts their numbers.
        /// </summary>
        madricsuccess,

        /// <summary>
        /// Anything stored or sent as a number depends on this position; new members belong at the
        /// end, before CpuInfo.
        /// </summary>
        smartviewer,

        /// <summary>
        /// CpuInfo
        /// </summary>
        CpuInfo = 100
    }

    /// <summary>
    /// Codes here are fixed by explicit values rather than order, so each one must stay unique and
    /// unchanged; a gap or a reused number changes which product a code means.
    /// </summary>
    public enum WebLiProductShape
    {
        Non = 0,
        /// <summary>
        /// GOLDENRIVER土木
        /// </summary>
        GOLDENRIVER土木 = 1,
        MADRICAD1 = 2,
        MADRICAD1体験版 = 3,
        IxnerenEcoNavi = 4,
        IxnerenEcoNavi体験版 = 5,
        PRESENMAGIC = 6,
        calrinor太陽光パネル配置 = 7,
        calrinor製品 = 8,
        Revo = 9,
        DiffX = 10,
        非住宅モデル建物法申請支援ツール = 11,
        ACSYS = 12,
        ACSYSマルチパース = 13,
        ACSYSLCC = 14,
        非住宅モデル建物法申請支援ツール体験版 = 15,
        /// <summary>
        /// The codes jump from 15 to 100 and continue from there; new entries in either range keep
        /// their neighbours' numbers untouched.
        /// </summary>
        IXNERENAs = 100,
        みつもりフレスティ = 101,
        建もの燃費ナビ = 102,
        ReformSimulation = 103,
        Asデザイナー = 104,
        マイホームパレット = 105,
        IXNERENAs体験版 = 106,
        建もの燃費ナビ体験版 = 107,
        As3DPlayer = 108,
        AsVR = 109,
        物件管理クラウド = 110,
        /// <summary>
        /// IxnerenDriveSuccess
        /// </summary>
        madricsuccess = 111


    }
    /// <summary>
    /// Members after Non are numbered by position, so appending is the only change that keeps
    /// existing values.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// 不明
        /// </summary>
        Non = 0,
        /// <summary>
        /// インストール
        /// </summary>
        Install,
        /// <summary>
        /// アップデート
        /// </summary>
        Update,
        /// <summary>
        /// 修理
        /// </summary>
        Repair,
        /// <summary>
        /// 壁紙5等の設定ファイルの変更を行ts
        /// </summary>
        ConfigChange,
        /// <summary>
        /// アンインストール
        /// </summary>
        Uninstall,
        /// <summary>
        /// PR情報アップデート
        /// </summary>
        AutoUpdate,

        /// <summary>
        /// This is the last member, so it takes the next number after AutoUpdate.
        /// </summary>
        LicenseUpdate
    }
    /// <summary>
    /// Separate from LogType although several names match; their numbers are not guaranteed to line
    /// up, so convert by name, not by cast.
    /// </summary>
    public enum InstallMode
    {
        /// <summary>
        /// 不明
        /// </summary>
        Non = 0,
        /// <summary>
        /// 新規インストール
        /// </summary>
        New,
        /// <summary>
        /// アップデート
        /// </summary>
        Update,
        /// <summary>
        /// 修理
        /// </summary>
        Repair,
        /// <summary>
        /// ライセンスに余りがあるためアップデート
        /// </summary>
        LicenseUpdate
    }

    /// <summary>
    /// There is no Non member, so the default value 0 means Program.
    /// </summary>
    public enum RepairMode
    {
        /// <summary>
        /// プログラムのみ
        /// </summary>
        Program,
        /// <summary>
        /// すべて
        /// </summary>
        All
    }
    /// <summary>
    /// Webラッパー機能
    /// </summary>
    public enum WebAPI
    {
        /// <summary>
        /// プロダクト
        /// </summary>
        App = 0,
        /// <summary>
        /// PC情報
        /// </summary>
        Installation,
        /// <summary>
        /// モジュール
        /// </summary>
        Module,
        /// <summary>
        /// プロダクトとモジュール情報
        /// </summary>
        TreeInfo,
        /// <summary>
        /// インストール時間制限の取得(期限切れの判定)
        /// </summary>
        Update,
        /// <summary>
        /// インストールログDB
        /// </summary>
        Log,
        /// <summary>
        /// ライセンスDB
        /// </summary>
        License,
        /// <summary>
        /// メンテナンス情報
        /// </summary>
        Maintenance,
        /// <summary>
        /// リリースノート情報取得
        /// </summary>
        ReleaseNotes,
        /// <summary>
        /// お知らせ情報取得API
        /// </summary>
        PRInfo,
        /// <summary>
        /// New機能ノート情報取得API
        /// </summary>
        NewFeatureNotes,
        /// <summary>
        /// ACSクラウド 会社登録・自動ログインAPI
        /// </summary>
        AsCloudRegistCompanyInfo,
        /// <summary>
        /// AsCloudアップデートAPI
        /// </summary>
        AsCloudUpdate,
        /// <summary>
        /// AsCloud対応情報API
        /// </summary>
        AsCloudSupportedInfo,
    }

    /// <summary>
    /// インストール現在状態
    /// </summary>
    public enum StepShape
    {
        /// <summary>
        /// 不明
        /// </summary>
        Non = 0,
        /// <summary>
        /// 処理スタート
        /// </summary>
        Start,
        /// <summary>
        /// 抽出 
        /// </summary>
        Extract,
        /// <summary>
        /// 建物オートワーク　ユーザーデータのコピー
        /// </summary>
        AsUserData,
        /// <summary>
        /// 建物オートワーク　ユーザーデータのバックアップ
        /// </summary>
        AsBackUp,
        /// <summary>
        /// パームジ設定　ユーザーデータのコピー
        /// </summary>
        PremagiUserData,
        /// <summary>
        /// 見積もりフレスティのユーザー設定ファイルの移行
        /// </summary>
        FlestyUserData,
        /// <summary>
        /// マイホームパレットデータアクセスディレクトリのコピー
        /// </summary>
        MyhomePaletteUserData,
        /// <summary>
        /// ユーザー端末のインストール情報(建物オートワークのインストールディレクトリ)設定
        /// </summary>
        SaveInstallData,
        /// <summary>
        /// 処理終わり
        /// </summary>
        End
    }


    /// <summary>
    /// データ容量決定
    /// </summary>
    public enum DataShape
    {
        /// <summary>
        /// Every member takes its number from its position, including the ones marked _unused;
        /// removing or reordering any of them renumbers everything after it.
        /// </summary>
        Non = 0,
        As_Program,
        As_Data,
        Nenpinavi_Program,
        As_SupportContent,
        Flesty_Program,
        Designer_Program,
        Reform_Program,
        As_Tx_Origin,
        As_Tx_Tategu_All,
        /// <summary>
        /// Entries marked _unused are kept in place so that later members keep their numbers.
        /// </summary>
        As_Tx_Tategu_Asahitostem_unused,
        As_Tx_Tategu_Noda_unused,
        As_Tx_Tategu_Sankyo_unused,
        As_Tx_Nichiha,
        As_Tx_Ykkap_unused,
        As_Tx_Karimoku_unused,
        As_Tx_Matusita_unused,
        As_Tx_Shikoku_unused,
        As_Tx_Sankyo_unused,
        As_Tx_Lixil,
        As_Tx_Noda,
        As_Tx_Asahitostem,
        As_Tx_Asahikasei,
        As_Tx_Kmew,
        As_Tx_Toray,
        As_Tx_Ig,
        As_Tx_Konoshima,
        As_Tx_Sincol,
        As_Tx_Owens,
        As_Tx_Nisshin,
        As_Tx_Tsuruya,
        As_Tx_Sangetsu,
        As_Pt_Origin,
        As_Pt_Speed,
        As_Pt_Web,
        As_Pt_Lixil,
        As_Pt_Panasonic,
        As_Pt_Toto,
        As_Pt_Ykkap_unused,
        As_Pt_Nichiha_unused,
        As_Pt_Shikoku_unused,
        As_Pt_Mutenka_unused,
        As_Tx_Tategu_Mutenka,
        As_Tx_Mutenka_unused,
        As_Trial,
        Nenpinavi_Trial,
        MyHomePalette_Program,
        Rf_Tx_Tategu_All,
        Rf_Tx_Nichiha,
        Rf_Tx_Lixil,
        Rf_Tx_Noda,
        Rf_Tx_Asahitostem,
        Rf_Tx_Asahikasei,
        Rf_Tx_Kmew,
        Rf_Tx_Toray,
        Rf_Tx_Ig,
        Rf_Tx_Konoshima,
        Rf_Tx_Sincol,
        Rf_Tx_Nisshin,
        Rf_Tx_Tsuruya,
        Rf_Tx_Sangetsu,
        Mhp_Tx_Tategu_All,
        Mhp_Tx_Nichiha,
        Mhp_Tx_Lixil,
        Mhp_Tx_Noda,
        Mhp_Tx_Asahitostem,
        Mhp_Tx_Asahikasei,
        Mhp_Tx_Kmew,
        Mhp_Tx_Toray,
        Mhp_Tx_Ig,
        Mhp_Tx_Konoshima,
        Mhp_Tx_Sincol,
        Mhp_Tx_Nisshin,
        Mhp_Tx_Tsuruya,
        Mhp_Tx_Sangetsu,
        AsVr_Program,
        As_Tx_WoodOne,
        Rf_Tx_WoodOne,
        Mhp_Tx_WoodOne,
        As_Pt_Cleanup,
        As_Tx_WillBe,
        Rf_Tx_WillBe,
        Mhp_Tx_WillBe,
        As_Pt_Takarastandard,
        Vray_Server_Program,
        AsCloud_Program,
        As_Tx_Daiken,
        Rf_Tx_Daiken,
        Mhp_Tx_Daiken,
        As_Tx_Sankyo,
        Rf_Tx_Sankyo,
        Mhp_Tx_Sankyo,
        As_Pt_Kmew,
        As_Tx_Panasonic,
        ixneren_success_Program,
        As_Tx_IKUTA,
        As_Tx_Tokiwa,
        As_Tx_EIDAI,
        As_Tx_AICA,
        As_Tx_Tategu_YKKAP,
        As_Tx_Tategu_LIXIL,
        As_Tx_Tategu_Panasonic,
        As_Tx_Tategu_WOODONE,
        As_Tx_Tategu_SANKYO,
        As_Tx_Tategu_NODA,
        As_Tx_Tategu_DAIKEN,
        As_Tx_Tategu_EIDAI,
        As_Pt_FUJIF,
        AsSmartViewer_Program,
        /// <summary>
        /// New data kinds go after this line to leave existing values unchanged.
        /// </summary>
        As_Tx_NAGOYAMOSAIC,

    }

    /// <summary>
    /// Non is 0, so an unset field reads as Non.
    /// </summary>
    public enum OptionInstall
    {
        Non = 0,
        AsOption,
        Alone
    }

    /// <summary>
    /// PATTERN is 0 and the rest follow by position; some member names are Japanese identifiers,
    /// which C# allows.
    /// </summary>
    public enum AD1SettingDir
    {
        PATTERN = 0,
        SIAGE,
        BACKGND,
        DATA_3D,
        SETTING,
        TEMPLATE,
        凡例,
        作成図面,
        EXES,
        PARTS,
        PARTSBMP
    }

    /// <summary>
    /// Start is 1, not 0, because Non takes 0.
    /// </summary>
    public enum ExitCode
    {
        /// <summary>
        /// 不明
        /// </summary>
        Non = 0,
        /// <summary>
        /// 正常
        /// </summary>
        Start,
        /// <summary>
        /// スキップ
        /// </summary>
        Skip,
        /// <summary>
        /// エラー発生
        /// </summary>
        Error
    }

    /// <summary>
    /// The names pair _ST with _EN for the start and end of each phase; STEP is the only one
    /// without a partner.
    /// </summary>
    public enum LogEvent
    {
        /// <summary>
        /// 未定義
        /// </summary>
        Non = 0,
        /// <summary>
        /// ダウンロード開始(ウィンドウ表示)
        /// </summary>
        DL_ST,
        /// <summary>
        /// ダウンロード終了(ウィンドウ非表示)
        /// </summary>
        DL_EN,
        /// <summary>
        /// 抽出開始
        /// </summary>
        EX_ST,
        /// <summary>
        /// 抽出終了
        /// </summary>
        EX_EN,
        /// <summary>
        /// 全体開始
        /// </summary>
        ALL_ST,
        /// <summary>
        /// 全体終了
        /// </summary>
        ALL_EN,
        /// <summary>
        /// 建物オートワークの設定処理開始
        /// </summary>
        AD_SETTING_ST,
        /// <summary>
        /// 建物オートワークの設定処理終了
        /// </summary>
        AD_SETTING_EN,
        /// <summary>
        /// 建物オートワークの物件選択ウィンドウ表示
        /// </summary>
        AD_BUKEN_ST,
        /// <summary>
        /// 建物オートワークの物件選択ウィンドウ非表示
        /// </summary>
        AD_BUKEN_EN,
        /// <summary>
        /// 建物オートワークの物件選択ウィンドウスキップ
        /// </summary>
        AD_BUKENSKIP_ST,
        /// <summary>
        /// 建物オートワークの物件選択ウィンドウスキップ処理終了
        /// </summary>
        AD_BUKENSKIP_EN,
        /// <summary>
        /// 経過を追跡する積み重ねが必要な記録
        /// </summary>
        STEP
    }

    /// <summary>
    /// Members are numbered by position starting at 0, so reordering them changes every key's
    /// value.
    /// </summary>
    public enum CommandKey
    {
        /// <summary>
        /// インストーラー 描画ウィンドウ　ハンドル取得
        /// </summary>
        UpdateProductId = 0,
        /// <summary>
        /// インストーラー 描画ウィンドウ　ファイル格納場所取得
        /// </summary>
        UpdatePath,
        /// <summary>
        /// インストーラー 描画ウィンドウ プロセスID取得
        /// </summary>
        UpdateProcessId,
        /// <summary>
        /// アンインストール ヘッドレスからのGUIID取得
        /// </summary>
        UninstallProductId,
        /// <summary>
        /// アップデート インストーラーのプロセスIDのみ取得
        /// </summary>
        OwnUpdateProcessId,
        /// <summary>
        /// /testが引数の時　戻り値は1のみ
        /// </summary>
        TmpInstaller,
        /// <summary>
        /// 動作テスト 引数　未定
        /// </summary>
        d,
        /// <summary>
        /// 動作テスト 引数　any
        /// </summary>
        id,
        /// <summary>
        /// 動作テスト 引数　any
        /// </summary>
        path,
        /// <summary>
        /// 自動アップデート アップデート対象の製品ID
        /// </summary>
        AutoUpdateId,
        /// <summary>
        /// 更新セットアップ起動後の終了通知 アップデート対象の製品ID
        /// </summary>
        RenewalProductId,
        /// <summary>
        /// 更新セットアップ起動後の終了通知 アップデートモジュールのプロセスID
        /// </summary>
        RenewalProcessId,
        /// <summary>
        /// Notify.dll のパス
        /// </summary>
        NotifyPath,
        /// <summary>
        /// Insmanモジュールバージョン情報
        /// </summary>
        localVer
    }

    /// <summary>
    /// CPU is 0, so a default value means CPU.
    /// </summary>
    public enum EnterpriseShape
    {
        /// <summary>
        /// CPUのみ
        /// </summary>
        CPU = 0,
        /// <summary>
        /// シェアードサーバー
        /// </summary>
        SHN
    }

    /// <summary>
    /// Online is 0, so an unset value reads as Online.
    /// </summary>
    public enum NetConnectionType
    {
        /// <summary>
        /// オンライン
        /// </summary>
        Online = 0,
        /// <summary>
        /// オフライン
        /// </summary>
        Offline,
        /// <summary>
        /// SHN向けのネットワーク
        /// </summary>
        Shininet
    }

    /// <summary>
    /// The numbering starts at 0, so each prefecture's value is one less than its position in this
    /// list, for example 東京都 is 12.
    /// </summary>
    public enum Prefecture
    {
        北海道 = 0,
        青森県,
        岩手県,
        宮城県,
        秋田県,
        山形県,
        福島県,
        茨城県,
        栃木県,
        群馬県,
        埼玉県,
        千葉県,
        東京都,
        神奈川県,
        新潟県,
        富山県,
        石川県,
        福井県,
        山梨県,
        長野県,
        岐阜県,
        静岡県,
        愛知県,
        三重県,
        滋賀県,
        京都府,
        大阪府,
        兵庫県,
        奈良県,
        和歌山県,
        鳥取県,
        島根県,
        岡山県,
        広島県,
        山口県,
        徳島県,
        香川県,
        愛媛県,
        高知県,
        福岡県,
        佐賀県,
        長崎県,
        熊本県,
        大分県,
        宮崎県,
        鹿児島県,
        沖縄県
    }
}
