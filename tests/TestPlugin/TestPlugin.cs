/*
 * Gives the wrapper and editor tests a plug-in built on DllInstanceBase whose calls they can see.
 * Most handlers log their name and arguments through a new Editor on the window they got. The
 * fixed answers of GetName and GetVersion, the throwing OnChar and the echoing OnWndMsg let the
 * tests check both values and failure handling.
 */
using System;
using System.Collections.Generic;
using Mery.DotNetLib;

// Test data: every handler writes what it got to the editor's output bar.
public class TestPlugin : DllInstanceBase {
	/// <summary>
	/// A new Editor per call, bound to whichever window handle the handler was given.
	/// </summary>
	private static void Log(IntPtr hWnd, string text) { new Editor(hWnd).OutputBarWriteln(text); }

	public string GetName() { return "TestPlugin"; }
	public string GetVersion() { return "1.2"; }
	/// <summary>
	/// DllInfoTests reads this tooltip to learn where DllInfo puts the settings file.
	/// </summary>
	public string GetTooltipText() { return new DllInfo().GetDefaultSaveFilePath(); }
	public System.Drawing.Icon GetIcon(int width, int height) { return System.Drawing.SystemIcons.Application; }
	public void OnCommand(IntPtr hWnd) { Log(hWnd, "OnCommand"); }
	public void SetProperty(IntPtr hWnd) { Log(hWnd, "SetProperty"); }
	public void OnSetFocus(IntPtr hWnd) { Log(hWnd, "OnSetFocus"); }
	public void OnCustomBarClosed(IntPtr hWnd, int id, int pos, uint flags) { Log(hWnd, "OnCustomBarClosed " + id); }
	public void OnEvents(IntPtr hWnd, uint nEvent, IntPtr lParam) { Log(hWnd, "OnEvents " + nEvent.ToString("X")); }
	/// <summary>
	/// WrapperTests sends an event carrying 'x' to reach this throw and checks that the plug-in
	/// then stops.
	/// </summary>
	public void OnChar(IntPtr hWnd, char ch) { throw new InvalidOperationException("OnChar " + ch); }
	/// <summary>
	/// Returning true tells the wrapper the key was handled.
	/// </summary>
	public bool OnKeyDown(IntPtr hWnd, int keycode, int repeat, bool previous) { Log(hWnd, "OnKeyDown " + keycode + " " + repeat + " " + previous); return true; }
	public bool OnSysKeyDown(IntPtr hWnd, int keycode, int repeat, bool alt, bool previous) { Log(hWnd, "OnSysKeyDown " + keycode + " " + alt); return true; }
	public bool OnLButtonDown(IntPtr hWnd, int key, int x, int y) { Log(hWnd, "OnLButtonDown " + key + " " + x + "," + y); return true; }
	public bool OnMouseWheel(IntPtr hWnd, int key, int delta, int x, int y) { Log(hWnd, "OnMouseWheel " + key + " " + delta + " " + x + "," + y); return true; }
	public bool OnImeChar(IntPtr hWnd, string input) { Log(hWnd, "OnImeChar " + input); return true; }
	public void OnTimer(IntPtr hWnd, ushort id) { Log(hWnd, "OnTimer " + id); }
	/// <summary>
	/// Asks for window message 0x0010 (WM_CLOSE) only.
	/// </summary>
	public void GetWndMsgList(ref List<uint> map) { map.Add(0x0010); }
	/// <summary>
	/// Clears isContinue and returns wParam as the result, so a test can see both come back.
	/// </summary>
	public IntPtr OnWndMsg(IntPtr hWnd, uint message, UIntPtr wParam, IntPtr lParam, ref bool isContinue) { isContinue = false; return (IntPtr)(long)wParam.ToUInt64(); }
}
