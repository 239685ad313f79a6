/*
 * Binds F5 to a report when constructed. Both the plug-in command and OnKeyDown lead to that
 * report: OnKeyDown passes each key code to the bind table and returns its answer. The report
 * writes the active editor's path, line and character counts, and first line to its status bar.
 */
using System;
using Mery.DotNetLib;

namespace Mery {
	/// <summary>
	/// DotNetLib の例: コマンドまたは F5 キーで、アクティブな文書の行数と文字数をステータスバーに表示します
	/// </summary>
	public class Example : DllInstanceBase {
		private KeyBinds keyBinds = new KeyBinds();

		public Example() {
			keyBinds.Create("Report", (hwnd, bind) => Report()).SetKey(false, false, false, (int)VIRTUAL_KEY.VK_F5);
		}

		public string GetName() {
			return "Example";
		}

		public void OnCommand(IntPtr hWnd) {
			Report();
		}

		public bool OnKeyDown(IntPtr hWnd, int keycode, int repeat, bool previous) {
			return keyBinds.Bind(hWnd, keycode);
		}

		private void Report() {
			var editor = Editor.GetActiveEditor();
			editor.SetStatus(string.Format("{0}: {1} lines, {2} chars, line 1 \"{3}\"",
				editor.GetDocumentPath(), editor.GetLines(true), editor.GetLength(true), editor.GetLine(0, true)));
		}
	}
}
