// STAND-IN for the editor program Mery.exe (see EditorWindow.cs): loads every Plugins/<Name>.dll
// beside it through its own copy of the wrapper, sends the editor's events, pumps due timers into
// the plug-ins, and takes typed commands, one a line, from standard input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Mery.Standin {
	public static class Program {
		[StructLayout(LayoutKind.Sequential)]
		public struct MSG {
			public IntPtr hwnd;
			public uint message;
			public IntPtr wParam, lParam;
			public uint time;
			public int x, y, lPrivate;
		}

		[DllImport("User32.dll", EntryPoint = "PeekMessageW")]
		public static extern bool PeekMessage(out MSG msg, IntPtr hWnd, uint min, uint max, uint remove);

		private static EditorWindow editor;
		private static readonly EditorWindow.WndProc helperProc = HelperProc;
		private static readonly ConcurrentDictionary<IntPtr, string> helpers = new ConcurrentDictionary<IntPtr, string>();

		public static int Main(string[] args) {
			EucJpEncodingProvider.Register();
			editor = new EditorWindow { Echo = Console.WriteLine };
			var wc = new EditorWindow.WNDCLASS { lpfnWndProc = helperProc, lpszClassName = "MeryRelayHelper" };
			EditorWindow.RegisterClass(ref wc);

			var plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
			if (Directory.Exists(plugins)) {
				var paths = Directory.GetFiles(plugins, "*.dll");
				Array.Sort(paths, StringComparer.Ordinal);
				foreach (var path in paths) {
					// Each plug-in gets a made-up module handle, 0x100000 apart from 0x10000000
					// up, where Mery passes the handle that loading the DLL returned.
					editor.Plugins.Add(new Plugin(path, (IntPtr)(0x10000000 + editor.Plugins.Count * 0x100000)));
				}
			}
			editor.SendEvent(EditorWindow.EVENT_CREATE);
			foreach (var file in args) Open(file);

			var lines = new BlockingCollection<string>();
			new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			for (;;) {
				PumpTimers(editor);
				string line;
				if (lines.IsCompleted) break;
				if (!lines.TryTake(out line, 10)) continue;
				if (!Command(line.Trim())) break;
			}
			editor.SendEvent(EditorWindow.EVENT_CLOSE);
			foreach (var plugin in editor.Plugins) plugin.Call("Detach", plugin.Module);
			Console.WriteLine("quit");
			return 0;
		}

		/// <summary>
		/// Hands each due timer to the plug-ins as WM_TIMER, as the editor's message loop does.
		/// </summary>
		public static void PumpTimers(EditorWindow editor) {
			MSG msg;
			// Every message taken off the queue goes only to the plug-ins' PreTranslateMessage and
			// is then dropped; unlike a usual Win32 message loop, nothing calls TranslateMessage
			// or DispatchMessage.
			while (PeekMessage(out msg, IntPtr.Zero, 0, 0, 1 /* PM_REMOVE */)) {
				foreach (var plugin in editor.Plugins.ToArray()) {
					if (plugin.PreTranslateMessage(editor.Handle, msg.hwnd, msg.message, msg.wParam, msg.lParam)) break;
				}
			}
		}

		private static void Open(string file) {
			Console.WriteLine(editor.LoadFile(file) ? "opened " + Path.GetFullPath(file) : "cannot open " + file);
		}

		private static bool Command(string line) {
			var words = line.Split(new[] { ' ' }, 2);
			var arg = words.Length > 1 ? words[1].Trim() : "";
			int n;
			switch (words[0]) {
				case "open":
					Open(arg);
					break;
				case "new":
					editor.NewDocument();
					Console.WriteLine("new document " + editor.ActiveIndex);
					break;
				case "close":
					editor.CloseDocument(int.TryParse(arg, out n) ? n : editor.ActiveIndex);
					Console.WriteLine("closed, " + editor.Documents.Count + " open");
					break;
				case "docs":
					for (int i = 0; i < editor.Documents.Count; i++) {
						var doc = editor.Documents[i];
						Console.WriteLine("{0}{1} {2}{3}", i == editor.ActiveIndex ? "*" : " ", i, doc.Path == "" ? "(untitled)" : doc.Path, doc.Modified ? " (modified)" : "");
					}
					break;
				case "plugins":
					for (int i = 0; i < editor.Plugins.Count; i++) Console.WriteLine("{0} {1}", i, editor.Plugins[i].Describe());
					break;
				case "run":
					if (int.TryParse(arg, out n) && n >= 0 && n < editor.Plugins.Count) {
						EditorWindow.SendMessage(editor.Handle, EditorWindow.ME_FIRST + 18, (IntPtr)(EditorWindow.MEID_MY_PLUGINS + n), IntPtr.Zero);
					}
					break;
				case "props":
					if (int.TryParse(arg, out n) && n >= 0 && n < editor.Plugins.Count) {
						var plugin = editor.Plugins[n];
						if ((bool)plugin.Call("QueryProperty", editor.Handle)) plugin.Call("SetProperty", editor.Handle);
						else Console.WriteLine("no properties");
					}
					break;
				case "key":
					if (int.TryParse(arg, out n)) {
						foreach (var message in new uint[] { 0x100, 0x101 }) {
							foreach (var plugin in editor.Plugins.ToArray()) {
								// The key goes down and then up only to the plug-ins, never to the
								// editor window, whereas in Mery a key no plug-in takes reaches
								// the editor.
								if (plugin.PreTranslateMessage(editor.Handle, editor.Handle, message, (IntPtr)n, (IntPtr)(message == 0x100 ? 1 : unchecked((int)0xC0000001)))) break;
							}
						}
					}
					break;
				case "relay":
					Relay(arg);
					break;
				case "quit":
					return false;
				case "":
					break;
				default:
					Console.WriteLine("unknown command: " + words[0]);
					break;
			}
			return true;
		}

		/// <summary>
		/// Plays the helper program that MeryRelay serves: a window of its own, the start info in
		/// &lt;temp&gt;/MeryRelay.txt (the path, a line break, the window handle), then the file opened.
		/// </summary>
		private static void Relay(string file) {
			var path = Path.GetFullPath(file);
			var hWnd = EditorWindow.CreateWindowEx(0, "MeryRelayHelper", path, 0, 0, 0, 100, 100, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			helpers[hWnd] = path;
			File.WriteAllText(Path.GetTempPath() + "MeryRelay.txt", path + "\r\n" + (long)hWnd);
			Console.WriteLine("helper {0} waits for {1}", (long)hWnd, path);
			Open(path);
		}

		private static IntPtr HelperProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) {
			string path;
			if (msg == 0x10 && helpers.TryRemove(hWnd, out path)) { // WM_CLOSE
				Console.WriteLine("helper {0} closed for {1}", (long)hWnd, path);
				EditorWindow.DestroyWindow(hWnd);
			}
			return IntPtr.Zero;
		}
	}
}
