/*
 * Records each completed install step in a JSON file so that an interrupted installation can be
 * resumed later. InitResumeData builds the in-memory record and picks a work file named after the
 * start time. Save appends a step and rewrites the file, and Skip reports whether a step is
 * already recorded. On a later run, ResumeDataExists finds the newest work file and
 * RestoreResumeData loads it back into the shared state. Saving the End step renames work files to
 * the finish prefix so they are no longer offered for resume, and IsEnable gates the recording
 * itself.
 */
using InsMan.MDL;
using System;
using System.Collections.Generic;
using System.IO;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストール処理の中断からのレジューム処理関連
    /// （ただのステップ記録）
    /// </summary>
    public static class Resume
    {
        /// <summary>
        /// Returns true only when the loaded record has a step with this shape that also matches
        /// dataId (unless it is Non) and installVer (unless it is empty). For example, Skip(shape,
        /// "2", X) needs a step with all three values equal, while Skip(shape) matches a step of
        /// that shape with any version or data ID.
        /// </summary>
        public static bool Skip(StepShape shape, string installVer = "", DataShape dataId = DataShape.Non)
        {
            // With resume disabled, no step is reported as done, so every step runs.
            if (!Resume.IsEnable)
                return false;

            // data stays null until InitResumeData or RestoreResumeData has run.
            if (data == null)
                return false;

            if (data.installStep == null)
                return false;

            List<ResumeStep> hits = data.installStep.FindAll(d => d.stepShape == shape);
            if (hits == null)
                return false;

            //データIDの指定があれば、フィルタ
            if (dataId != DataShape.Non)
            {
                hits = hits.FindAll(d => d.dataId == dataId);
                if (hits == null)
                    return false;
            }

            //Ver指定があれば、フィルタ
            if (!string.IsNullOrEmpty(installVer))
            {
                hits = hits.FindAll(d => d.installVer == installVer);
                if (hits == null)
                    return false;
            }

            return (0 < hits.Count);
        }

        /// <summary>
        /// Appends the step and rewrites the whole file every time, so the file always holds every
        /// step recorded so far. It returns false when resume is disabled, when there is no record,
        /// or when serializing or writing fails; in that last case the step is still kept in
        /// memory.
        /// </summary>
        public static bool Save(StepShape shape, string installVer = "", DataShape dataId = DataShape.Non)
        {
            if (!Resume.IsEnable)
            {
                // Even with resume disabled, finishing the install still renames any leftover work
                // files so they are not offered for resume.
                if(shape == StepShape.End)
                {
                    RenameWorkFile();
                }
                return false;
            }

            if (data == null)
                return false;

            if (data.installStep == null)
                return false;

            ResumeStep step = new ResumeStep
            {
                stepShape = shape,
                installVer = installVer,
                dataId = dataId,
            };
            data.installStep.Add(step);
            try
            {
                //ファイル更新（書き出し続ける）
                string json = Json.ResumeDataToString(data);
                // Uses the same Config encoding that RestoreResumeData reads with; changing one
                // side alone would break reading the file back.
                System.IO.File.WriteAllText(ResumeFilePath, json, Config.enc_shift_jis);

                //インストール完了時
                if (shape == StepShape.End)
                {
                    //再開ファイルを使わないファイル名にリネームしておく
                    RenameWorkFile();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists top-level files in the history directory whose names start with "work_". It
        /// returns false when there are none or when the directory cannot be read, and getting the
        /// directory creates it if it is missing.
        /// </summary>
        private static bool GetWorkFiles(out string[] workFiles)
        {
            workFiles = null;

            try
            {
                //ディレクトリ有無チェック
                string dirPath = GetInstallHistoryDir();
                workFiles = Directory.GetFiles(dirPath, workFileKey + "_*", SearchOption.TopDirectoryOnly);
                if (workFiles == null)
                    return false;

                return (0 < workFiles.Length);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// インストール完了時に、再開用ファイルを使わない名前にリネームしておく処理
        /// </summary>
        public static bool RenameWorkFile()
        {
            string[] workFiles;
            if (!GetWorkFiles(out workFiles))
                return false;

            foreach (string workPath in workFiles)
            {
                string fileName = Path.GetFileName(workPath);
                string dirPath = Path.GetDirectoryName(workPath);

                // Replace swaps every "work" in the name, so "work_X.json" becomes
                // "finish_X.json".
                string finishFileName = fileName.Replace(workFileKey, finishFileKey);
                string finishPath = Path.Combine(dirPath, finishFileName);

                try
                {
                    // An existing finish file with the same name is removed first, because Move
                    // fails when the target already exists.
                    if (System.IO.File.Exists(finishPath))
                    {
                        File.DeleteFile(finishPath);
                    }
                    System.IO.File.Move(workPath, finishPath);
                }
                catch
                {
                    // If the rename fails, deleting the work file is tried instead so it is not
                    // found as resumable again; the loop then goes on to the remaining files.
                    File.DeleteFile(workPath);

                    continue;
                }
            }

            // Returns true once any work files were found, even if some were deleted rather than
            // renamed.
            return true;
        }

        /// <summary>
        /// Starts a fresh record from the current install choices, replacing any record restored
        /// earlier, and sets the work file path. Nothing is written until the first Save.
        /// </summary>
        public static bool InitResumeData(List<ProductShape> installProductShapeList, List<InstallProduct> installProductList
            , OverwriteSettingPaths overwritePaths, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            //初期化できねーなら、レジュームは必要ねー
            if (!Resume.IsEnable)
                return false;

            data = new ResumeData();
            data.installTime = DateTime.Now;
            data.installProductShapeList = installProductShapeList;
            data.installProductList = installProductList;
            data.overwritePaths = overwritePaths;
            data.installMode = installMode;
            data.localDataList = localDataList;
            data.optionType = optionType;

            //保存用インストール情報を、作ってもOK
            data.installStep = new List<ResumeStep>();

            //保存・再開ファイルの準備
            string fileName = workFileKey + data.installTime.ToString(fileFormat) + ".json";
            // The file name is "work" plus the start time in fileFormat plus ".json", which is the
            // shape that GetWorkFiles searches for and ResumeFileToDateTime parses back.
            ResumeFilePath = Path.Combine(GetInstallHistoryDir(), fileName);

            return true;
        }

        /// <summary>
        /// Reads the start time back out of a file name. Any name that does not match "work" plus
        /// fileFormat gives MinValue, so such a file sorts last.
        /// </summary>
        private static DateTime ResumeFileToDateTime(string filePath)
        {
            DateTime time;

            if (!DateTime.TryParseExact(Path.GetFileNameWithoutExtension(filePath), "work" + fileFormat, null, System.Globalization.DateTimeStyles.None, out time))
                return DateTime.MinValue;

            return time;
        }

        /// <summary>
        /// Picks the newest work file by the time in its name and returns its path, plus that time
        /// formatted for display as month, day, hour and minute. Returns false when no work file
        /// exists.
        /// </summary>
        public static bool ResumeDataExists(out string workFilePath, out string installTime)
        {
            workFilePath = string.Empty;
            installTime = string.Empty;

            string[] workFiles;
            if (!GetWorkFiles(out workFiles))
                return false;

            //日付でソート：新しい順
            try
            {
                // The comparison is reversed (y against x) so the latest time comes first; with
                // files for 10:05 and 09:30, the 10:05 file lands at index 0.
                Array.Sort(workFiles, delegate (string x, string y)
                {
                    //新しい順に並べる
                    DateTime dX = ResumeFileToDateTime(x);
                    DateTime dY = ResumeFileToDateTime(y);

                    return dY.CompareTo(dX);
                });

                //一番上のを採用
                workFilePath = workFiles[0];

                //表示用の日付書式
                DateTime time = ResumeFileToDateTime(workFilePath);
                installTime = time.ToString("MM月dd日HH時mm分");

                return true;
            }
            catch(Exception ex)
            {
                // Any failure is logged and reported as no resumable data.
                Log.InstallStep("インストール中断情報の取得失敗：" + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Loads a work file into the shared record and hands back the saved install choices.
        /// ResumeFilePath is pointed at this file so that later Saves keep appending to it. The
        /// outputs keep their null or Non defaults when the file is missing or cannot be read or
        /// parsed.
        /// </summary>
        public static bool RestoreResumeData(out List<ProductShape> installProductShapeList, out List<InstallProduct> installProductList
            , out OverwriteSettingPaths overwritePaths, out InstallMode installMode, out List<LocalInstallData> localDataList, out OptionInstall optionType, string filePath)
        {
            installProductShapeList = null;
            installProductList = null;
            overwritePaths = null;
            localDataList = null;
            installMode = InstallMode.Non;
            optionType = OptionInstall.Non;

            if (!System.IO.File.Exists(filePath))
                return false;

            try
            {
                string json = System.IO.File.ReadAllText(filePath, Config.enc_shift_jis);
                data = Json.ToResumeData(json);

                installProductShapeList = data.installProductShapeList;
                installProductList = data.installProductList;
                overwritePaths = data.overwritePaths;
                localDataList = data.localDataList;
                installMode = data.installMode;
                optionType = data.optionType;
                ResumeFilePath = filePath;

                return true;
            }
            catch(Exception ex)
            {
                Log.InstallStep("インストール中断情報の復元失敗：" + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Off by default; while false, Skip, Save and InitResumeData do nothing.
        /// </summary>
        public static bool IsEnable { get; set; } = false;
        /// <summary>
        /// Trial mode uses its own subfolder, so trial and full installs never see each other's
        /// resume files.
        /// </summary>
        private static string GetInstallHistoryDir()
        {
            string parentDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Example Inc\Installer");

            //体験版の場合は、別フォルダにインストール履歴を残す
            string historyDirName = "History";
            if (Trial.TrialMode)
                historyDirName = Trial.HistoryDirName();

            string dirPath = Path.Combine(parentDir, historyDirName);
            if (!Directory.Exists(dirPath))
            {
                File.CreateDir(dirPath);
            }

            return dirPath;
        }

        private const string finishFileKey = "finish";
        private const string workFileKey = "work";
        /// <summary>
        /// The leading underscore gives names like "work_..."; it must stay in step with the "_*"
        /// search pattern and the parse in ResumeFileToDateTime.
        /// </summary>
        private const string fileFormat = "_yyyy年MM月dd日HH時mm分";
        /// <summary>
        /// Set by InitResumeData or RestoreResumeData; Skip and Save return false until one of them
        /// has run.
        /// </summary>
        static ResumeData data = null;
        static string ResumeFilePath = string.Empty;
    }
}
