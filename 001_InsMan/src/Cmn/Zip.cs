/*
 * Wraps DotNetZip for the installer: it packs a directory into an archive with Shift_JIS entry
 * names under one top folder, and it unpacks archives with their first top-level folder stripped,
 * so the contents land directly in the output directory. Each DecompressRoot variant resets the
 * shared static progress counters, hooks ExtractProgress onto the archive, checks every renamed
 * entry with IsInsideDir, deletes any existing target file and then extracts the entry. Exceptions
 * are logged and reported as false. The Task-returning wrappers run the same synchronous work on
 * the thread pool, and CleanUpTmpFile removes leftover *.tmp and *.pendingoverwrite files.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Ionic.Zlib;
using System.Windows;
using static InsMan.Cmn.Config;
using static InsMan.Cmn.File;
using Log = InsMan.Cmn.Log;

namespace InsMan.Cmn
{
	//
	// 概要： zip関連処理クラス
	//
	public static class Zip
	{
		/// <summary>
		/// Used when a caller passes no password; a null or empty pass leaves the archive's
		/// password unset.
		/// </summary>
		private const string defaultPass = "ZIP_PASSWORD_PLACEHOLDER";

		public delegate void ExtractProgressChangedHandler( object sender, ExtractProgressEventArgs e, int progreCount, int totalCount );
		/// <summary>
		/// Starts with an empty handler so the event is not null until InitEventProc clears it;
		/// ExtractProgress invokes with ?. so a cleared event just skips notification.
		/// </summary>
		public static event ExtractProgressChangedHandler OnExtractProgressChanged = delegate ( object a, ExtractProgressEventArgs b, int d, int e ) { };
		/// <summary>
		/// Shared by every decompress call: reset to zero at the start of each DecompressRoot
		/// variant, set to the entry count once the archive is read, and read by ExtractProgress.
		/// </summary>
		private static int totalFileCount = 0;
		private static int progressCount = 0;

		public static BackgroundWorker bkgdWorker = null;

		//
		// 解凍進捗イベントのクリア
		//
		public static void InitEventProc()
		{
			OnExtractProgressChanged = null;
		}

		//
		// 概要： ディレクトリをまるごと圧縮する
		//
		public static bool CompressionTargetDir( string dirPath, string outputFilePath )
		{
			try
			{
				// Entry names are written in Shift_JIS, the encoding the DecompressRoot readers
				// pass in ReadOptions. Every file goes under the single archive folder "rootDir",
				// which DecompressRoot strips again. Any exception, such as a missing source
				// directory, yields false without logging.
				using (ZipFile zipFile = new ZipFile(Config.enc_shift_jis))
				{
					zipFile.CompressionLevel = CompressionLevel.Default;
					zipFile.AddDirectory(dirPath, "rootDir");
					zipFile.Save(outputFilePath);
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		//
		// 概要： 取りのぞかないファイルかどうか判定
		//
		private static bool CleanUpIgnoreFileNames(string fileName)
		{
			var targets = new string[] { "March.tmp" };
			// The match ignores case, so "march.TMP" is also kept by the *.tmp cleanup.
			return Array.Exists(targets, ignore => (String.Compare(ignore, fileName, true) == 0));
		}

		//
		// 概要： 指定したディレクトリ配下のファイルを指定した拡張子のみ削除する
		//
		private static void DeleteTargetFiles(string targetDir, string searchPattern)
		{
			var searchOption = System.IO.SearchOption.AllDirectories;
			// Walks all subdirectories. The first failing delete or enumeration error propagates
			// to CleanUpTmpFile, and files already removed stay deleted.
			foreach (var path in System.IO.Directory.EnumerateFiles( targetDir, searchPattern, searchOption))
			{
				if (!CleanUpIgnoreFileNames(Path.GetFileName(path)))
				{
					File.DeleteFile(path);
				}
			}
		}

		//
		// 概要： 解凍したファイルの一時ファイルを削除する
		//
		public static bool CleanUpTmpFile(string outputdir)
		{
			try
			{
				DeleteTargetFiles(outputdir, "*.tmp");
				DeleteTargetFiles(outputdir, "*.pendingoverwrite");
			}
			catch (Exception e)
			{
				Log.InstallStep(e.Message, true);
				return false;
			}
			return true;
		}
		public static async Task<bool> CleanUpTmpFileTaskAsync(string outputdir)
		{
			return await Task.Run(( ) => CleanUpTmpFile(outputdir));
		}
		//
		// 概要： 最上位フォルダを取りのぞいて解凍する
		//
		public static bool DecompressRoot(Stream zipFile, string output, string pass = defaultPass)
		{
			// The counters are reset before the archive is opened, so progress from an earlier
			// extraction is not carried over.
			totalFileCount = 0;
			progressCount = 0;
			try
			{
				ReadOptions options = new ReadOptions
				{
					StatusMessageWriter = System.Console.Out,
					Encoding = Config.enc_shift_jis
				};

				using (ZipFile zip = ZipFile.Read( zipFile, options ))
				{
					if (!string.IsNullOrEmpty( pass ))
					{
						zip.Password = pass;
					}

					// If no entry is a directory and no name contains '/', the root is empty and
					// the method returns false before anything is extracted.
					var rootDirName = GetFirstDirName(zip);
					if (string.IsNullOrEmpty( rootDirName ))
					{
						return false;
					}
					totalFileCount = zip.Entries.Count();
					zip.ExtractProgress += ExtractProgress;
					zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;

					for (int i = 0; i < zip.Count(); i++)
					{
						ZipEntry item = zip[i];
						// Precondition: every entry starts with the root folder name, because the
						// first rootDirName.Length characters are removed without checking what
						// they are.
						item.FileName = item.FileName.Remove( 0, rootDirName.Length );

						// An entry whose whole name was the root itself becomes empty and is
						// skipped.
						if (string.IsNullOrEmpty( item.FileName ))
						{
							continue;
						}

						// Rejects names that resolve outside output, for example through "..". The
						// throw ends the loop, so entries extracted earlier stay on disk, and the
						// catch returns false.
						if (!IsInsideDir( output, item.FileName ))
						{
							throw new IOException( "展開先フォルダ外のパス：" + item.FileName );
						}

						// 先に既存のファイルを取りのぞいちゃう
						item.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;

						var outputPath = Path.Combine( output, item.FileName );
						if (System.IO.File.Exists( outputPath ))
						{
							File.DeleteFile( outputPath );
						}

						item.Extract(output);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep( zipFile + "の解凍失敗：" + e.Message, true );
				return false;
			}
		}
		/// <summary>
		/// Same steps as the Stream overload, but the archive is read from a file path.
		/// </summary>
		public static bool DecompressRoot(string zipFile, string output, string pass = defaultPass)
		{
			totalFileCount = 0;
			progressCount = 0;
			try
			{
				ReadOptions options = new ReadOptions
				{
					StatusMessageWriter = System.Console.Out,
					Encoding = Config.enc_shift_jis
				};


				using (ZipFile zip = ZipFile.Read( zipFile, options ))
				{
					if (!string.IsNullOrEmpty( pass ))
					{
						zip.Password = pass;
					}

					var rootDirName = GetFirstDirName(zip);
					if (string.IsNullOrEmpty( rootDirName ))
					{
						return false;
					}
					totalFileCount = zip.Entries.Count();
					zip.ExtractProgress += ExtractProgress;
					zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;

					for (int i = 0; i < zip.Count(); i++)
					{
						ZipEntry item = zip[i];
						item.FileName = item.FileName.Remove( 0, rootDirName.Length );

						if (string.IsNullOrEmpty( item.FileName ))
						{
							continue;
						}

						if (!IsInsideDir( output, item.FileName ))
						{
							throw new IOException( "展開先フォルダ外のパス：" + item.FileName );
						}

						// 先に既存のファイルを取りのぞいちゃう
						item.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;

						var outputPath = Path.Combine( output, item.FileName );
						if (System.IO.File.Exists( outputPath ))
						{
							File.DeleteFile( outputPath );
						}

						item.Extract(output);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep( zipFile + "の解凍失敗：" + e.Message, true );
				return false;
			}
		}
		/// <summary>
		/// Like the path overload of DecompressRoot, except that an entry is left untouched when
		/// its target file already exists and its path is a key of overWriteIgnoreFileMap; the
		/// map's values are never read.
		/// </summary>
		public static bool DecompressRootOverWriteIgnore(string zipFile, string output, Dictionary<string, string> overWriteIgnoreFileMap, string pass = defaultPass)
		{
			totalFileCount = 0;
			progressCount = 0;
			try
			{
				ReadOptions options = new ReadOptions
				{
					StatusMessageWriter = System.Console.Out,
					Encoding = Config.enc_shift_jis
				};


				using (ZipFile zip = ZipFile.Read( zipFile, options ))
				{
					if (!string.IsNullOrEmpty( pass ))
					{
						zip.Password = pass;
					}

					var rootDirName = GetFirstDirName(zip);
					if (string.IsNullOrEmpty( rootDirName ))
					{
						return false;
					}
					totalFileCount = zip.Entries.Count();
					zip.ExtractProgress += ExtractProgress;
					zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;

					for (int i = 0; i < zip.Count(); i++)
					{
						ZipEntry item = zip[i];
						item.FileName = item.FileName.Remove( 0, rootDirName.Length );

						if (string.IsNullOrEmpty( item.FileName ))
						{
							continue;
						}

						// 先に既存のファイルを取りのぞいちゃう
						item.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;

						if (!IsInsideDir( output, item.FileName ))
						{
							throw new IOException( "展開先フォルダ外のパス：" + item.FileName );
						}

						var outputPath = Path.Combine( output, item.FileName ).Replace("/", "\\");
						// The map is consulted only when the target exists, so a listed file that
						// is missing is still extracted.
						if (System.IO.File.Exists( outputPath ))
						{
							// 上書き対象外ファイルかどうか
							if (overWriteIgnoreFileMap.ContainsKey( outputPath))
							{
								// 上書き対象外ファイルなので
								continue;
							}

							File.DeleteFile( outputPath );
						}

						item.Extract(output);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep( zipFile + "の解凍失敗：" + e.Message, true );
				return false;
			}
		}

		/// <summary>
		/// Runs the synchronous method on a thread-pool thread and returns its result; progress
		/// events are raised from that worker thread.
		/// </summary>
		public static async Task<bool> DecompressRootTaskAsync(string zipFile, string output, string pass = defaultPass)
		{
			return await Task.Run(( ) => DecompressRoot(zipFile, output, pass));
		}
		public static async Task<bool> DecompressRootOverWriteIgnoreTaskAsync(string zipFile, string output, Dictionary<string, string> overWriteIgnoreFileMap, string pass = defaultPass)
		{
			return await Task.Run(( ) => DecompressRootOverWriteIgnore(zipFile, output, overWriteIgnoreFileMap, pass));
		}
		public static async Task<bool> DecompressRootTaskAsync(Stream stream, string output, string pass = defaultPass)
		{
			return await Task.Run(( ) => DecompressRoot(stream, output, pass));
		}

		//
		// 概要： 解凍処理
		//
		public static void Decompress(string zipFile, string output)
		{
			try
			{
				// Opens without the Shift_JIS options or a password and keeps the archive's own
				// top folder. Every entry is checked before anything is written, so one bad path
				// aborts the extraction with nothing extracted. Failures are only logged, never
				// returned.
				using (ZipFile zip = ZipFile.Read( zipFile ))
				{
					foreach (ZipEntry entry in zip)
					{
						if (!IsInsideDir( output, entry.FileName ))
						{
							throw new IOException( "展開先フォルダ外のパス：" + entry.FileName );
						}
					}
					zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
					zip.ExtractAll( output );
				}
			}
			catch (Exception e)
			{
				Log.InstallStep( zipFile + "の解凍失敗：" + e.Message, true );
			}
		}

		//
		// 概要： エントリの展開先が出力フォルダ配下かどうか判定
		//
		private static bool IsInsideDir(string baseDir, string entryName)
		{
			// An empty baseDir means the current directory. Example: base "C:\out" becomes
			// "C:\out\", and entry "..\x.txt" resolves to "C:\x.txt" and fails. The added
			// separator stops "..\out2\a" ("C:\out2\a") from passing as inside "C:\out".
			string root = Path.GetFullPath( string.IsNullOrEmpty( baseDir ) ? "." : baseDir );
			if (!root.EndsWith( Path.DirectorySeparatorChar.ToString() ))
			{
				root += Path.DirectorySeparatorChar;
			}
			string target = Path.GetFullPath( Path.Combine( root, entryName ) );
			return target.StartsWith( root, StringComparison.OrdinalIgnoreCase );
		}

		// 
		// 概要： 最初の１レイヤー目だけのフォルダ名取得
		//
		private static string GetFirstDirName(ZipFile zip)
		{
			if (zip == null)
			{
				return string.Empty;
			}

			// Picks the first entry that is a directory or has '/' after its first character. For
			// example, "pkg/bin/a.dll" gives index 3 and the root "pkg".
			var firstDir = zip.FirstOrDefault(data => data.IsDirectory || 0 < data.FileName.IndexOf('/'));
			if (firstDir == null)
			{
				return string.Empty;
			}

			string retStr = firstDir.FileName;
			char[] paths = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
			int index = retStr.IndexOfAny( paths );
			// A name that starts with a separator gives index 0 and is returned whole.
			if (0 < index)
			{
				retStr = retStr.Substring(0, index);
			}
			return retStr;
		}

		//
		// 解凍進捗の通知
		//
		public static void ExtractProgress(object sender, ExtractProgressEventArgs e)
		{
			// Bytes-written events report the count of finished entries without changing it, and
			// each after-extract event first increments it. With 3 entries, handlers see (0,3)
			// while the first entry is written and (1,3) once it finishes.
			if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_EntryBytesWritten)
			{
				OnExtractProgressChanged?.Invoke( sender, e, progressCount, totalFileCount );
			}
			else if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_AfterExtractEntry)
			{
				progressCount++;
				OnExtractProgressChanged?.Invoke( sender, e, progressCount, totalFileCount );
			}
		}
	}
}
