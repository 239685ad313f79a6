/*
 * Shows an exception in a Win32 message box owned by a native window, whose handle is given as a
 * pointer to the HWND__ struct.
 */
using System;
using System.Runtime.InteropServices;

namespace Mery {
	/// <summary>
	/// ネイティブのウィンドウ (HWND の指す先)
	/// </summary>
	public struct HWND__ {
		public int unused;
	}

	internal static class NativeFunctions {
		private const uint MB_ICONERROR = 0x10;

		[DllImport("User32.dll", EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode)]
		private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

		/// <summary>
		/// 例外をウィンドウ hWnd が持つメッセージボックスで表示します
		/// </summary>
		internal static unsafe void ErrorMessage(HWND__* hWnd, Exception e) {
			// The full exception text is the body and the type's full name is the caption; the
			// button result is ignored.
			MessageBox((IntPtr)hWnd, e.ToString(), e.GetType().FullName, MB_ICONERROR);
		}
	}
}
