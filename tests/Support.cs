using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Mery.Standin;

// The Win32 stand-in keeps one window table, clipboard and timer list per process.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Mery.Tests {
	static class Support {
		public static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;
		public static readonly List<IntPtr> Closed = new List<IntPtr>();
		private static readonly EditorWindow.WndProc helperProc = (hWnd, msg, wParam, lParam) => {
			if (msg == 0x10) Closed.Add(hWnd); // WM_CLOSE
			return IntPtr.Zero;
		};

		static Support() {
			EucJpEncodingProvider.Register();
			var wc = new EditorWindow.WNDCLASS { lpfnWndProc = helperProc, lpszClassName = "TestHelper" };
			EditorWindow.RegisterClass(ref wc);
		}

		public static void Init() { }

		/// <summary>A window that records the WM_CLOSE it gets in Closed</summary>
		public static IntPtr HelperWindow() {
			return EditorWindow.CreateWindowEx(0, "TestHelper", "", 0, 0, 0, 10, 10, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
		}

		public static string TempFile(string text) {
			var path = Path.GetTempFileName();
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>Pumps the editor's timers into its plug-ins for the given time</summary>
		public static void Pump(EditorWindow editor, int ms) {
			for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10)) Program.PumpTimers(editor);
		}

		/// <summary>The ids of the WM_TIMER messages that come due for hWnd within ms</summary>
		public static List<ushort> Timers(IntPtr hWnd, int ms) {
			var ids = new List<ushort>();
			Program.MSG msg;
			for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10))
				while (Program.PeekMessage(out msg, hWnd, 0, 0, 1)) ids.Add((ushort)(long)msg.wParam);
			return ids;
		}
	}
}
