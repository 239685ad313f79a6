/*
 * Lets plugin classes run one-shot actions on Win32 timers. SetTimer records an action under a
 * (window, id) key and starts a native timer with no callback, so expiry arrives as WM_TIMER at
 * that window. The window's WM_TIMER handler must call AutoTimerProcess, which kills the timer and
 * runs the action. KillTimer cancels by dropping both the record and the native timer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Mery.DotNetLib {
	/// <summary>
	/// プラグインクラスの基底クラス。DllWrapper は、これを継承した public クラスを読み込み、
	/// 同名のメソッドをエディタからの呼び出しに結び付けます。
	/// </summary>
	public class DllInstanceBase {
		#region Constants

		/// <summary>
		/// 仮想キーコード
		/// </summary>
		public enum VIRTUAL_KEY : int {
			/// <summary>
			/// Values are the standard Win32 virtual-key codes.
			/// </summary>
			VK_BACK = 0x08,
			VK_TAB = 0x09,
			VK_RETURN = 0x0D,
			VK_MENU = 0x12,
			VK_PAUSE = 0x13,
			VK_KANA = 0x15,
			VK_ESCAPE = 0x1B,
			VK_CONVERT = 0x1C,
			VK_NONCONVERT = 0x1D,
			VK_ACCEPT = 0x1E,
			VK_SPACE = 0x20,
			VK_END = 0x23,
			VK_HOME = 0x24,
			VK_LEFT = 0x25,
			VK_UP = 0x26,
			VK_RIGHT = 0x27,
			VK_DOWN = 0x28,
			VK_PRINT = 0x2A,
			VK_INSERT = 0x2D,
			VK_DELETE = 0x2E,
			VK_HELP = 0x2F,
			VK_F1 = 0x70,
			VK_F2 = 0x71,
			VK_F3 = 0x72,
			VK_F4 = 0x73,
			VK_F5 = 0x74,
			VK_F6 = 0x75,
			VK_F7 = 0x76,
			VK_F8 = 0x77,
			VK_F9 = 0x78,
			VK_F10 = 0x79,
			VK_F11 = 0x7A,
			VK_F12 = 0x7B,
			VK_NUMLOCK = 0x90,
			VK_SCROLL = 0x91,
		}

		#endregion

		#region Windows API

		[DllImport("User32.dll", EntryPoint = "SetTimer")]
		private static extern UIntPtr NativeSetTimer(IntPtr hWnd, UIntPtr nIDEvent, uint uElapse, IntPtr lpTimerFunc);

		[DllImport("User32.dll", EntryPoint = "KillTimer")]
		private static extern bool NativeKillTimer(IntPtr hWnd, UIntPtr uIDEvent);

		#endregion

		/// <summary>
		/// タイマー (ウィンドウ, ID) ごとの処理
		/// </summary>
		private Dictionary<KeyValuePair<IntPtr, ushort>, Action> timerProcesses = new Dictionary<KeyValuePair<IntPtr, ushort>, Action>();

		/// <summary>
		/// タイマーを開始し、期限が来たら一度だけ process を実行します (AutoTimerProcess)
		/// </summary>
		public void SetTimer(IntPtr hWnd, ushort id, uint elapse, Action process) {
			// Reusing a window and id replaces the action, and Win32 restarts that timer, so only
			// the new action runs.
			timerProcesses[new KeyValuePair<IntPtr, ushort>(hWnd, id)] = process;
			NativeSetTimer(hWnd, (UIntPtr)id, elapse, IntPtr.Zero);
		}

		/// <summary>
		/// WM_TIMER の処理。SetTimer で登録されたタイマーならば止めて処理を実行し、true を返します
		/// </summary>
		public bool AutoTimerProcess(IntPtr hWnd, ushort id) {
			Action process;
			if (!timerProcesses.TryGetValue(new KeyValuePair<IntPtr, ushort>(hWnd, id), out process)) return false;
			// Killing first stops the repeating WM_TIMER and removes the record, so an action that
			// calls SetTimer with the same id rearms without being undone.
			KillTimer(hWnd, id, false);
			process();
			return true;
		}

		/// <summary>
		/// タイマーを止めて処理を忘れます。force が true ならば登録がなくても Win32 のタイマーを止めます
		/// </summary>
		/// <returns>処理が登録されていた場合は true</returns>
		public bool KillTimer(IntPtr hWnd, ushort id, bool force) {
			var remembered = timerProcesses.Remove(new KeyValuePair<IntPtr, ushort>(hWnd, id));
			// Without force, an unregistered key leaves the native timer running.
			if (remembered || force) NativeKillTimer(hWnd, (UIntPtr)id);
			return remembered;
		}
	}
}
