/*
 * Holds the state needed to resume an installation. This covers when the install screen opened,
 * the candidate and configured products, the overwrite paths, the mode, the local-install data,
 * the manual option and the steps still to run.
 */
using NinoLib = InsMan.Cmn.NinoLib;
using System;
using System.Collections.Generic;

#pragma warning disable S3459, S3442, S3881, S3240, S1144, S3400, S4487, S1215
namespace InsMan
{
    //再開用データ
    public class ResumeData
    {
        /// <summary>
        /// None of the properties has an initializer, so a new instance has null lists until the
        /// caller fills them.
        /// </summary>
        public DateTime installTime                             //インストール画面を開いた時間
        {
            get; set;
        }

        /// <summary>
        /// Both product lists start as null rather than empty.
        /// </summary>
        public List<ProductShape> installProductShapeList       //インストール候補
        {
            get; set;
        }

        public List<InstallProduct> installProductList         //製品の構成情報をセット
        {
            get; set;
        }
        
        public OverwriteSettingPaths overwritePaths             //上書きインストールする元のパスをそれぞれ取得する場合、NULLでいいです
        {
            get; set;
        } 
        public InstallMode installMode                          //インストールモード  上書きなら再開する手続きが必要
        {
            get; set;
        }

        public List<LocalInstallData> localDataList             //ローカルインストール用データ.詳細は、Cmn.Install.GetResumeDataToLocalResume(ResumeData resume)  Cmn.Install.SetResumeDataFromLocalResume(ResumeData resume)
        {
            get; set;
        }

        public OptionInstall optionType                         //オンラインマニュアルのときにセットする(アドイン用オンラインマニュアル導入を選択した場合)
        {
            get; set;
        } 


        //InsMan.Install.InstallManager.InstallFrameCtrol あたりを確認してください.   Cmn.Install.AppendClassTypes(ResumeStep now);  InsMan.Install.InstallManager.GetInstanceFromGenerateClass
        //最後に、Cmn.Install.RemoveClassTypes();にて、外してください。
        public List<ResumeStep> installStep                     //インストール後に実行すべき手続きをセットする
        {
            get; set;
        }
    }
}
#pragma warning restore S3459, S3442, S3881, S3240, S1144, S3400, S4487, S1215
