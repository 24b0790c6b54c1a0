/*
 * Loads a native DLL through kernel32, hands out delegates for its exports, and frees it on
 * Dispose; a zero handle means nothing is loaded.
 */
using System;
using System.Runtime.InteropServices;

namespace InsMan.Cmn
{
	/// <summary>
	/// 非管理DLLを管理してくれるクラス
	/// </summary>
	public class UnManagedDll : IDisposable
	{
		IntPtr moduleHandle = IntPtr.Zero;
		

		public UnManagedDll(string lpFileName)
		{
			moduleHandle = LoadLibrary(lpFileName);
			// A failed load only shows a message; the object is still created with a zero handle,
			// so GetProcDelegate later returns null.
			if (moduleHandle == IntPtr.Zero)
			{
				MessageBox.Show(lpFileName + "読込エラー");
			}
		}

		
		[DllImport("kernel32")]
		private static extern IntPtr LoadLibrary(string lpFileName);

		[DllImport("kernel32")]
		private static extern IntPtr GetProcAddress(
			IntPtr hModule, // ライブラリモジュールのハンドル
			string lpProcName // 関数名
		);

		[DllImport("kernel32")]
		private static extern bool FreeLibrary(IntPtr hModule);



		public IntPtr ModuleHandle { get { return moduleHandle; } }
		public T GetProcDelegate<T>(string method) where T : class
		{
			if (moduleHandle == IntPtr.Zero)
			{
				return null;
			}

			// For an export name the DLL lacks, GetProcAddress returns zero, which
			// GetDelegateForFunctionPointer rejects with an exception.
			var p = GetProcAddress(moduleHandle, method);

			var f = Marshal.GetDelegateForFunctionPointer(
				p, typeof(T));
			return f as T;
		}

		public void Dispose()
		{
			if (moduleHandle != System.IntPtr.Zero)
			{
				FreeLibrary(moduleHandle);

				// Clearing the handle makes a second Dispose call do nothing.
				moduleHandle = System.IntPtr.Zero;
			}
		}

	}
}
