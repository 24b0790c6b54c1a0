/*
 * Copies, deletes, counts and hash-checks files and folders as install steps. Folder copies walk
 * the source tree recursively and skip files by extension and by attribute. Each file goes through
 * CopyFile, which tries robocopy first and falls back to a stream copy. Progress is reported
 * through OnCopyProgressChanged from the static CopyCount and FileMaxcount, which
 * CopyDirectoryTaskAsyncProgress or CopyTargetFilesTaskAsync reset before copying, so copy runs
 * that overlap in time would share one counter. Hash checks compare a file either with a plain MD5
 * hex string or with an S3-style multipart ETag, rebuilt for each chunk size that fits the part
 * count. Most failures are logged through Log.InstallStep and returned as false, 0 or an empty
 * string instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace InsMan.Cmn {
	public static class File {
		/// <summary>
		/// 処理時間の進捗ハンドラ
		/// </summary>
		/// <param name="now">今の回数</param>
		/// <param name="max">最大回数</param>
		public delegate void ProgressCopyHandler(int now, int max);
		/// <summary>コピー進捗通知</summary>
		public static event ProgressCopyHandler OnCopyProgressChanged = (now, max) => { };

		#region （遅い）コピー時のエイリアスファイル回避処理に対応したコピー処理
		/// <summary>
		/// <para>【（遅い）コピー処理】エイリアスファイルは対象にしない最終（遅い）コピー処理</para>
		/// </summary>
		/// <param name="fromPath">コピー元</param>
		/// <param name="toPath">コピー先</param>
		/// <param name="ignoreExts">除外拡張子一覧（無し許容）</param>
		/// <param name="ignoreRootDirs">除外フォルダ名一覧（※フルパスではない。rootのフォルダ限定の。ルート直下フォルダ無し許容）</param>
		/// <returns>true:成功 / false:失敗</returns>
		public static async Task<bool> CopyDirectoryTaskAsyncProgress(string fromPath, string toPath,
				string[] ignoreExts = null, string[] ignoreRootDirs = null) {
			// Returns false before the shared counters are touched when the source folder is
			// missing.
			if (!Directory.Exists(fromPath))
				return false;
			// FileMaxcount starts as the count of files under the whole source tree. It is then
			// reduced by the files matching each "*"+ext pattern and by all files under each
			// ignored top-level folder. Example: 100 files, 10 matching "*.TMP" and 20 under an
			// ignored folder gives 70.
			CopyCount = 0;
			FileMaxcount = await GetFileCount(fromPath, "*");
			if (ignoreExts != null) {
				foreach (var ext in ignoreExts) {
					FileMaxcount -= await GetFileCount(fromPath, "*" + ext);
				}
			}
			if (ignoreRootDirs != null) {
				foreach (var dir in ignoreRootDirs) {
					string removeFolder = Path.Combine(fromPath, dir);
					FileMaxcount -= await GetFileCount(removeFolder, "*");
				}
			}
			// Passing rootFlg true makes ignoreRootDirs apply only to folders directly under
			// fromPath.
			bool ret = await CopyDirectoryTaskAsync(fromPath, toPath, ignoreExts, ignoreRootDirs, true);
			return ret;
		}
		/// <summary>
		/// Shared progress state. It is reset by the two entry methods, incremented by the copy
		/// loops and passed to OnCopyProgressChanged as (now, max).
		/// </summary>
		private static int CopyCount = 0;
		private static int FileMaxcount = 0;
		#endregion （遅い）コピー時のエイリアスファイル回避処理に対応したコピー処理

		#region ファイル移動
		/// <summary>
		/// ファイル移動
		/// </summary>
		/// <param name="fromPath">コピー元ファイルパス</param>
		/// <param name="toPath">コピー先ファイルパス</param>
		public static void Move(string fromPath, string toPath) {
			// File.Copy without overwrite throws when toPath already exists. The exception is then
			// logged and the source stays in place, because the delete is never reached.
			try {
				System.IO.File.Copy(fromPath, toPath);
				System.IO.File.Delete(fromPath);
			} catch (Exception ex) {
				Log.InstallStep(ex.Message, true);
			}
		}
		#endregion ファイル移動

		#region ファイル除外
		/// <summary>
		/// Compares the upper-cased extension, including its dot, with each entry by exact
		/// equality. Entries therefore only match when written in upper case with a leading dot,
		/// such as ".TMP". A null list excludes nothing.
		/// </summary>
		private static bool CheckExts(string filePath, string[] exts) {
			if (exts == null) return false;
			var fileExt = Path.GetExtension(filePath);
			string checkExt = fileExt.ToUpper();
			return Array.Exists(exts, (ext) => {
				return (ext == checkExt);
			});
		}
		/// <summary>コピー時除外属性</summary>
		static FileAttributes[] ignoreAttrs = new FileAttributes[] {
			// 隠しファイル
			FileAttributes.Hidden,
			// システムファイル
			FileAttributes.System,
			// オフライン状態
			FileAttributes.Offline,
			// スパースファイル
			FileAttributes.SparseFile,
			// テンポラリファイル
			FileAttributes.Temporary
		};
		/// <summary>
		/// コピー対象ファイルか判定
		/// </summary>
		/// <param name="filename">ファイルパス</param>
		/// <returns>true:対象 / false:対象外</returns>
		public static bool CopyTargetFileAttr(string filename) {
			try {
				// A file is rejected when any one of the listed flags is set. For example, a
				// read-only hidden file fails because of Hidden. Attributes that cannot be read
				// are logged and treated as not a target.
				System.IO.FileAttributes fas = System.IO.File.GetAttributes(filename);
				return !Array.Exists(ignoreAttrs, (attr) => {
					return (fas & attr) == attr ;
				});
			} catch (Exception ex) {
				Log.InstallStep(filename + "環境コピー時のファイル属性の取得失敗：" + ex.Message, true);
				return false;
			}
		}
		#endregion ファイル除外

		#region 共有違反対応（robocopy/xcopyコマンドを裏でコール）
		/// <summary>
		/// 共有違反回避を含めたファイルコピー処理
		/// </summary>
		/// <param name="fromFilePath">コピー元</param>
		/// <param name="toFilePath">コピー先</param>
		/// <returns>true:成功 / false:失敗</returns>
		public static async Task<bool> CopyFile(string fromFilePath, string toFilePath) {
			// Missing sources and copies of a file onto its own full path both return false
			// without logging.
			if (!System.IO.File.Exists(fromFilePath)) return false;
			if (IsSameModlue(fromFilePath, toFilePath)) return false;
			
			// 共有違反等は、ここから抜けてくる可能性があるので、共有違反等回避用関数を作る。
			if (await RobocopyFile(fromFilePath, toFilePath)) return true;

			// Stream fallback for when robocopy is absent or fails. The source is opened read-only
			// with FileShare.Read, the destination is created or overwritten by File.Create, and
			// any copy exception is logged and returned as false.
			using (var SourceStream = new FileStream(fromFilePath,
					FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var DestinationStream = System.IO.File.Create(toFilePath)) {
				try {
					await SourceStream.CopyToAsync(DestinationStream);
				} catch (ArgumentNullException ex) {
					Log.InstallStep(toFilePath + "のコピー失敗：" + ex.Message, true);
					return false;
				} catch (ArgumentOutOfRangeException ex) {
					Log.InstallStep(toFilePath + "のコピー失敗：" + ex.Message, true);
					return false;
				} catch (ObjectDisposedException ex) {
					Log.InstallStep(toFilePath + "のコピー失敗：" + ex.Message, true);
					return false;
				} catch (System.NotSupportedException ex) {
					Log.InstallStep(toFilePath + "のコピー失敗：" + ex.Message, true);
					return false;
				} catch (Exception ex) {
					Log.InstallStep(toFilePath + "のコピー失敗：" + ex.Message, true);
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// robocopy.exeを検索して、ファイル位置を返す
		/// </summary>
		/// <returns>robocopy.exeファイル情報</returns>
		private static FileInfo FindRobocopyLocation() {
			// The result is cached. The flag is set before searching, so a failed search is not
			// repeated and later calls get null straight away.
			if (CheckFindRobocopyFileExists)
				return RobocopyFileInfo;
			CheckFindRobocopyFileExists = true;
			//
			DirectoryInfo sys = new DirectoryInfo(Environment.SystemDirectory);
			FileInfo exeFileInfo = new FileInfo(Path.Combine(sys.FullName, "robocopy.exe"));
			if (exeFileInfo.Exists) {
				RobocopyFileInfo = exeFileInfo;
				return RobocopyFileInfo;
			}
			//
			DirectoryInfo sys32 = sys.Parent;
			if (sys32 != null) {
				exeFileInfo = new FileInfo(Path.Combine(sys32.FullName, "robocopy.exe"));
				if (exeFileInfo.Exists) {
					RobocopyFileInfo = exeFileInfo;
					return RobocopyFileInfo;
				}
			}
			//
			exeFileInfo = new FileInfo(Path.Combine(Environment.CurrentDirectory, "robocopy.exe"));
			if (exeFileInfo.Exists) {
				RobocopyFileInfo = exeFileInfo;
				return RobocopyFileInfo;
			}
			// 何もないケースは、xcopyのパスを返さずに、nullを返す
			return null;
		}
		private static FileInfo RobocopyFileInfo { get; set; } = null;
		private static bool CheckFindRobocopyFileExists { get; set; } = false;
		/// <summary>
		/// robocopy.exeコマンド実行でファイルコピー
		/// </summary>
		/// <param name="toFilePath">コピー先ファイルパス</param>
		/// <param name="fromFilePath">コピー元ファイルパス</param>
		/// <returns>true:成功 / false:失敗</returns>
		public static async Task<bool> RobocopyFile(string fromFilePath, string toFilePath) {
			try {
				FileInfo exeFileInfo = FindRobocopyLocation();
				//なかったら抜ける
				if (exeFileInfo == null)
					return false;
				//
				string fromFile = Path.GetFileName(fromFilePath);
				string toFile = Path.GetFileName(toFilePath);
				// robocopy copies a named file from one folder to another and cannot rename it. A
				// destination whose file name differs (compared case-insensitively) returns false,
				// so CopyFile falls back to its stream copy.
				if (string.Compare(fromFile, toFile, true) != 0)
					return false;
				//
				string fromFolder = Path.GetDirectoryName(fromFilePath);
				string toFolder = Path.GetDirectoryName(toFilePath);
				//
				Process pRobocopy = new Process();
				// Arguments are source folder, destination folder and file name. /NP suppresses
				// per-file percentage output and /COPYALL copies all file information, including
				// security and ownership.
				pRobocopy.StartInfo.Arguments = string.Format(
					"\"{0}\" \"{1}\" \"{2}\" /NP /COPYALL", fromFolder, toFolder, fromFile);
				pRobocopy.StartInfo.FileName = exeFileInfo.FullName;
				pRobocopy.StartInfo.CreateNoWindow = true;
				pRobocopy.StartInfo.UseShellExecute = false;
				pRobocopy.Start();
				// Waits for the process without blocking. Exit codes below 8 are taken as success.
				// Any exception, including a failed process start, yields false.
				await Install.WaitForExitAsync(pRobocopy, default(CancellationToken));
				return pRobocopy.ExitCode < 8;
			} catch (Exception) {
				return false;
			}
		}
		#endregion 共有違反対応（robocopy/xcopyコマンドを裏でコール）

		#region Task型のファイルコピー
		/// <summary>
		/// 指定ファイル一覧をコピー先のルートパスへコピーする
		/// </summary>
		/// <param name="fromRootPath">コピー元ルートパス</param>
		/// <param name="toRootPath">コピー先ルートパス</param>
		/// <param name="targetFiles">対象ファイル（ルートからの相対パス）一覧</param>
		/// <returns>true:成功 / false:失敗</returns>
		public static async Task<bool> CopyTargetFilesTaskAsync(string fromRootPath, string toRootPath, System.Collections.Generic.List<string> targetFiles) {
			// Progress max becomes the list length, and the count starts again from 0.
			if (targetFiles == null) return false;
			if (!Directory.Exists(fromRootPath)) return false;
			//
			FileMaxcount = targetFiles.Count;
			CopyCount = 0;
			bool ret = true;
			//
			foreach (string targetFile in targetFiles) {
				string fromFilePath = Path.Combine(fromRootPath, targetFile);
				string toFilePath = Path.Combine(toRootPath, targetFile);
				// Creates the folder of each relative path first. For example, "bin\a.dll" creates
				// toRootPath\bin before the copy.
				CreateDir(Path.GetDirectoryName(toFilePath));
				if (await CopyFile(fromFilePath, toFilePath)) {
					CopyCount++;
					// Only successful copies advance the count, so on failures the count stops
					// short of the maximum. The method returns false if any file failed to copy.
					OnCopyProgressChanged.Invoke(CopyCount, FileMaxcount);
				} else {
					ret = false;
				}
			}
			return ret;
		}
		/// <summary>
		/// フォルダ丸ごとコピー
		/// </summary>
		/// <param name="fromPath">コピー元パス</param>
		/// <param name="toPath">コピー先パス</param>
		/// <param name="ignoreExts">除外拡張子一覧（無し許容）</param>
		/// <param name="ignoreRootDirs">除外フォルダ名一覧（※フルパスではない。rootのフォルダ限定の。ルート直下フォルダ無し許容）</param>
		/// <returns>true:成功 / false:失敗</returns>
		public static async Task<bool> CopyDirectoryTaskAsync(string fromPath, string toPath,
				string[] ignoreExts = null, string[] ignoreRootDirs = null, bool rootFlg = false) {
			if (!Directory.Exists(fromPath)) return false;

			bool IsRoot = rootFlg;
			//
			if (!Directory.Exists(toPath)) {
				CreateDir(toPath);
				CopyCount++;
				OnCopyProgressChanged(CopyCount, FileMaxcount);
				// コピー先のフォルダが無ければ、コピー先でファイル属性の引き継ぎをする
				// ・・とりあえず、Tryしておく
				try {
					System.IO.File.SetAttributes(toPath, System.IO.File.GetAttributes(fromPath));
				} catch (Exception ex) {
					Log.InstallStep(toPath + "コピー時のファイル属性引継ぎ失敗：" + ex.Message, true);
				}
			}

			System.Collections.Generic.IEnumerable<string> files = null;
			
			try {
				// If listing fails, files stays null, no files are copied at this level, and only
				// the subfolders are still processed.
				files = Directory.EnumerateFiles(fromPath);
			} catch (Exception ex) {
				Log.InstallStep(fromPath + "：ファイル一覧取得失敗（ファイルコピーのため）：" + ex.Message, true);
			}
			//
			if (files != null) {
				foreach (var file in files) {
					//コピー対象ファイルでなければ次へ
					if (CheckExts(file, ignoreExts)) continue;
					if (!CopyTargetFileAttr(file)) continue;
					//
					if (await CopyFile(file, toPath + file.Substring(file.LastIndexOf('\\')))) {
						CopyCount ++;
						OnCopyProgressChanged(CopyCount, FileMaxcount);
					}
				}
			}

			string[] dirs = null;
			
			try {
				// Unlike the file listing, a failure to list subfolders ends this level with
				// false.
				dirs = Directory.GetDirectories(fromPath);
			} catch (Exception ex) {
				Log.InstallStep(fromPath + "：フォルダ一覧取得失敗（フォルダコピーのため）：" + ex.Message, true);
				return false;
			}
			//
			if (dirs != null) {
				foreach (var dir in dirs) {
					var dirName = Path.GetFileName(dir);
					// Ignored folder names are matched case-sensitively against the bare folder
					// name, and only on the root call.
					if (IsRoot && !(ignoreRootDirs == null)) {
						if (Array.Exists(ignoreRootDirs, (currentDir) => currentDir == dirName))
							continue;
					}
					// Recursive calls pass rootFlg false, and their results are not used. This
					// level returns true whenever its own subfolder listing succeeded.
					var newPath = Path.Combine(toPath, dirName);
					//再帰的に繰り返す
					await CopyDirectoryTaskAsync(dir, newPath, ignoreExts, ignoreRootDirs, false);
				}
			}
			return true;
		}
		#endregion Task型のファイルコピー

		#region 共通処理
		#region フォルダだけ作成
		public static bool CreateDir(string path) {
			// An existing folder returns true without applying access rules. A newly created
			// folder returns the result of WinCtrl.SetAccessRule.
			if (Directory.Exists(path)) return true;
			try {
				Directory.CreateDirectory(path);
			} catch (Exception ex) {
				Log.InstallStep(path + "フォルダ生成失敗：" + ex.Message, true);
				return false;
			}
			return WinCtrl.SetAccessRule(path);
		}
		#endregion フォルダだけ作成

		#region 一時フォルダの作成
		/// <summary>
		/// 一時フォルダの作成
		/// </summary>
		/// <returns>一時フォルダのパス</returns>
		public static string CreateTempDir() {
			// Each call creates a new GUID-named folder under the user temp path and returns its
			// path. This method never deletes the folder.
			string localPath = System.IO.Path.GetTempPath();
			string tempGuid = System.Guid.NewGuid().ToString();
			string tempPath = System.IO.Path.Combine(localPath, tempGuid);
			if (!System.IO.Directory.Exists(tempPath)) {
				System.IO.Directory.CreateDirectory(tempPath);
				System.IO.File.SetAttributes(tempPath, System.IO.File.GetAttributes(tempPath));
			}
			return tempPath;
		}
		#endregion 一時フォルダの作成

		#region （共通処理）ファイルの削除

		#region 単一ファイルの削除
		/// <summary>
		/// パスからファイルを削除
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <returns>true:成功 / false:失敗</returns>
		public static bool DeleteFile(string path) {
			try {
				// Read-only files are reset to Normal first, because FileInfo.Delete fails on
				// them. A missing file returns false without logging.
				System.IO.FileInfo fileCheck = new System.IO.FileInfo(path);
				if (fileCheck.Exists) {
					if ((fileCheck.Attributes & FileAttributes.ReadOnly) ==
								FileAttributes.ReadOnly) {
						fileCheck.Attributes = FileAttributes.Normal;
					}
					fileCheck.Delete();
					return true;
				}
				return false;
			} catch (Exception ex) {
				Log.InstallStep(path + "削除失敗：" + ex.Message, true);
				return false;
			}
		}
		#endregion 単一ファイルの削除

		#region フォルダ内の指定ファイルGET
		/// <summary>
		/// 指定フォルダのファイルのみ取得
		/// </summary>
		/// <param name="filelist">取得対象ファイル一覧</param>
		/// <param name="dir">指定フォルダ</param>
		/// <param name="ext">指定の拡張子</param>
		/// <returns>取得成功</returns>
		public static bool GetFileList(ref System.Collections.Generic.List<string> filelist, string dir, string ext) {
			// ext is split on '/', so ".exe/.dll" matches both extensions. Matching is exact and
			// case-sensitive, including the dot, and only looks at the top folder. Matches are
			// appended to the caller's existing list.
			string[] extlist = ext.Split('/');
			try {
				foreach (string file in System.IO.Directory.GetFiles(dir)) {
					if (extlist.Contains(System.IO.Path.GetExtension(file))) {
						filelist.Add(file);
					}
				}
			} catch (Exception ex) {
				Log.InstallStep(dir + ":GetFileList失敗：" + ex.Message, true);
				return false;
			}
			return true;
		}
		#endregion フォルダ内の指定ファイルGET

		#region ファイル/フォルダチェック
		/// <summary>青埋め状態ですか？（実ファイルなのかの判定）</summary>
		/// <param name="dir">対象フォルダ</param>
		/// <returns>true:対象ファイルあり / false:ファイル無い</returns>
		public static bool ExistTargetDir(string dir) {
			// Returns true at the first file anywhere under dir that passes the attribute filter.
			// A folder holding only hidden, system, offline, sparse or temporary files counts as
			// empty.
			if (!Directory.Exists(dir)) return false;
			//
			foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)) {
				if (CopyTargetFileAttr(file)) return true;
			}
			return false;
		}
		#endregion ファイル/フォルダチェック

		#region 全ファイル削除
		/// <summary>
		/// 強制的にフォルダ削除
		/// ・Readonlyのような属性をつけている場合は、強制的にNormalにして削除する仕様にした
		/// </summary>
		/// <param name="dir">削除対象のフォルダ</param>
		/// <returns>削除成功/失敗</returns>
		public static bool DeleteAllFiles(string dir) {
			// A missing folder counts as success. Only files passing the attribute filter are
			// deleted one by one and affect the result. DeleteDirectory then removes the whole
			// tree, and its own result does not change the return value.
			if (!Directory.Exists(dir)) return true;
			
			bool ret = true;

			foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)) {
				// 共通除外ファイル属性の指定ファイル以外を対象
				if (CopyTargetFileAttr(file)) {
					//
					if (!(DeleteFile(file))) ret = false;
				}
			}

			// フォルダ削除
			DeleteDirectory(dir);

			return ret;
		}

		/// <summary>フォルダを削除する</summary>
		/// <param name="dir">処理対象フォルダ</param>
		/// <returns>true:成功/false:失敗</returns>
		public static bool DeleteDirectory(string dir) {
			// A missing folder returns false. Read-only flags are cleared across the tree first; a
			// failure there is only logged, and the recursive delete is still attempted.
			if (!Directory.Exists(dir)) return false;
			DirectoryInfo dirInfo = new DirectoryInfo(dir);
			// まずフォルダ属性をクリアする
			try {
				RemoveReadonlyAttribute(dirInfo);
			} catch (Exception ex) {
				Log.InstallStep(dir + "の削除失敗：" + ex.Message, true);
			}
			//
			try {
				dirInfo.Delete(true);
				return true;
			} catch (UnauthorizedAccessException ex) {
				Log.InstallStep(dir + "の削除失敗：" + ex.Message, true);
				return false;
			} catch (IOException ex) {
				Log.InstallStep(dir + "の削除失敗：" + ex.Message, true);
				return false;
			}
		}
		/// <summary>Readonlyファイルのみ書き込み可能にする</summary>
		/// <param name="dirInfo">処理対象フォルダ情報</param>
		/// <remarks>Windows環境でフォルダにReadonlyつけてしまうと、ファイル削除がうまくいかない？（できねーってエラーになる時がある。つけたり外したりすると動く現象を確認した）から導入した</remarks>
		public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo) {
			// Setting Normal clears every other attribute as well, not only ReadOnly. The method
			// recurses into each subfolder.
			if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
				dirInfo.Attributes = FileAttributes.Normal;
			}
			foreach (FileInfo fi in dirInfo.GetFiles()) {
				if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
					fi.Attributes = FileAttributes.Normal;
				}
			}
			foreach (DirectoryInfo di in dirInfo.GetDirectories()) {
				RemoveReadonlyAttribute(di);
			}
		}
		#endregion 全ファイル削除
		#endregion

		#region ファイル数チェック
		/// <summary>Rootフォルダ以下のファイル一覧を並列取得して、ファイル数を数える処理</summary>
		/// <param name="path">対象フォルダ</param>
		/// <param name="searchPattern">対象ファイル（※全部対象なら"*"を入れる）</param>
		/// <returns>ファイル数</returns>
		public static async Task<int> GetFileCount(string path, string searchPattern) {
			//
			return await Task.Run(() => {
				// Runs on the thread pool and counts recursively with the given pattern. A missing
				// folder or any exception gives 0.
				try {
					if (!Directory.Exists(path)) return 0;
					return Directory.EnumerateFiles(path, searchPattern, SearchOption.AllDirectories).Count();
				} catch (Exception ex) {
					Log.InstallStep(path + "のファイル数検索失敗：" + ex.Message, true);
					return 0;
				}
			});
		}
		#endregion ファイル数チェック

		#region 同値判定
		/// <summary>パス比較処理</summary>
		/// <param name="dirA">フォルダパスA</param>
		/// <param name="dirB">フォルダパスB</param>
		/// <returns>true:同じパス / false:違うパス</returns>
		public static bool IsSameDir(string dirA, string dirB) {
			 // Only trailing separators are removed before a case-insensitive compare. For
			 // example, "C:\App\" and "c:\app" are equal, while "." and ".." segments are not
			 // resolved.
			 var separator = System.IO.Path.DirectorySeparatorChar;
			dirA = dirA.TrimEnd(separator);
			dirB = dirB.TrimEnd(separator);
			return String.Compare(dirA, dirB, true) == 0;
		}
		/// <summary>ファイルパス比較処理</summary>
		/// <param name="fileA">対象のフルファイルパス</param>
		/// <param name="fileB">対象のフルファイルパス</param>
		/// <returns>true:同じ / false:違う</returns>
		public static bool IsSameModlue(string fileA, string fileB) {
			// Both paths are resolved to full paths, with relative ones resolved against the
			// current directory, and then compared case-insensitively.
			string dirA = Path.GetFullPath(fileA);
			string dirB = Path.GetFullPath(fileB);
			return String.Compare(dirA, dirB, true) == 0 ;
		}
		#endregion 同値判定

		#region  ハッシュ値 比較用の処理
		/// <summary>ファイルのハッシュ値を取得</summary>
		/// <param name="filePath">ファイルパス</param>
		public static async Task<string> GetFileHashTaskAsync(string filePath) {
			// Returns the MD5 digest as 32 lowercase hex characters. A missing or unreadable file
			// gives an empty string, which IsSameFileHash treats as a mismatch.
			return await Task.Run(() => {
				//
				if (!System.IO.File.Exists(filePath)) return string.Empty;
				try {
					using (MD5 md5 = MD5.Create())
					using (FileStream fs = System.IO.File.OpenRead(filePath)) {
						return string.Concat(from x in md5.ComputeHash(fs) select string.Format("{0:x2}", x));
					}
				} catch {
					return string.Empty;
				}
			});
		}
		#region multipart_Etag対策
		/// <summary>マルチパートETag判定</summary>
		/// <param name="multipartSplitCount">分割数（判定false時は、0が入る）</param>
		/// <param name="str">判定元ETag取得された文字列を想定</param>
		/// <returns>true:マルチパートETag有り / false:マルチパートETag無し</returns>
		public static bool IsMultipartEtag(out int multipartSplitCount, string str) {
			//はじめに　groupタグマーカの位置を検索
			multipartSplitCount = 0;
			// Reads the text after the last hyphen. For example, "abc-3" returns true with 3,
			// while "abc" and "abc-0" return false. Whenever the result is false, the out value is
			// left at 0.
			int hyphenIndex = str.LastIndexOf('-');
			//見つからなければ終了
			if (hyphenIndex < 0) return false;
			// 分割数がint.Parseできなければ終了
			if (!int.TryParse(str.Substring(hyphenIndex + 1), out multipartSplitCount)) return false;
			// 見つけた数が0以下＝インストールモジュールの容量0＝ないはずなので、終了
			if (multipartSplitCount <= 0) return false;
			// すべてクリアしたら、マルチパートETag有り
			return true;
		}

		/// <summary>
		/// チャンク数から検索元ファイルが、チャンク数を超えているかチェックする処理
		/// </summary>
		/// <param name="size">ファイルサイズ</param>
		/// <param name="multipartSplitCount">ファイルの分割数</param>
		/// <returns>分割数が一致するチャンクサイズ（MB単位）のリスト</returns>
		public static System.Collections.Generic.List<int> GetChunkCount(int size, int multipartSplitCount) {
			// Tries part sizes of 1 to 99 MiB, rounds the part count up, and keeps each size in
			// MiB that gives the expected count. Example: 26,214,400 bytes with count 3 fails at 8
			// MiB (4 parts) and succeeds at 9, 10, 11 and 12 MiB. 13 MiB gives 2 parts, so the
			// result is [9,10,11,12].
			System.Collections.Generic.List<int> ret = new System.Collections.Generic.List<int>();
			// あり得ない大きなチャンク数を足切りに使う（足切り用の数の理由：100 x 1024 x 1024 = 104,857,600バイト）
			int chunkSize = 0;
			for (int cnt = 1; cnt < 100; cnt++) {
				chunkSize = cnt * 1024 * 1024 ;
				int checkMultipartSplitCount = size / chunkSize;
				if ((size - (chunkSize * checkMultipartSplitCount)) != 0) {
					++checkMultipartSplitCount;
				}
				if (checkMultipartSplitCount == multipartSplitCount)
					ret.Add(cnt);
			}
			return ret;
		}
		/// <summary>マルチパートされたETag取得判定</summary>
		/// <param name="filePath">マルチパートされたファイル</param>
		/// <param name="multipartSplitCount">ファイルの分割数</param>
		/// <param name="checkHash">比較元のマルチパートされたETag</param>
		/// <returns>true:同値 / false:同値以外 / ファイル不在は無条件false</returns>
		/// <remarks>さまざまなチャンクか戻り値を調べるぅ</remarks>
		public static bool IsSameMultipartEtag(string filePath, int multipartSplitCount, string checkHash) {
			// One stream is reused for every candidate size, which works because
			// CalculateMultipartEtag rewinds it each time. The first case-insensitive match wins,
			// and a missing file is false.
			if (!System.IO.File.Exists(filePath)) return false;
			using (FileStream stream = System.IO.File.OpenRead(filePath)) {
				//チャンク数を取得
				var chunkCounts = GetChunkCount((int)stream.Length, multipartSplitCount);
				for (int cnt = 0; cnt < chunkCounts.Count; cnt++) {
					int chunkCount = chunkCounts[cnt]; //マルチパートETag作成時のチャンク数
					//計算されて登録された、ETagを再現した値を返す（作り直す）
					string calcMultiPartEtag = CalculateMultipartEtag(stream, chunkCount);
					//同値か
					if (String.Compare(checkHash, calcMultiPartEtag, true) == 0)
						return true;
				}
			}
			return false;
		}
		/// <summary>マルチパートされたETag取得判定（見た目、async専用にした）</summary>
		/// <param name="filePath">マルチパートされたファイル</param>
		/// <param name="multipartSplitCount">ファイルの分割数</param>
		/// <param name="checkHash">比較元のマルチパートされたETag</param>
		/// <returns>true:同値 / false:同値以外 / ファイル不在は無条件false</returns>
		public static async Task<bool> IsSameMultipartEtagTaskAsync(string filePath, int multipartSplitCount, string checkHash) {
			// Runs the synchronous multipart check on the thread pool.
			return await Task.Run(() => {
				return IsSameMultipartEtag(filePath, multipartSplitCount, checkHash);
			});
		}
		#endregion multipart_Etag対策
		/// <summary>共通のハッシュチェック判定処理</summary>
		/// <param name="filePath">検測元のファイルパス</param>
		/// <param name="checkHash">比較元のハッシュ値</param>
		/// <returns>true:同値 / false:同値以外</returns>
		public static async Task<bool> IsSameFileHash(string filePath, string checkHash) {
			// An ETag with a positive number after its last hyphen is treated as multipart.
			// Anything else is compared with the file's plain MD5 hex, ignoring case.
			int multipartSplitCount;
			//マルチパートETag?
			if (IsMultipartEtag(out multipartSplitCount, checkHash)) {
				// チャンク版の、結果を返す。
				return await IsSameMultipartEtagTaskAsync(filePath, multipartSplitCount, checkHash);
			}
			//通常ファイルの検査
			string fileHash = await GetFileHashTaskAsync(filePath);
			if (string.IsNullOrEmpty(fileHash)) return false;
			return String.Compare(checkHash, fileHash, true) == 0;
		}
		/// <summary>マルチパートされたファイルのチェック用の（ドロップバックETag）作る</summary>
		/// <param name="stream">ファイルストリーム</param>
		/// <param name="chunkCount">ファイルの分割数</param>
		/// <returns>マルチパートされたファイルのチェック用の（ドロップバックETag）</returns>
		/// <remarks>マルチチャンクのアップロードAPIを利用して S3 上にファイルをアップロード すると Entity tag（ETag）の内容が、</remarks>
		/// <remarks>以下の方法で算出される値になる。</remarks>
		/// <remarks>※要するに、アップしたファイルをダウンロードしたn時に、ダウンロードしたファイルが壊れていないか、</remarks>
		/// <remarks>書き込み途中だったとかで壊れていないかをチェックする処理です。</remarks>
		public static string CalculateMultipartEtag(Stream stream, int chunkCount) {
			// Hashes each part with MD5, then hashes the joined binary digests and appends "-"
			// plus the part count. Example: a 25 MiB stream with chunkCount 10 gives two 10 MiB
			// parts and a 5 MiB remainder, so the suffix is "-3". A chunkCount of zero or less
			// returns an empty string.
			int chunks = 0;
			if (chunkCount <= 0) return string.Empty;
			int chunkSize = 1024 * 1024 * chunkCount;
			int fileChunkConut = (int)stream.Length / chunkSize;
			long fileChinkSize = stream.Length - (chunkSize * fileChunkConut);
			// Rewinding lets repeated calls on the same stream each start from the first byte.
			stream.Position = 0;
			IEnumerable<byte> rowComputeHashs = new byte[] { };
			using (MD5 md5 = MD5.Create()) {
				for (int cnt = 0; cnt < fileChunkConut; cnt++) {
					byte[] chunkData = new byte[chunkSize];
					stream.Read(chunkData, 0, chunkSize);
					byte[] computeHashValue = md5.ComputeHash(chunkData);
					rowComputeHashs = rowComputeHashs.Concat(computeHashValue);
					++chunks;
				}
				// A final short part is added only when a remainder exists. A length that is an
				// exact multiple of the chunk size adds no extra part.
				if (fileChinkSize != 0) {
					byte[] chunkData = new byte[fileChinkSize];
					stream.Read(chunkData, 0, (int)fileChinkSize);
					byte[] computeHashValue = md5.ComputeHash(chunkData);
					rowComputeHashs = rowComputeHashs.Concat(computeHashValue);
					++chunks;
				}
				return string.Concat(from x in md5.ComputeHash(rowComputeHashs.ToArray()) select string.Format("{0:x2}", x)) + "-" + chunks;
			}
		}
		#endregion ハッシュ値

		#region MDBOファイル専用のチェッキング
		/// <summary>指定元にMDBOファイルが存在するかチェックする処理</summary>
		/// <param name="filename">対象パス</param>
		/// <returns>true:存在 / false:不存在</returns>
		public static bool IsExistMdboFile(string filename) {
			try {
				// Example: for "C:\x\data.db" it lists "data.*" in C:\x and returns true if any
				// name contains "DATA.MDBO" ignoring case, such as "data.mdbo". A path whose own
				// name contains ".MDBO" returns false, and any exception gives false.
				string rootDir = Path.GetDirectoryName(filename);
				string fileName = Path.GetFileNameWithoutExtension(filename);
				// 自分にドットムーベを含む＝式は出さない（そっち側がやってるはず）
				if (Path.GetFileName(filename).ToUpper().Contains(@".MDBO")) return false;
				//
				var fileList = Directory.EnumerateFiles(rootDir, fileName + ".*", SearchOption.TopDirectoryOnly).ToList<string>();
				// 同じディレクトリ上に、自分の名前+.MDBOがあるなら、trueを返す
				return (fileList == null) ? false : fileList.Exists((s) => Path.GetFileName(s).ToUpper().Contains(fileName.ToUpper() + ".MDBO"));
			} catch (Exception) {
				return false;
			}
		}
		#endregion MDBOファイル専用のチェッキング
		#endregion 共通処理
	}
}
