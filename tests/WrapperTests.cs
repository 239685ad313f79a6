/*
 * Loads .NET plug-ins through the wrapper's Plugin class and checks that each call reaches the
 * matching handler, or falls back to a default when the plug-in lacks one. Load adds the plug-in
 * to a new EditorWindow, so handlers that log reach that window's output bar. Output reads and
 * clears the bar, so each check sees only what came after the last read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Mery.DotNetLib;
using Mery.Standin;
using Xunit;

namespace Mery.Tests {
	public class WrapperTests {
		static WrapperTests() { Support.Init(); }

		static Plugin Load(string name, out EditorWindow window) {
			window = new EditorWindow();
			// The plug-in is loaded from Plugins/<name>.dll with a fixed module handle.
			var plugin = new Plugin(Path.Combine(Support.BinFolder, "Plugins", name + ".dll"), (IntPtr)0x6000000);
			window.Plugins.Add(plugin);
			return plugin;
		}

		static string Output(EditorWindow window) {
			var text = new Editor(window.Handle).OutputBarGetText();
			new Editor(window.Handle).OutputBarClear();
			return text;
		}

		[Fact]
		public void Attach_BindsWhatThePluginHasAndNothingElse() {
			EditorWindow window;
			// MeryRelay has only a name: GetMenuText falls back to it, and the calls it does not
			// implement give null or false.
			var relay = Load("MeryRelay", out window);
			Assert.Equal("MeryRelay", relay.Call("GetName"));
			Assert.Equal("MeryRelay", relay.Call("GetMenuText"));
			Assert.Null(relay.Call("GetVersion"));
			Assert.Null(relay.Call("GetStatusMessage"));
			bool check = false;
			Assert.False(relay.QueryStatus(window.Handle, ref check));
			Assert.False((bool)relay.Call("QueryProperty", window.Handle));
			Assert.Null(relay.Call("GetWndMsgList"));
			relay.Call("Detach", relay.Module);
		}

		[Fact]
		public void Attach_MissingPlugin_GivesItsReasonAsStatus() {
			// A wrapper copy with no matching subfolder: its status names the Missing/Missing.dll
			// path it looked for, GetName falls back to the file name, and OnCommand must not
			// throw.
			var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Plugins")).FullName;
			File.Copy(Path.Combine(Support.BinFolder, "DllWrapper.dll"), Path.Combine(folder, "Missing.dll"));
			var plugin = new Plugin(Path.Combine(folder, "Missing.dll"), IntPtr.Zero);
			Assert.Contains(Path.Combine(folder, "Missing", "Missing.dll"), (string)plugin.Call("GetStatusMessage"));
			Assert.Equal("Missing", plugin.Call("GetName"));
			plugin.OnCommand(IntPtr.Zero);
		}

		[Fact]
		public void Questions_AndCommands_ReachThePlugin() {
			EditorWindow window;
			var plugin = Load("TestPlugin", out window);
			Assert.Equal("TestPlugin", plugin.Call("GetName"));
			Assert.Equal("1.2", plugin.Call("GetVersion"));
			Assert.Equal("TestPlugin", plugin.Call("GetMenuText"));
			Assert.EndsWith("TestPlugin.xml", (string)plugin.Call("GetTooltipText"));
			Assert.NotNull(plugin.Call("GetIcon", 16, 16));
			Assert.Null(plugin.Call("GetStatusMessage"));
			bool check = true;
			// QueryStatus returns true and leaves check true.
			Assert.True(plugin.QueryStatus(window.Handle, ref check));
			Assert.True(check);
			plugin.OnCommand(window.Handle);
			Assert.True((bool)plugin.Call("QueryProperty", window.Handle));
			plugin.Call("SetProperty", window.Handle);
			Assert.Equal("OnCommand\nSetProperty\n", Output(window));
		}

		[Fact]
		public void Events_ReachTheirOwnHandlerElseOnEvents() {
			EditorWindow window;
			var plugin = Load("TestPlugin", out window);
			Output(window);
			// The 12-byte block carries the bar id 7 in its first int, which OnCustomBarClosed
			// receives.
			var info = Marshal.AllocHGlobal(12);
			Marshal.WriteInt32(info, 0, 7);
			// 0x10 goes to OnSetFocus and 0x80000 to OnCustomBarClosed; 0x40 has no handler of its
			// own, so OnEvents gets it, logged as "40".
			plugin.OnEvents(window.Handle, 0x10 | 0x40 | 0x80000, info);
			Marshal.FreeHGlobal(info);
			Assert.Equal("OnSetFocus\nOnEvents 40\nOnCustomBarClosed 7\n", Output(window));
		}

		[Fact]
		public void WindowMessages_ReachTheirHandlers() {
			EditorWindow window;
			var plugin = Load("TestPlugin", out window);
			Output(window);
			var h = window.Handle;
			// WM_KEYDOWN: the low word of lParam gives repeat 3, and bit 30 gives previous = True.
			Assert.True(plugin.PreTranslateMessage(h, h, 0x100, (IntPtr)65, (IntPtr)(0x40000000 | 3)));
			// WM_SYSKEYDOWN with 0x25 (37); bit 29 of lParam sets alt to True.
			Assert.True(plugin.PreTranslateMessage(h, h, 0x104, (IntPtr)0x25, (IntPtr)(0x20000000 | 1)));
			// WM_LBUTTONDOWN: the low word 0xFFFB is read as signed, giving x = -5, and the high
			// word gives y = 7.
			Assert.True(plugin.PreTranslateMessage(h, h, 0x201, (IntPtr)1, (IntPtr)((7 << 16) | 0xFFFB)));
			// WM_MOUSEWHEEL: the high word of wParam is the delta -120 and the low word the key
			// state 4; lParam gives x = 3, y = 2.
			Assert.True(plugin.PreTranslateMessage(h, h, 0x20A, (IntPtr)((-120 << 16) | 4), (IntPtr)((2 << 16) | 3)));
			Assert.True(plugin.PreTranslateMessage(h, h, 0x286, (IntPtr)'あ', IntPtr.Zero));
			Assert.True(plugin.PreTranslateMessage(h, h, 0x113, (IntPtr)9, IntPtr.Zero));
			// WM_KEYUP has no handler, so PreTranslateMessage returns false and nothing is logged.
			Assert.False(plugin.PreTranslateMessage(h, h, 0x101, (IntPtr)65, IntPtr.Zero));
			Assert.Equal("OnKeyDown 65 3 True\nOnSysKeyDown 37 True\nOnLButtonDown 1 -5,7\nOnMouseWheel 4 -120 3,2\nOnImeChar あ\nOnTimer 9\n", Output(window));

			Assert.Equal(new List<uint> { 0x10 }, plugin.Call("GetWndMsgList"));
			// Passing an args array lets the ref isContinue come back in args[4].
			var args = new object[] { h, 0x10u, (UIntPtr)5, IntPtr.Zero, true };
			Assert.Equal((IntPtr)5, plugin.Call("OnWndMsg", args));
			Assert.False((bool)args[4]);
		}

		[Fact]
		public void ThrowingHandler_StopsThePlugin() {
			EditorWindow window;
			var plugin = Load("TestPlugin", out window);
			Output(window);
			// Event 0x2000 with 'x' reaches the throwing OnChar. After that the status shows a
			// fixed message, commands and QueryStatus do nothing, and only GetName still answers.
			plugin.OnEvents(window.Handle, 0x2000, (IntPtr)'x');
			Assert.Equal("エラーが発生したため，動作を停止しました．", plugin.Call("GetStatusMessage"));
			plugin.OnCommand(window.Handle);
			bool check = false;
			Assert.False(plugin.QueryStatus(window.Handle, ref check));
			Assert.Equal("TestPlugin", plugin.Call("GetName"));
			Assert.Equal("", Output(window));
		}
	}
}
