// STAND-IN for the editor Mery.exe, which does not run here: one frame window of class
// TChildForm, made through the Win32 stand-in (stubs/win32), holding documents and answering
// the ME_* messages that Editor.cs sends, every answer computed from the documents' text.
// Only what Editor.cs calls; a message it does not know answers 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Mery.Standin {
	/// <summary>
	/// One document: text with "\n" line breaks, caret and anchor as serial positions, a box
	/// selection as two view positions.
	/// </summary>
	public class Document {
		public IntPtr Handle;
		public string Text = "";
		public string Path = "";
		public Encode.EncodeType Encoding = Encode.EncodeType.UTF8;
		public bool Modified;
		public int Anchor, Caret;
		public bool Box;
		public int[] BoxAnchor = new int[2], BoxCaret = new int[2];
		public int ScrollX, ScrollY;
		public string Mode = "Text";
		public Stack<string> Undo = new Stack<string>();
	}

	public class EditorWindow {
		#region Win32

		public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WNDCLASS {
			public uint style;
			public WndProc lpfnWndProc;
			public int cbClsExtra, cbWndExtra;
			public IntPtr hInstance, hIcon, hCursor, hbrBackground;
			public string lpszMenuName, lpszClassName;
		}

		[DllImport("User32.dll", EntryPoint = "RegisterClassW", CharSet = CharSet.Unicode)]
		public static extern ushort RegisterClass(ref WNDCLASS wc);

		[DllImport("User32.dll", EntryPoint = "CreateWindowExW", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style,
			int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

		[DllImport("User32.dll")]
		public static extern bool DestroyWindow(IntPtr hWnd);

		[DllImport("User32.dll")]
		public static extern IntPtr SetParent(IntPtr child, IntPtr parent);

		[DllImport("User32.dll", EntryPoint = "SendMessageW")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		#endregion

		#region Constants

		public const int ME_FIRST = 0x800;
		public const int WRAP = 80;         // a view line holds this many columns
		public const int MEID_EDIT_UNDO = 2098, MEID_EDIT_SELECT_ALL = 2105;
		public const int MEID_EDIT_UPPER_CASE = 2114, MEID_EDIT_LOWER_CASE = 2115, MEID_MY_PLUGINS = 4096 + 3072;
		public const uint EVENT_CREATE = 0x1, EVENT_CLOSE = 0x2, EVENT_FILE_OPENED = 0x40, EVENT_FILE_SAVED = 0x80;
		public const uint EVENT_CHANGED = 0x1000, EVENT_MODE_CHANGED = 0x4000, EVENT_DOC_SEL_CHANGED = 0x8000;
		public const uint EVENT_DOC_CLOSE = 0x10000, EVENT_CUSTOM_BAR_CLOSING = 0x40000, EVENT_CUSTOM_BAR_CLOSED = 0x80000;
		public const uint EVENT_TOOL_BAR_CLOSED = 0x100000, EVENT_TOOL_BAR_SHOW = 0x200000, EVENT_FILE_SAVING = 0x800000;
		public static readonly string[] Modes = { "Text", "C#", "HTML", "JavaScript" };

		#endregion

		#region Settings of the stand-in

		/// <summary>
		/// These are fixed answers: the version, app version, font, colors and invert flag never
		/// change here, whereas Mery reports the values of its running build and its current
		/// settings.
		/// </summary>
		public string AppVersion = "3.0.0 (stand-in)";
		public uint Version = 0x0300;
		public string FontName = "MS Gothic", FontCharset = "SHIFTJIS_CHARSET";
		public int FontSize = 10;
		public uint TextColor = 0x00000000, BackColor = 0x00FFFFFF;
		public bool InvertColor, Combined = true, Redraw = true;

		#endregion

		public readonly IntPtr Handle;
		public readonly List<Document> Documents = new List<Document>();
		public int ActiveIndex;
		public readonly List<Plugin> Plugins = new List<Plugin>();
		public string Status = "", Output = "";
		public bool OutputOpen;
		/// <summary>Called with status-bar and output-bar text (the program echoes it)</summary>
		public Action<string> Echo = text => { };
		private bool shiftDown;
		private readonly Dictionary<int, IntPtr> customBars = new Dictionary<int, IntPtr>();
		private readonly Dictionary<int, bool> toolBars = new Dictionary<int, bool>();
		private int nextBarID = 1;
		private static WndProc proc = Dispatch;
		private static readonly Dictionary<IntPtr, EditorWindow> windows = new Dictionary<IntPtr, EditorWindow>();

		static EditorWindow() {
			var wc = new WNDCLASS { lpfnWndProc = proc, lpszClassName = "TChildForm" };
			RegisterClass(ref wc);
		}

		public EditorWindow() {
			Handle = CreateWindowEx(0, "TChildForm", "Mery", 0x10CF0000, 100, 100, 800, 600, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			windows[Handle] = this;
			NewDocument();
		}

		public Document Active { get { return Documents[ActiveIndex]; } }

		private static IntPtr Dispatch(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) {
			EditorWindow w;
			return windows.TryGetValue(hWnd, out w) ? w.WindowProc(msg, wParam, lParam) : IntPtr.Zero;
		}

		#region Events and plug-ins

		public void SendEvent(uint nEvent, IntPtr lParam) {
			foreach (var plugin in Plugins.ToArray()) plugin.OnEvents(Handle, nEvent, lParam);
		}
		public void SendEvent(uint nEvent) { SendEvent(nEvent, IntPtr.Zero); }

		public Document NewDocument() {
			var doc = new Document { Handle = CreateWindowEx(0, "TDocument", "", 0, 0, 0, 0, 0, Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) };
			Documents.Add(doc);
			SetActive(Documents.Count - 1);
			return doc;
		}

		public bool LoadFile(string path) {
			if (!File.Exists(path)) return false;
			var doc = Documents.Count == 1 && Active.Path == "" && Active.Text == "" && !Active.Modified ? Active : NewDocument();
			doc.Text = new Encode().LoadFromFile(path, out doc.Encoding).Replace("\r\n", "\n").Replace('\r', '\n');
			doc.Path = System.IO.Path.GetFullPath(path);
			doc.Modified = false;
			doc.Undo.Clear();
			doc.Anchor = doc.Caret = 0;
			SendEvent(EVENT_FILE_OPENED);
			return true;
		}

		public bool SaveFile(Document doc, string path) {
			if (string.IsNullOrEmpty(path)) return false;
			SendEvent(EVENT_FILE_SAVING);
			new Encode().SaveToFile(path, doc.Text, doc.Encoding);
			doc.Path = System.IO.Path.GetFullPath(path);
			doc.Modified = false;
			SendEvent(EVENT_FILE_SAVED);
			return true;
		}

		public void CloseDocument(int index) {
			if (index < 0 || index >= Documents.Count) return;
			DestroyWindow(Documents[index].Handle);
			Documents.RemoveAt(index);
			// Mery keeps one document open at the least
			if (Documents.Count == 0) NewDocument();
			if (ActiveIndex >= Documents.Count) ActiveIndex = Documents.Count - 1;
			SendEvent(EVENT_DOC_CLOSE);
			SendEvent(EVENT_DOC_SEL_CHANGED);
		}

		public void SetActive(int index) {
			if (index < 0 || index >= Documents.Count) return;
			ActiveIndex = index;
			SendEvent(EVENT_DOC_SEL_CHANGED);
		}

		#endregion

		#region Positions

		private string[] Lines(Document d) { return d.Text.Split('\n'); }

		/// <summary>serial of the start of logical line y</summary>
		private int LineStart(Document d, int y) {
			int pos = 0;
			for (int i = 0; i < y; i++) pos = d.Text.IndexOf('\n', pos) + 1;
			return pos;
		}

		private int[] SerialToLogical(Document d, int serial) {
			serial = Math.Max(0, Math.Min(serial, d.Text.Length));
			int y = 0, start = 0;
			for (int i = 0; i < serial; i++) if (d.Text[i] == '\n') { y++; start = i + 1; }
			return new[] { serial - start, y };
		}

		private int LogicalToSerial(Document d, int x, int y) {
			var lines = Lines(d);
			y = Math.Max(0, Math.Min(y, lines.Length - 1));
			return LineStart(d, y) + Math.Max(0, Math.Min(x, lines[y].Length));
		}

		/// <summary>
		/// Every line is cut into 80-column view lines whatever the window or settings, whereas
		/// Mery wraps by its own wrap mode, which can also be off; for example, a 170-char line
		/// gives (170 + 79) / 80 = 3 view lines, and an empty line gives 1.
		/// </summary>
		private static int Segments(string line) { return Math.Max(1, (line.Length + WRAP - 1) / WRAP); }

		private int[] LogicalToView(Document d, int x, int y) {
			var lines = Lines(d);
			y = Math.Max(0, Math.Min(y, lines.Length - 1));
			int vy = 0;
			for (int i = 0; i < y; i++) vy += Segments(lines[i]);
			int seg = Math.Min(Math.Max(0, x) / WRAP, Segments(lines[y]) - 1);
			return new[] { x - seg * WRAP, vy + seg };
		}

		private int[] ViewToLogical(Document d, int vx, int vy) {
			var lines = Lines(d);
			int y = 0;
			while (y < lines.Length - 1 && vy >= Segments(lines[y])) vy -= Segments(lines[y++]);
			int seg = Math.Max(0, Math.Min(vy, Segments(lines[y]) - 1));
			return new[] { Math.Min(seg * WRAP + Math.Max(0, vx), lines[y].Length), y };
		}

		private List<string> ViewLines(Document d) {
			var list = new List<string>();
			foreach (var line in Lines(d))
				for (int s = 0; s < Segments(line); s++) list.Add(line.Substring(s * WRAP, Math.Min(WRAP, line.Length - s * WRAP)));
			return list;
		}

		private int[] SerialToKind(Document d, int serial, int kind) {
			var p = SerialToLogical(d, serial);
			return kind == 1 ? p : LogicalToView(d, p[0], p[1]);
		}

		private int KindToSerial(Document d, int x, int y, int kind) {
			if (kind != 1) { var p = ViewToLogical(d, x, y); x = p[0]; y = p[1]; }
			return LogicalToSerial(d, x, y);
		}

		private int[] BoxCorner(Document d, int[] view, int kind) {
			return kind == 1 ? ViewToLogical(d, view[0], view[1]) : view;
		}

		#endregion

		#region Editing

		private void Edit(Document d, string text) {
			d.Undo.Push(d.Text);
			d.Text = text;
			d.Modified = true;
			SendEvent(EVENT_CHANGED);
		}

		private string SelText(Document d) {
			if (d.Box) {
				var rows = ViewLines(d);
				int left = Math.Min(d.BoxAnchor[0], d.BoxCaret[0]), right = Math.Max(d.BoxAnchor[0], d.BoxCaret[0]);
				var sel = new List<string>();
				for (int y = Math.Min(d.BoxAnchor[1], d.BoxCaret[1]); y <= Math.Max(d.BoxAnchor[1], d.BoxCaret[1]) && y < rows.Count; y++)
					sel.Add(left < rows[y].Length ? rows[y].Substring(left, Math.Min(right, rows[y].Length) - left) : "");
				return string.Join("\n", sel);
			}
			return d.Text.Substring(Math.Min(d.Anchor, d.Caret), Math.Abs(d.Caret - d.Anchor));
		}

		private void Select(Document d, int anchor, int caret) {
			d.Box = false;
			d.Anchor = Math.Max(0, Math.Min(anchor, d.Text.Length));
			d.Caret = Math.Max(0, Math.Min(caret, d.Text.Length));
		}

		private void InsertString(Document d, string text, int type) {
			int start = Math.Min(d.Anchor, d.Caret), end = Math.Max(d.Anchor, d.Caret);
			if (start == end && type == 2) {
				// OVERWRITE: overwrites as many chars as it writes, not past the end of the line
				int lineEnd = d.Text.IndexOf('\n', start);
				end = Math.Min(start + text.Length, lineEnd < 0 ? d.Text.Length : lineEnd);
			}
			Edit(d, d.Text.Substring(0, start) + text + d.Text.Substring(end));
			Select(d, start + text.Length, start + text.Length);
		}

		private Regex MakeRegex(string pattern, uint flags) {
			if ((flags & 0x20) == 0) pattern = Regex.Escape(pattern); // REG_EXP
			if ((flags & 0x40) != 0) pattern = @"\b(?:" + pattern + @")\b"; // ONLY_WORD
			return new Regex(pattern, (flags & 0x8) != 0 ? RegexOptions.None : RegexOptions.IgnoreCase); // MATCH_CASE
		}

		private bool Find(Document d, string what, uint flags) {
			var regex = MakeRegex(what, flags);
			var matches = regex.Matches(d.Text).Cast<Match>().ToList();
			Match hit;
			if ((flags & 1) != 0) { // NEXT
				int from = Math.Max(d.Anchor, d.Caret);
				hit = matches.FirstOrDefault(m => m.Index >= from && !(m.Length == 0 && m.Index == from));
				if (hit == null && (flags & 0x80) != 0) hit = matches.FirstOrDefault(); // AROUND
			} else {
				int from = Math.Min(d.Anchor, d.Caret);
				hit = matches.LastOrDefault(m => m.Index < from);
				if (hit == null && (flags & 0x80) != 0) hit = matches.LastOrDefault();
			}
			if (hit == null) return false;
			Select(d, hit.Index, hit.Index + hit.Length);
			return true;
		}

		private bool Replace(Document d, string from, string to, uint flags) {
			var regex = MakeRegex(from, flags);
			string replacement = (flags & 0x20) != 0 ? to : to.Replace("$", "$$");
			if ((flags & 2) == 0) { // one: the selection when it matches, else the next match
				var sel = SelText(d);
				var m = regex.Match(sel);
				if (d.Box || !m.Success || m.Length != sel.Length) {
					if (!Find(d, from, flags | 1)) return false;
					sel = SelText(d);
				}
				InsertString(d, regex.Replace(sel, replacement, 1), 1);
				return true;
			}
			int start = 0, end = d.Text.Length;
			if ((flags & 0x100) != 0) { start = Math.Min(d.Anchor, d.Caret); end = Math.Max(d.Anchor, d.Caret); } // REPLACE_SEL_ONLY
			string part = d.Text.Substring(start, end - start);
			if (!regex.IsMatch(part)) return false;
			string replaced = regex.Replace(part, replacement);
			Edit(d, d.Text.Substring(0, start) + replaced + d.Text.Substring(end));
			Select(d, start, start + replaced.Length);
			return true;
		}

		private static string ConvertText(string text, int how) {
			switch (how) {
				case 0: return text.ToLowerInvariant();
				case 1: return text.ToUpperInvariant();
				case 2: return new string(text.Select(c => c == ' ' ? '\u3000' : c > ' ' && c < 0x7F ? (char)(c + 0xFEE0) : c).ToArray());
				case 3: return new string(text.Select(c => c == '\u3000' ? ' ' : c > 0xFF00 && c < 0xFF5F ? (char)(c - 0xFEE0) : c).ToArray());
				case 4: return Regex.Replace(text, @"\b\w", m => m.Value.ToUpperInvariant());
				default: return text;
			}
		}

		private bool Convert(Document d, uint flags) {
			if ((flags & 0x100) != 0) Select(d, 0, d.Text.Length); // SELECT_ALL
			int start = Math.Min(d.Anchor, d.Caret), end = Math.Max(d.Anchor, d.Caret);
			if (start == end) return false;
			var converted = ConvertText(d.Text.Substring(start, end - start), (int)(flags & 0xFF));
			Edit(d, d.Text.Substring(0, start) + converted + d.Text.Substring(end));
			Select(d, start, start + converted.Length);
			return true;
		}

		#endregion

		#region Marshalling helpers

		private static int[] ReadPoint(IntPtr p) { return new[] { Marshal.ReadInt32(p), Marshal.ReadInt32(p, 4) }; }
		private static void WritePoint(IntPtr p, int[] pt) { Marshal.WriteInt32(p, pt[0]); Marshal.WriteInt32(p, 4, pt[1]); }

		/// <summary>
		/// Writes text into a caller's buffer of cch chars with a terminating NUL; cch 0 asks for
		/// the size needed, terminator included.
		/// </summary>
		private static IntPtr WriteString(IntPtr buffer, long cch, string text) {
			if (cch <= 0 || buffer == IntPtr.Zero) return (IntPtr)(text.Length + 1);
			int n = (int)Math.Min(text.Length, cch - 1);
			var chars = text.ToCharArray(0, n).Concat(new[] { '\0' }).ToArray();
			Marshal.Copy(chars, 0, buffer, chars.Length);
			return (IntPtr)n;
		}

		private static IntPtr Bool(bool b) { return (IntPtr)(b ? 1 : 0); }

		#endregion

		/// <summary>
		/// The window procedure: ME_* messages, and the keys that make a box selection.
		/// </summary>
		public IntPtr WindowProc(uint msg, IntPtr wParam, IntPtr lParam) {
			var d = Active;
			long w = (long)wParam;
			int kind = (int)(w & 0xFFFF);
			switch (msg) {
				case 0x100: case 0x101: // WM_KEYDOWN, WM_KEYUP
					if (w == 0x10) shiftDown = msg == 0x100;
					return IntPtr.Zero;
				case 0x104: // WM_SYSKEYDOWN: Shift+Alt+Left/Right make and grow a box selection
					if (shiftDown && (w == 0x25 || w == 0x27)) {
						if (!d.Box) {
							d.BoxAnchor = SerialToKind(d, d.Anchor, 0);
							d.BoxCaret = SerialToKind(d, d.Caret, 0);
							d.Box = true;
						}
						d.BoxCaret[0] = Math.Max(0, d.BoxCaret[0] + (w == 0x25 ? -1 : 1));
						d.Caret = KindToSerial(d, d.BoxCaret[0], d.BoxCaret[1], 0);
					}
					return IntPtr.Zero;
			}
			if (msg < ME_FIRST || msg > ME_FIRST + 0xFF) return IntPtr.Zero;
			switch ((int)msg - ME_FIRST) {
				case 0: // ME_NEW
					return NewDocument().Handle;
				case 1: { // ME_GET_CMD_ID
					int i = Plugins.FindIndex(p => p.Module == lParam);
					return (IntPtr)(i < 0 ? 0 : MEID_MY_PLUGINS + i);
				}
				case 2: { // ME_QUERY_STATUS
					bool isChecked = false, enabled = true;
					int i = (int)w - MEID_MY_PLUGINS;
					if (i >= 0 && i < Plugins.Count) enabled = Plugins[i].QueryStatus(Handle, ref isChecked);
					else if (w == MEID_EDIT_UNDO) enabled = d.Undo.Count > 0;
					if (lParam != IntPtr.Zero) Marshal.WriteInt32(lParam, isChecked ? 1 : 0);
					return Bool(enabled);
				}
				case 3: // ME_GET_SEL_TEXT
					return WriteString(lParam, w, SelText(d));
				case 4: // ME_GET_LINES
					return (IntPtr)(kind == 1 ? Lines(d).Length : ViewLines(d).Count);
				case 5: { // ME_GET_LINE: GET_LINE_INFO { cch, flags, yLine }
					long cch = (long)Marshal.ReadIntPtr(wParam);
					int flags = Marshal.ReadInt32(wParam, IntPtr.Size);
					int y = (int)(long)Marshal.ReadIntPtr(wParam, IntPtr.Size * 2);
					var lines = flags == 1 ? Lines(d).ToList() : ViewLines(d);
					return WriteString(lParam, cch, y >= 0 && y < lines.Count ? lines[y] : "");
				}
				case 6: { // ME_GET_CARET_POS
					var p = SerialToKind(d, d.Caret, kind == 1 ? 1 : 0);
					if (d.Box && kind != 1) p = (int[])d.BoxCaret.Clone();
					if (kind == 2) p = new[] { p[0] * 8, (p[1] - d.ScrollY) * 16 }; // pixels: 8 x 16 per char
					WritePoint(lParam, p);
					return IntPtr.Zero;
				}
				case 7: // ME_GET_SCROLL_POS
					WritePoint(lParam, new[] { d.ScrollX, d.ScrollY });
					return IntPtr.Zero;
				case 8: // ME_LINE_FROM_CHAR
					return (IntPtr)SerialToKind(d, (int)(long)lParam, kind)[1];
				case 9: { // ME_LINE_INDEX
					int line = (int)(long)lParam;
					return (IntPtr)KindToSerial(d, 0, line, kind);
				}
				case 10: // ME_LOAD_FILE
					return Bool(LoadFile(Marshal.PtrToStringUni(lParam)));
				case 11: { // ME_LOGICAL_TO_SERIAL
					var p = ReadPoint(lParam);
					return (IntPtr)LogicalToSerial(d, p[0], p[1]);
				}
				case 12: { // ME_LOGICAL_TO_VIEW
					var p = ReadPoint(wParam);
					WritePoint(lParam, LogicalToView(d, p[0], p[1]));
					return IntPtr.Zero;
				}
				case 13: // ME_SAVE_FILE
					return Bool(SaveFile(d, Marshal.PtrToStringUni(lParam)));
				case 14: // ME_SERIAL_TO_LOGICAL
					WritePoint(lParam, SerialToLogical(d, (int)w));
					return IntPtr.Zero;
				case 15: { // ME_SET_CARET_POS: high word 1 extends the selection
					var p = ReadPoint(lParam);
					int caret = KindToSerial(d, p[0], p[1], kind);
					Select(d, (w >> 16) == 1 ? d.Anchor : caret, caret);
					return IntPtr.Zero;
				}
				case 16: { // ME_SET_SCROLL_POS
					var p = ReadPoint(lParam);
					d.ScrollX = Math.Max(0, p[0]);
					d.ScrollY = Math.Max(0, Math.Min(p[1], ViewLines(d).Count - 1));
					return IntPtr.Zero;
				}
				case 17: { // ME_VIEW_TO_LOGICAL
					var p = ReadPoint(wParam);
					WritePoint(lParam, ViewToLogical(d, p[0], p[1]));
					return IntPtr.Zero;
				}
				case 18: { // ME_EXEC_COMMAND
					int i = (int)w - MEID_MY_PLUGINS;
					if (i >= 0 && i < Plugins.Count) Plugins[i].OnCommand(Handle);
					else if (w == MEID_EDIT_SELECT_ALL) Select(d, 0, d.Text.Length);
					else if (w == MEID_EDIT_UNDO && d.Undo.Count > 0) { d.Text = d.Undo.Pop(); Select(d, d.Caret, d.Caret); }
					else if (w == MEID_EDIT_UPPER_CASE || w == MEID_EDIT_LOWER_CASE) Convert(d, w == MEID_EDIT_UPPER_CASE ? 1u : 0u);
					return IntPtr.Zero;
				}
				case 19: // ME_GET_MODIFIED
					return Bool(d.Modified);
				case 20: // ME_SET_MODIFIED
					d.Modified = w != 0;
					return IntPtr.Zero;
				case 21: case 22: { // ME_GET_SEL_START, ME_GET_SEL_END
					bool start = msg == ME_FIRST + 21;
					WritePoint(lParam, d.Box ? BoxCorner(d, start ? d.BoxAnchor : d.BoxCaret, kind) : SerialToKind(d, start ? d.Anchor : d.Caret, kind));
					return IntPtr.Zero;
				}
				case 23: // ME_SET_SEL_LENGTH: from the caret; 0 clears
					Select(d, d.Caret, d.Caret + (int)w);
					return IntPtr.Zero;
				case 24: // ME_GET_MODE
					return WriteString(lParam, 260, d.Mode);
				case 25: { // ME_SET_MODE
					var mode = Marshal.PtrToStringUni(lParam);
					if (!Modes.Contains(mode)) return IntPtr.Zero;
					d.Mode = mode;
					SendEvent(EVENT_MODE_CHANGED);
					return (IntPtr)1;
				}
				case 26: // ME_EMPTY_UNDO_BUFFER
					d.Undo.Clear();
					return IntPtr.Zero;
				case 27: // ME_INSERT_STRING
					InsertString(d, Marshal.PtrToStringUni(lParam), kind);
					return IntPtr.Zero;
				case 28: { // ME_SET_SEL_VIEW
					var s = ReadPoint(wParam);
					var e = ReadPoint(lParam);
					Select(d, KindToSerial(d, s[0], s[1], 0), KindToSerial(d, e[0], e[1], 0));
					return IntPtr.Zero;
				}
				case 29: // ME_FIND
					return Bool(Find(d, Marshal.PtrToStringUni(lParam), (uint)w));
				case 30: { // ME_REPLACE: "from\0to\0"
					var from = Marshal.PtrToStringUni(lParam);
					var to = Marshal.PtrToStringUni(lParam + (from.Length + 1) * 2);
					return Bool(Replace(d, from, to, (uint)w));
				}
				case 31: // ME_SET_STATUS
					Status = Marshal.PtrToStringUni(lParam) ?? "";
					Echo("status: " + Status);
					return IntPtr.Zero;
				case 32: // ME_CONVERT
					return Bool(Convert(d, (uint)w));
				case 33: // ME_GET_MARGIN: digits of the line numbers in the gutter
					return (IntPtr)Lines(d).Length.ToString().Length;
				case 34: // ME_GET_VERSION
					return (IntPtr)Version;
				case 35: // ME_REDRAW
					// Only the flag is stored and nothing is ever painted, whereas Mery stops or
					// resumes drawing its edit view on this message.
					Redraw = w != 0;
					return IntPtr.Zero;
				case 36: // ME_GET_SEL_TYPE
					return (IntPtr)(d.Box ? 2 : d.Anchor != d.Caret ? 1 : 0);
				case 37: { // ME_IS_CHAR_HALF_OR_FULL: 1 half width, 2 full width
					char c = (char)w;
					return (IntPtr)(c < 0x1100 || (c >= 0xFF61 && c <= 0xFF9F) ? 1 : 2);
				}
				case 38: // ME_INFO
					return Info(kind, (int)(w >> 16) - 1, lParam);
				case 39: // ME_GET_STATUS
					return WriteString(lParam, w, Status);
				case 40: return CustomBarOpen(lParam); // ME_CUSTOM_BAR_OPEN
				case 41: return CustomBarClose((int)w); // ME_CUSTOM_BAR_CLOSE
				case 42: return MatchRegex(lParam); // ME_MATCH_REGEX
				case 43: return FindRegex(lParam); // ME_FIND_REGEX
				case 44: // ME_ENUM_MODE: names each ending in NUL, then one more NUL
					return WriteString(lParam, w, string.Join("\0", Modes) + "\0");
				case 45: { // ME_TOOL_BAR_OPEN: TOOLBAR_INFO { cbsize, hwndTooBar, hwndClient, nID, nFlags, bVisible }
					int id = nextBarID++;
					IntPtr bar = CreateWindowEx(0, "TToolBar", "", 0, 0, 0, 0, 0, Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
					SetParent(Marshal.ReadIntPtr(lParam, IntPtr.Size * 2), bar);
					Marshal.WriteIntPtr(lParam, IntPtr.Size, bar);
					Marshal.WriteInt32(lParam, IntPtr.Size * 3, id);
					toolBars[id] = Marshal.ReadInt32(lParam, IntPtr.Size * 3 + 8) != 0;
					return (IntPtr)id;
				}
				case 46: { // ME_TOOL_BAR_CLOSE
					bool shown;
					if (!toolBars.TryGetValue((int)w, out shown)) return IntPtr.Zero;
					toolBars.Remove((int)w);
					SendEvent(EVENT_TOOL_BAR_CLOSED);
					return Bool(shown);
				}
				case 47: { // ME_TOOL_BAR_SHOW
					bool shown;
					if (!toolBars.TryGetValue((int)w, out shown)) return IntPtr.Zero;
					toolBars[(int)w] = lParam != IntPtr.Zero;
					SendEvent(EVENT_TOOL_BAR_SHOW);
					return Bool(shown);
				}
				case 48: { // ME_OUTPUT_STRING
					bool wasOpen = OutputOpen;
					if ((w & 8) != 0) Output = "";
					if ((w & 2) != 0) OutputOpen = false;
					if ((w & 5) != 0) OutputOpen = true;
					if (w == 0) {
						var text = Marshal.PtrToStringUni(lParam) ?? "";
						Output += text;
						OutputOpen = true;
						Echo("output: " + text.TrimEnd('\n'));
					}
					return Bool(wasOpen);
				}
				case 49: // ME_GET_OUTPUT_STRING
					return WriteString(lParam, w, Output);
				default:
					return IntPtr.Zero;
			}
		}

		private IntPtr Info(int code, int index, IntPtr lParam) {
			var target = index >= 0 && index < Documents.Count ? Documents[index] : Active;
			switch (code) {
				case 256: return WriteString(lParam, 260, target.Path); // MI_GET_FILE_NAME
				case 257: return WriteString(lParam, 260, AppVersion); // MI_GET_APP_VERSION
				case 258: return Bool(Combined); // MI_IS_WINDOW_COMBINED
				case 259: Combined = lParam != IntPtr.Zero; return IntPtr.Zero; // MI_WINDOW_COMBINE
				case 260: return (IntPtr)Documents.Count; // MI_GET_DOC_COUNT
				case 261: { // MI_INDEX_TO_DOC
					int i = (int)(long)lParam;
					return i >= 0 && i < Documents.Count ? Documents[i].Handle : IntPtr.Zero;
				}
				case 262: return (IntPtr)Documents.FindIndex(doc => doc.Handle == lParam); // MI_DOC_TO_INDEX
				case 263: return (IntPtr)ActiveIndex; // MI_GET_ACTIVE_INDEX
				case 264: SetActive((int)(long)lParam); return IntPtr.Zero; // MI_SET_ACTIVE_INDEX
				case 265: return Active.Handle; // MI_GET_ACTIVE_DOC
				case 266: SetActive(Documents.FindIndex(doc => doc.Handle == lParam)); return IntPtr.Zero; // MI_SET_ACTIVE_DOC
				case 267: CloseDocument(Documents.IndexOf(target)); return IntPtr.Zero; // MI_CLOSE_DOC
				case 268: return Bool(SaveFile(target, target.Path)); // MI_SAVE_DOC
				case 269: return WriteString(lParam, 260, FontName); // MI_GET_FONT_NAME
				case 270: return WriteString(lParam, 260, FontCharset); // MI_GET_FONT_CHARSET
				case 271: return (IntPtr)FontSize; // MI_GET_FONT_SIZE
				case 272: return (IntPtr)(int)TextColor; // MI_GET_TEXT_COLOR
				case 273: return (IntPtr)(int)BackColor; // MI_GET_BACK_COLOR
				case 274: return Bool(InvertColor); // MI_GET_INVERT_COLOR
				default: return IntPtr.Zero;
			}
		}

		/// <summary>
		/// MATCH_REGEX_INFO { cbSize, flags, regex, text, replace, result, cchResult }: the text with
		/// the match replaced (every match with REPLACE_ALL), or the match when there is no replace
		/// string.
		/// </summary>
		private IntPtr MatchRegex(IntPtr info) {
			uint flags = (uint)Marshal.ReadInt32(info, 4);
			var regex = MakeRegex(Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, 8)), flags | 0x20);
			var text = Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, 16)) ?? "";
			IntPtr replacePtr = Marshal.ReadIntPtr(info, 24);
			var match = regex.Match(text);
			if (!match.Success) return IntPtr.Zero;
			string result = replacePtr == IntPtr.Zero ? match.Value
				: regex.Replace(text, Marshal.PtrToStringUni(replacePtr), (flags & 2) != 0 ? -1 : 1);
			WriteString(Marshal.ReadIntPtr(info, 32), (uint)Marshal.ReadInt32(info, 40), result);
			return (IntPtr)1;
		}

		/// <summary>
		/// FIND_REGEX_INFO { cbSize, flags, regex, text, start, end, next }: writes the addresses of
		/// the hit's start and end, and of where the next search starts.
		/// </summary>
		private IntPtr FindRegex(IntPtr info) {
			uint flags = (uint)Marshal.ReadInt32(info, 4);
			var regex = MakeRegex(Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, 8)), flags);
			IntPtr text = Marshal.ReadIntPtr(info, 16);
			var match = regex.Match(Marshal.PtrToStringUni(text) ?? "");
			if (!match.Success) return IntPtr.Zero;
			int next = match.Index + Math.Max(match.Length, 1);
			Marshal.WriteIntPtr(Marshal.ReadIntPtr(info, 24), text + match.Index * 2);
			Marshal.WriteIntPtr(Marshal.ReadIntPtr(info, 32), text + (match.Index + match.Length) * 2);
			Marshal.WriteIntPtr(Marshal.ReadIntPtr(info, 40), text + next * 2);
			return (IntPtr)1;
		}

		/// <summary>
		/// CUSTOM_BAR_INFO { cbsize, hwndCustomBar, hwndClient, title, iPos }
		/// </summary>
		private IntPtr CustomBarOpen(IntPtr info) {
			int id = nextBarID++;
			// The bar gets a fixed 200 by 600 window and iPos is never read, so the closing events
			// also report iPos 0, whereas Mery docks a custom bar at the side that iPos names.
			IntPtr bar = CreateWindowEx(0, "TCustomBar", Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, IntPtr.Size * 3)), 0, 0, 0, 200, 600, Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			SetParent(Marshal.ReadIntPtr(info, IntPtr.Size * 2), bar);
			Marshal.WriteIntPtr(info, IntPtr.Size, bar);
			customBars[id] = bar;
			return (IntPtr)id;
		}

		private IntPtr CustomBarClose(int id) {
			IntPtr bar;
			if (!customBars.TryGetValue(id, out bar)) return IntPtr.Zero;
			// the events' lParam points at { uint nID; int iPos; uint dwFlags; }
			IntPtr closing = Marshal.AllocHGlobal(12);
			Marshal.WriteInt32(closing, 0, id);
			Marshal.WriteInt32(closing, 4, 0);
			Marshal.WriteInt32(closing, 8, 0);
			SendEvent(EVENT_CUSTOM_BAR_CLOSING, closing);
			customBars.Remove(id);
			DestroyWindow(bar);
			SendEvent(EVENT_CUSTOM_BAR_CLOSED, closing);
			Marshal.FreeHGlobal(closing);
			return (IntPtr)1;
		}
	}
}
