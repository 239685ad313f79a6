/*
 * Loads the MeryRelay plugin into an editor and plays a waiting helper: it writes the helper's
 * window handle and a path to a fixed temp start-info file, then opens a file. The plugin is
 * expected to take and delete that file. It should close the helper once that file's document
 * closes and messages are pumped, or when the editor closes.
 */
using System;
using System.IO;
using Mery.Standin;
using Xunit;

namespace Mery.Tests {
	public class MeryRelayTests {
		static readonly string StartInfo = Path.GetTempPath() + "MeryRelay.txt";
		readonly EditorWindow editor = new EditorWindow();

		public MeryRelayTests() {
			Support.Init();
			// xUnit builds a new instance per test, so each test gets a fresh editor with the
			// plugin loaded.
			editor.Plugins.Add(new Plugin(Path.Combine(Support.BinFolder, "Plugins", "MeryRelay.dll"), IntPtr.Zero));
		}

		/// <summary>Plays the waiting helper: its window, its start info, then the file opened</summary>
		IntPtr Relay(string path) {
			var helper = Support.HelperWindow();
			// The path comes first, then the handle as a decimal number, each line ended with
			// CRLF; the file must exist before LoadFile opens the document.
			File.WriteAllText(StartInfo, path + "\r\n" + (long)helper + "\r\n");
			Assert.True(editor.LoadFile(path));
			return helper;
		}

		[Fact]
		public void FileOpened_TakesTheStartInfoAndDeletesIt() {
			var helper = Relay(Support.TempFile("a"));
			Assert.False(File.Exists(StartInfo));
			editor.SendEvent(EditorWindow.EVENT_CLOSE);
			Assert.Contains(helper, Support.Closed);
		}

		[Fact]
		public void FileOpened_UnreadableStartInfo_IsRetriedAndLeftInPlace() {
			File.WriteAllText(StartInfo, "path\r\nnot a handle");
			var started = DateTime.Now;
			editor.LoadFile(Support.TempFile("a"));
			// The elapsed time shows that the unreadable file is retried for a while before it is
			// left in place.
			Assert.InRange((DateTime.Now - started).TotalSeconds, 1.5, 5);
			Assert.True(File.Exists(StartInfo));
			File.Delete(StartInfo);
			var count = Support.Closed.Count;
			editor.CloseDocument(0);
			Support.Pump(editor, 300);
			editor.SendEvent(EditorWindow.EVENT_CLOSE);
			// No helper was recorded from the bad file, so neither closing the document nor
			// closing the editor closes one.
			Assert.Equal(count, Support.Closed.Count);
		}

		[Fact]
		public void DocumentClose_ClosesTheHelpersOfFilesNoLongerOpen() {
			var a = Relay(Support.TempFile("a"));
			var b = Relay(Support.TempFile("b"));
			editor.CloseDocument(0);
			Assert.DoesNotContain(a, Support.Closed);
			Support.Pump(editor, 300);
			Assert.Contains(a, Support.Closed);
			Assert.DoesNotContain(b, Support.Closed);
		}

		[Fact]
		public void DocumentClose_SameFileRelayedTwice_ClosesBothHelpers() {
			var path = Support.TempFile("a");
			var a = Relay(path);
			var b = Relay(path);
			editor.CloseDocument(1);
			editor.CloseDocument(0);
			Support.Pump(editor, 300);
			Assert.Contains(a, Support.Closed);
			Assert.Contains(b, Support.Closed);
		}

		[Fact]
		public void EditorClose_ClosesEveryRemainingHelper() {
			var a = Relay(Support.TempFile("a"));
			var b = Relay(Support.TempFile("b"));
			editor.SendEvent(EditorWindow.EVENT_CLOSE);
			Assert.Contains(a, Support.Closed);
			Assert.Contains(b, Support.Closed);
		}
	}
}
