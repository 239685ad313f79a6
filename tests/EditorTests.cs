/*
 * Drives the Editor wrapper against an EditorWindow to check its text, position, selection,
 * search, document, display, output-bar and control calls. Each test builds a new window with
 * NewEditor and sets the starting text, so no state carries over between tests. Several tests also
 * hold on to the window to set its colours or plug-in list, or to read what the editor changed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Mery.DotNetLib;
using Mery.Standin;
using Xunit;
using P = Mery.DotNetLib.Editor.Point;

namespace Mery.Tests {
	public class EditorTests {
		static EditorTests() { Support.Init(); }

		static readonly string Long = new string('a', 200); // three view lines of 80 columns

		/// <summary>
		/// Hands back the window too, so a test can set its properties or add plug-ins after the
		/// editor is made.
		/// </summary>
		static Editor NewEditor(string text, out EditorWindow window) {
			window = new EditorWindow();
			var editor = new Editor(window.Handle);
			editor.SetText(text);
			return editor;
		}
		static Editor NewEditor(string text) {
			EditorWindow window;
			return NewEditor(text, out window);
		}

		[Fact]
		public void Text_LinesLengthsSetInsertAndSelection() {
			// GetLength(true) gives 13, the whole text with both line breaks (3+1+3+1+5);
			// GetLength(false) gives 11, two less.
			var e = NewEditor("one\ntwo\nthree");
			Assert.Equal(3, e.GetLines(true));
			Assert.Equal("two", e.GetLine(1, true));
			// The second argument caps the length, so only the first 3 characters of "three" come
			// back.
			Assert.Equal("thr", e.GetLine(2, 3, true));
			Assert.Equal(5, e.GetLineLength(2, true));
			Assert.Equal(13, e.GetLength(true));
			Assert.Equal(11, e.GetLength(false));
			Assert.Equal("one\ntwo\nthree", e.GetText());
			Assert.Equal("one\ntwo\nthree", e.GetTextFast());
			e.SetCaretPos(3, 0, true);
			e.InsertString("!", Editor.INSERT_TYPE.INSERT);
			e.SetCaretPos(0, 1, true);
			e.InsertString("TW", Editor.INSERT_TYPE.OVERWRITE);
			e.SetSelLogical(0, 2, 5, 2);
			Assert.Equal("three", e.GetSelText());
			Assert.Equal("one!\nTWo\nthree", e.GetText());
		}

		[Fact]
		public void Text_LineLongerThanTheBuffer_ReadInFull() {
			// 3000 characters in one line; GetLine, GetSelText and GetTextFast must each return
			// all of it, not a shortened prefix.
			var line = new string('x', 3000);
			var e = NewEditor(line + "\nend");
			Assert.Equal(line, e.GetLine(0, true));
			e.SetSelLogical(0, 0, 3000, 0);
			Assert.Equal(line, e.GetSelText());
			Assert.Equal(line + "\nend", e.GetTextFast());
		}

		[Fact]
		public void Positions_CaretSelectionScrollAndConversions() {
			var e = NewEditor(Long + "\nxyz");
			Assert.Equal(2, e.GetLines(true));
			Assert.Equal(4, e.GetLines(false));
			Assert.Equal(new P(70, 1), e.LogicalToView(150, 0));
			Assert.Equal(new P(150, 0), e.ViewToLogical(70, 1));
			Assert.Equal(new P(1, 3), e.LogicalToView(new P(1, 1)));
			// Serial offset 202 = 200 characters + 1 line break + column 1.
			Assert.Equal(202, e.LogicalToSerial(1, 1));
			Assert.Equal(new P(1, 1), e.SerialToLogical(202));
			Assert.Equal(1, e.LineFromChar(202, true));
			Assert.Equal(3, e.LineFromChar(202, false));
			Assert.Equal(201, e.LineIndex(1, true));
			Assert.Equal(80, e.LineIndex(1, false));

			e.SetCaretPos(2, 1, true);
			Assert.Equal(new P(2, 3), e.GetCaretPos(false));
			Assert.Equal(new P(16, 48), e.GetCaretPosOfScreen());
			Assert.Equal(Editor.SEL_TYPE.NONE, e.GetSelType());
			// The extra true extends the selection: the anchor stays at (2,1) and the caret moves
			// to (0,1). Start and end follow anchor and caret, while top and bottom are put in
			// text order.
			e.SetCaretPosEx(0, 1, true, true);
			Assert.Equal(Editor.SEL_TYPE.CHAR, e.GetSelType());
			Assert.Equal(new P(2, 1), e.GetSelStart(true));
			Assert.Equal(new P(0, 1), e.GetSelEnd(true));
			Assert.Equal(new P(0, 1), e.GetSelTop(true));
			Assert.Equal(new P(2, 1), e.GetSelBottom(true));
			// A negative length selects 3 characters back from the caret at serial 201, i.e. the
			// last two a's and the line break.
			e.SetSelLength(-3);
			Assert.Equal(Long.Substring(198) + "\n", e.GetSelText());
			e.SetSelLength(0);
			Assert.Equal(Editor.SEL_TYPE.NONE, e.GetSelType());
			e.SetSelView(10, 0, 5, 1);
			Assert.Equal(new P(85, 0), e.GetSelEnd(true));
			// SelectAll returns the length it selected: 200 + 1 + 3 = 204.
			Assert.Equal(204, e.SelectAll());
			Assert.Equal(Long + "\nxyz", e.GetSelText());

			e.SetScrollPos(0, 2);
			Assert.Equal(new P(0, 2), e.GetScrollPos());
			e.Select(1, 0, 2, 0, false, Editor.SEL_TYPE.NONE);
			Assert.Equal(Editor.SEL_TYPE.NONE, e.GetSelType());
		}

		[Fact]
		public void Select_Box_OverALongerAndAShorterEndLine() {
			var e = NewEditor("abcdef\nab\nabcdef");
			e.Select(1, 0, 4, 2, true, true);
			Assert.Equal(Editor.SEL_TYPE.BOX, e.GetSelType());
			Assert.Equal("bcd\nb\nbcd", e.GetSelText());
			e.Select(new P(1, 0), new P(4, 1), true, true);
			Assert.Equal(Editor.SEL_TYPE.BOX, e.GetSelType());
			Assert.Equal("bcd\nb", e.GetSelText());
			// With false the end is in view coordinates, which equal logical ones here because no
			// line wraps.
			Assert.Equal(new P(4, 1), e.GetSelEnd(false));
		}

		[Fact]
		public void ViewInfo_WithWrappedLines_RestoresCaretSelectionAndScroll() {
			// Two wrapped lines; GetViewInfo saves the selection, and RestoreViewInfo must bring
			// it back after SelectAll replaced it.
			var e = NewEditor(Long + "\n" + Long);
			e.SetCaretPos(150, 0, true);
			e.SetScrollPos(0, 1);
			Assert.Equal(Long + "\n" + Long, e.GetTextFast());
			Assert.Equal(new P(150, 0), e.GetCaretPos(true));
			Assert.Equal(Editor.SEL_TYPE.NONE, e.GetSelType());
			Assert.Equal(new P(0, 1), e.GetScrollPos());

			e.SetSelLogical(120, 0, 30, 1);
			var info = e.GetViewInfo();
			e.SelectAll();
			e.RestoreViewInfo(info);
			Assert.Equal(new P(120, 0), e.GetSelStart(true));
			Assert.Equal(new P(30, 1), e.GetSelEnd(true));
		}

		[Fact]
		public void FindReplaceConvert() {
			var e = NewEditor("Hello world\nhello World");
			e.SetCaretPos(0, 0, true);
			Assert.True(e.Find("hello", Editor.FIND_FLAG.NEXT | Editor.FIND_FLAG.MATCH_CASE));
			Assert.Equal(new P(0, 1), e.GetSelStart(true));
			Assert.False(e.Find("hello", Editor.FIND_FLAG.NEXT));
			Assert.True(e.Find("hello", Editor.FIND_FLAG.NEXT | Editor.FIND_FLAG.AROUND));
			Assert.Equal(new P(0, 0), e.GetSelStart(true));
			Assert.True(e.Find("w.rld", Editor.FIND_FLAG.NEXT | Editor.FIND_FLAG.REG_EXP));
			Assert.Equal(new P(6, 0), e.GetSelStart(true));
			// "wor" is found as a substring, but ONLY_WORD rejects it because it is never a whole
			// word.
			Assert.True(e.Find("wor", Editor.FIND_FLAG.NEXT) && !e.Find("wor", Editor.FIND_FLAG.NEXT | Editor.FIND_FLAG.ONLY_WORD));

			e.SetCaretPos(0, 0, true);
			// NEXT replaces only the first match from the caret; REPLACE_ALL then changes every
			// "o" on both lines and returns false when nothing matches.
			Assert.True(e.Replace("hello", "Bye", Editor.FIND_FLAG.NEXT));
			Assert.Equal("Bye world\nhello World", e.GetText());
			Assert.True(e.Replace("o", "0", Editor.FIND_FLAG.REPLACE_ALL));
			Assert.Equal("Bye w0rld\nhell0 W0rld", e.GetText());
			Assert.False(e.Replace("zzz", "y", Editor.FIND_FLAG.REPLACE_ALL));

			// The flags are cast to uint; SELECT_ALL makes the upper-casing cover the whole text.
			Assert.True(e.Convert((uint)(Editor.CONVERT_FLAG.MAKE_UPPER | Editor.CONVERT_FLAG.SELECT_ALL)));
			Assert.Equal("BYE W0RLD\nHELL0 W0RLD", e.GetText());
			e.SetSelLogical(0, 0, 3, 0);
			Assert.True(e.Convert((uint)Editor.CONVERT_FLAG.HAN_TO_ZEN));
			Assert.Equal("ＢＹＥ W0RLD", e.GetLine(0, true));
		}

		[Fact]
		public void Regex_MatchFindAndFindAll() {
			var e = NewEditor("");
			// With no replacement the result is the matched text; with "#" it is the input with
			// the first match replaced; REPLACE_ALL replaces every match.
			var match = e.MatchRegex("abc123", @"\d+", null, 0);
			Assert.True(match.hasMatch);
			Assert.Equal("123", match.result);
			Assert.Equal("abc#", e.MatchRegex("abc123", @"\d+", "#", 0).result);
			Assert.Equal("X-X-", e.MatchRegex("a-b-", "[a-z]", "X", Editor.FIND_FLAG.REPLACE_ALL).result);
			Assert.False(e.MatchRegex("abc", @"\d", null, 0).hasMatch);

			// Searching "x12y345" from index 2, \d+ matches only "2", giving start 2, end 3 and
			// next 3.
			var hit = e.FindRegex("x12y345", 2, @"\d+", Editor.FIND_FLAG.REG_EXP);
			Assert.True(hit.hasHit);
			Assert.Equal(new[] { 2, 3, 3 }, new[] { hit.start, hit.end, hit.next });
			Assert.False(e.FindRegex("xyz", @"\d", Editor.FIND_FLAG.REG_EXP).hasHit);
			Assert.Equal(3, e.FindRegexAll("1 22 333", @"\d+", Editor.FIND_FLAG.REG_EXP).Length);
			// Limited to start 0 and 5, only "1" (at 0) and "22" (at 2) are found; "333" starts at
			// 5 and is left out.
			var limited = e.FindRegexAll("1 22 333", 0, 5, @"\d+", Editor.FIND_FLAG.REG_EXP);
			Assert.Equal(new[] { 0, 2 }, Array.ConvertAll(limited, r => r.start));
		}

		[Fact]
		public void MatchRegex_ResultLongerThanTheBuffer_ComesBackWhole() {
			var text = new string('a', 600);
			// Each of the 600 characters is doubled, so the result must come back as all 1200
			// characters.
			var result = NewEditor("").MatchRegex(text, "(.)", "$1$1", Editor.FIND_FLAG.REPLACE_ALL);
			Assert.Equal(1200, result.result.Length);
		}

		[Fact]
		public void Documents_NewOpenSaveCloseActiveModifiedUndoAndCommands() {
			EditorWindow window;
			var e = NewEditor("first", out window);
			var path = Support.TempFile("loaded\ntext");
			// New adds a second document and LoadFile a third that becomes active; the missing
			// file returns false and adds none, giving 3 documents with index 2 active.
			e.New();
			Assert.True(e.LoadFile(path, true));
			Assert.False(e.LoadFile(path + ".missing", true));
			Assert.Equal(3, e.GetDocumentCount());
			Assert.Equal(2, e.GetActiveDocumentIndex());
			Assert.Equal(Path.GetFullPath(path), e.GetDocumentPath());
			Assert.Equal(e.GetDocument(2), e.GetActiveDocument());
			Assert.Equal(1, e.GetDocumentIndex(e.GetDocument(1)));
			Assert.False(e.GetModified());

			e.SetActiveDocument(0);
			Assert.Equal("first", e.GetText());
			// Document 0 counts as modified because of the SetText in NewEditor.
			Assert.True(e.GetModified());
			e.SetModified(false);
			Assert.False(e.GetModified());
			bool check;
			// That same SetText left an undo step, which EmptyUndoBuffer removes.
			Assert.True(e.QueryStatus((uint)Editor.COMMAND_ID.MEID_EDIT_UNDO, out check));
			e.EmptyUndoBuffer();
			Assert.False(e.QueryStatus((uint)Editor.COMMAND_ID.MEID_EDIT_UNDO, out check));
			e.ExecCommand(Editor.COMMAND_ID.MEID_EDIT_SELECT_ALL);
			Assert.Equal("first", e.GetSelText());

			var saved = Path.GetTempFileName();
			Assert.True(e.SaveFile(saved));
			Assert.Equal("first", File.ReadAllText(saved));
			e.SetActiveDocument(e.GetDocument(2));
			e.SetText("changed");
			e.SaveDocument(2);
			Assert.Equal("changed", File.ReadAllText(path));
			// Closing document 0 shifts the others down: the untitled one from New becomes index 0
			// with an empty path.
			e.CloseDocument(0);
			Assert.Equal(2, e.GetDocumentCount());
			Assert.Equal("", e.GetDocumentPath(0));
			Assert.Equal(Path.GetFullPath(path), e.GetDocumentPath(1));

			// GetCmdID looks up the plug-in by the module handle it was given; the first plug-in
			// gets MEID_MY_PLUGINS.
			var module = (IntPtr)0x5000000;
			window.Plugins.Add(new Plugin(Path.Combine(Support.BinFolder, "Plugins", "TestPlugin.dll"), module));
			var id = e.GetCmdID(module);
			Assert.Equal((uint)Editor.COMMAND_ID.MEID_MY_PLUGINS, id);
			Assert.True(e.QueryStatus(id, out check));
			e.ExecCommand(id);
			// Running the command calls TestPlugin.OnCommand, which writes to this editor's output
			// bar.
			Assert.Contains("OnCommand\n", e.OutputBarGetText());
		}

		[Fact]
		public void Modes_ListGetSet() {
			var e = NewEditor("");
			Assert.Equal(EditorWindow.Modes, e.EnumConfig());
			Assert.Equal("Text", e.GetMode());
			e.SetMode("HTML");
			Assert.Equal("HTML", e.GetMode());
		}

		[Fact]
		public void Display_FontColoursVersionsAndWindows() {
			EditorWindow window;
			// Joining 120 null strings with "\n" gives 120 empty lines.
			var e = NewEditor(string.Join("\n", new string[120]), out window);
			// As a Win32 COLORREF (0x00BBGGRR) this is red 0x00, green 0x80 and blue 0xFF, read
			// back with alpha 255.
			window.TextColor = 0x00FF8000;
			// With a non-zero top byte, the background colour reads back with alpha 0.
			window.BackColor = 0x1F000000;
			Assert.Equal("MS Gothic", e.GetFontName());
			Assert.Equal("SHIFTJIS_CHARSET", e.GetCharset());
			Assert.Equal(10, e.GetFontSize());
			var text = e.GetTextColor(Editor.COLOR_TYPE.GENERAL);
			Assert.Equal(new[] { 255, 0, 128, 255 }, new int[] { text.A, text.R, text.G, text.B });
			Assert.Equal(0, e.GetBackColor(Editor.COLOR_TYPE.GENERAL).A);
			Assert.False(e.IsInvertColor());
			Assert.Equal(3, e.GetMargin());
			Assert.Equal(window.Version, e.GetVersion());
			Assert.Equal(window.AppVersion, e.GetAppVersion());
			// 1 marks a half-width character and 2 a full-width one.
			Assert.Equal(1, e.IsCharHalfOrFull('a'));
			Assert.Equal(2, e.IsCharHalfOrFull('あ'));
			e.SetRedraw(false);
			Assert.False(window.Redraw);
			// SetCombied is spelled as the API has it.
			e.SetCombied(false);
			Assert.False(e.IsCombined());
		}

		[Fact]
		public void StatusAndOutputBar() {
			var e = NewEditor("");
			e.SetStatus("ready");
			Assert.Equal("ready", e.GetStatus());
			Assert.False(e.OutputBarOpen());
			Assert.True(e.OutputBarFocus());
			e.OutputBarWrite("a");
			e.OutputBarWriteln("b");
			Assert.Equal("ab\n", e.OutputBarGetText());
			Assert.True(e.OutputBarClear());
			Assert.Equal("", e.OutputBarGetText());
			Assert.True(e.OutputBarClose());
			// After the bar is closed this write returns false, yet all 2000 characters still end
			// up in the bar's text.
			Assert.False(e.OutputBarWrite(new string('x', 2000)));
			Assert.Equal(2000, e.OutputBarGetText().Length);
		}

		[Fact]
		public void Controls_BarsChildCentringAndCoordinates() {
			EditorWindow window;
			var e = NewEditor("", out window);
			// The plug-in is added so its OnCustomBarClosed logs the closed bar's id.
			window.Plugins.Add(new Plugin(Path.Combine(Support.BinFolder, "Plugins", "TestPlugin.dll"), IntPtr.Zero));
			using (var bar = new Panel())
			using (var tool = new Form())
			using (var child = new Panel { Width = 200, Height = 100 }) {
				var barID = e.CustomBarOpen(bar, "bar", Editor.BAR_POS.LEFT);
				Assert.True(barID > 0);
				Assert.True(bar.Visible);
				e.CustomBarClose(barID);
				Assert.Contains("OnCustomBarClosed " + barID, e.OutputBarGetText());

				// Toolbar ids are expected to be higher than the custom bar's id.
				var toolID = e.ToolBarOpen(tool, 0, true);
				Assert.True(toolID > barID);
				Assert.True(e.ToolBarShow(toolID, false));
				Assert.False(e.ToolBarClose(toolID));

				e.SetChild(child);
				// The 200x100 child is centred in the 800x600 window: (800 - 200) / 2 = 300, (600
				// - 100) / 2 = 250.
				e.MoveToCenter(child);
				Assert.Equal(new System.Drawing.Point(300, 250), child.Location);
			}
			// The window is at (100,100), so ScreenToClient takes 100 off each screen coordinate
			// and ClientToScreen adds it back.
			Assert.Equal(new System.Drawing.Rectangle(100, 100, 800, 600), e.GetWindowRect());
			Assert.Equal(new System.Drawing.Point(50, 20), e.ScreenToClient(new System.Drawing.Point(150, 120)));
			Assert.Equal(new System.Drawing.Rectangle(150, 120, 5, 5), e.ClientToScreen(new System.Drawing.Rectangle(50, 20, 5, 5)));
		}
	}
}
