/*
 * Checks the Clipboard wrapper's text and box flag, including a box marker written by another
 * program. Also checks DllInstanceBase's one-shot timers on a real editor window. The clipboard
 * tests use the system clipboard directly.
 */
using System;
using System.Runtime.InteropServices;
using Mery.DotNetLib;
using Mery.Standin;
using Xunit;

namespace Mery.Tests {
	public class ClipboardAndTimerTests {
		/// <summary>
		/// Runs Support.Init once, before the first test of the class.
		/// </summary>
		static ClipboardAndTimerTests() { Support.Init(); }

		[Fact]
		public void Clipboard_PlainAndBoxText() {
			var clipboard = new Clipboard();
			clipboard.SetText("a\nb", true);
			Assert.True(clipboard.IsBoxing());
			Assert.Equal("a\nb", clipboard.GetText());
			clipboard.SetText("plain");
			Assert.False(clipboard.IsBoxing());
			// A new instance reads the same text, so the text is kept on the system clipboard, not
			// in the object.
			Assert.Equal("plain", new Clipboard().GetText());
		}

		[DllImport("User32.dll")] static extern bool OpenClipboard(IntPtr hWndOwner);
		[DllImport("User32.dll")] static extern bool EmptyClipboard();
		[DllImport("User32.dll")] static extern IntPtr SetClipboardData(uint format, IntPtr hMem);
		[DllImport("User32.dll")] static extern bool CloseClipboard();
		[DllImport("User32.dll", CharSet = CharSet.Unicode)] static extern uint RegisterClipboardFormatW(string formatName);

		[Fact]
		public void Clipboard_BoxMarkerOfAnotherEditor_TextIsTheUnicodeText() {
			Assert.True(OpenClipboard(IntPtr.Zero));
			EmptyClipboard();
			// Once SetClipboardData succeeds, the clipboard owns these memory blocks, so they are
			// not freed here.
			SetClipboardData(13, Marshal.StringToHGlobalUni("a\nb")); // CF_UNICODETEXT
			SetClipboardData(RegisterClipboardFormatW("MSDEVColumnSelect"), Marshal.StringToHGlobalUni(""));
			CloseClipboard();
			var clipboard = new Clipboard();
			Assert.True(clipboard.IsBoxing());
			Assert.Equal("a\nb", clipboard.GetText());
		}

		[Fact]
		public void Timer_RunsItsActionOnceWhenDue() {
			var plugin = new DllInstanceBase();
			var hWnd = new EditorWindow().Handle;
			var runs = 0;
			plugin.SetTimer(hWnd, 7, 50, () => runs++);
			Assert.Equal(0, runs);
			Assert.Equal((ushort)7, Support.Timers(hWnd, 80)[0]);
			// Called directly in place of the window's WM_TIMER handling; the repeat call is false
			// because the record is gone.
			Assert.True(plugin.AutoTimerProcess(hWnd, 7));
			Assert.Equal(1, runs);
			Assert.False(plugin.AutoTimerProcess(hWnd, 7));
			Assert.Empty(Support.Timers(hWnd, 120));
			Assert.False(plugin.AutoTimerProcess(hWnd, 8));
		}

		[Fact]
		public void Timer_KillTimerCancels() {
			var plugin = new DllInstanceBase();
			var hWnd = new EditorWindow().Handle;
			var runs = 0;
			plugin.SetTimer(hWnd, 3, 30, () => runs++);
			Assert.True(plugin.KillTimer(hWnd, 3, false));
			// The second kill is false because the first one removed the record.
			Assert.False(plugin.KillTimer(hWnd, 3, false));
			Assert.Empty(Support.Timers(hWnd, 80));
			Assert.False(plugin.AutoTimerProcess(hWnd, 3));
			Assert.Equal(0, runs);
		}
	}
}
