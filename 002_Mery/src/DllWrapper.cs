using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Mery {
	///////////////////////////////////////////////////////////////////////////
	//	DLL読み込みクラス
	public class DllModule
	{
		internal delegate void OnDllAttachDelegate(IntPtr hModule);
		internal delegate void OnDllDetachDelegate(IntPtr hModule);
		internal delegate String GetMenuTextDelegate();
		internal delegate String GetStatusMessageDelegate();
		internal delegate String GetTooltipTextDelegate();
		internal delegate System.Drawing.Icon GetIconDelegate(int width, int height);
		internal delegate void OnCommandDelegate(IntPtr hWnd);
		/// <summary>
		/// The U1 return attribute makes each bool cross to native code as a single byte rather
		/// than the default four-byte BOOL; every bool-returning delegate below keeps the same
		/// rule.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool QueryStatusDelegate(IntPtr hWnd, ref bool isChecked);
		internal delegate void OnEventsDelegate(IntPtr hWnd, uint uEvent, IntPtr lParam);
		internal delegate String GetNameDelegate();
		internal delegate String GetVersionDelegate();
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool PreTranslateMessageDelegate(IntPtr hEditorWnd, IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam
			, int time, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool QueryPropertyDelegate(IntPtr hWnd);
		internal delegate void SetPropertyDelegate(IntPtr hWnd);

		internal delegate void OnCreateDelegate(IntPtr hWnd, IntPtr lParam);
		internal delegate void OnCloseDelegate(IntPtr hWnd);
		internal delegate void OnCreateFrameDelegate(IntPtr hWnd);
		internal delegate void OnCloseFrameDelegate(IntPtr hWnd);
		internal delegate void OnSetFocusDelegate(IntPtr hWnd);
		internal delegate void OnKillFocusDelegate(IntPtr hWnd);
		internal delegate void OnFileOpenedDelegate(IntPtr hWnd);
		internal delegate void OnFileSavingDelegate(IntPtr hWnd);
		internal delegate void OnFileSavedDelegate(IntPtr hWnd);
		internal delegate void OnModifiedDelegate(IntPtr hWnd);
		internal delegate void OnCaretMovedDelegate(IntPtr hWnd);
		internal delegate void OnScrollDelegate(IntPtr hWnd);
		internal delegate void OnSelChangedDelegate(IntPtr hWnd);
		internal delegate void OnChangedDelegate(IntPtr hWnd);
		/// <summary>
		/// Marshalled as an unsigned 16-bit value, so the character is passed as one UTF-16 code
		/// unit with no ANSI conversion.
		/// </summary>
		internal delegate void OnCharDelegate(IntPtr hWnd, [MarshalAs(UnmanagedType.U2)] char ch);
		internal delegate void OnModeChangedDelegate(IntPtr hWnd);
		internal delegate void OnDocumentSelectChangedDelegate(IntPtr hWnd);
		internal delegate void OnDocumentCloseDelegate(IntPtr hWnd);
		internal delegate void OnTabMovedDelegate(IntPtr hWnd);
		internal delegate void OnCustomBarClosingDelegate(IntPtr hWnd, int id, int pos, uint flags);
		internal delegate void OnCustomBarClosedDelegate(IntPtr hWnd, int id, int pos, uint flags);
		internal delegate void OnToolBarClosedDelegate(IntPtr hWnd);
		internal delegate void OnToolBarShowDelegate(IntPtr hWnd);
		internal delegate void OnIdleDelegate(IntPtr hWnd);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnMouseMoveDelegate(IntPtr hWnd, int key, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnLButtonDownDelegate(IntPtr hWnd, int key, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnLButtonUpDelegate(IntPtr hWnd, int key, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnLButtonDblClkDelegate(IntPtr hWnd, int key, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnRButtonDownDelegate(IntPtr hWnd, int key, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnRButtonUpDelegate(IntPtr hWnd, int key, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnRButtonDblClkDelegate(IntPtr hWnd, int key, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnMouseWheelDelegate(IntPtr hWnd, int key, int delta, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnKeyDownDelegate(IntPtr hWnd, int keycode, int repeat, [MarshalAs(UnmanagedType.U1)] bool previous);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnKeyUpDelegate(IntPtr hWnd, int keycode);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnSysKeyDownDelegate(IntPtr hWnd, int keycode, int repeat, [MarshalAs(UnmanagedType.U1)] bool alt, [MarshalAs(UnmanagedType.U1)] bool previous);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnSysKeyUpDelegate(IntPtr hWnd, int keycode, [MarshalAs(UnmanagedType.U1)] bool alt);
		/// <summary>
		/// Timer ids are 16-bit unsigned, so only 0 through 65535 can be passed; KillTimer and
		/// AutoTimerProcess take the same type.
		/// </summary>
		internal delegate void OnTimerDelegate(IntPtr hWnd, System.UInt16 id);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnPreTransCharDelegate(IntPtr hWnd, [MarshalAs(UnmanagedType.U2)] char ch, int repeat
			, [MarshalAs(UnmanagedType.U1)] bool alt, [MarshalAs(UnmanagedType.U1)] bool previous, [MarshalAs(UnmanagedType.U1)] bool convert);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnImeCharDelegate(IntPtr hWnd, System.String input);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool KillTimerDelegate(IntPtr hwnd, System.UInt16 timerID, [MarshalAs(UnmanagedType.U1)] bool force);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool AutoTimerProcessDelegate(IntPtr hwnd, System.UInt16 timerID);
		/// <summary>
		/// isContinue is passed by reference so the handler can write a value back to the caller
		/// together with the IntPtr result.
		/// </summary>
		internal delegate IntPtr OnWndMsgDelegate(IntPtr hWnd, uint message, UIntPtr wParam, IntPtr lParam, ref bool isContinue);
		/// <summary>
		/// Receives the list by reference, so the handler can add to the given list or replace it
		/// with a new one.
		/// </summary>
		internal delegate void GetWndMsgListDelegate(ref List<uint> map);

		internal OnDllAttachDelegate OnDllAttach;
		internal OnDllDetachDelegate OnDllDetach;
		internal GetMenuTextDelegate GetMenuText;
		internal GetStatusMessageDelegate GetStatusMessage;
		internal GetTooltipTextDelegate GetTooltipText;
		internal GetIconDelegate GetIcon;
		internal OnCommandDelegate OnCommand;
		internal QueryStatusDelegate QueryStatus;
		internal OnEventsDelegate OnEvents;
		internal GetNameDelegate GetName;
		internal GetVersionDelegate GetVersion;
		internal PreTranslateMessageDelegate PreTranslateMessage;
		internal QueryPropertyDelegate QueryProperty;
		internal SetPropertyDelegate SetProperty;
		internal OnCreateDelegate OnCreate;
		internal OnCloseDelegate OnClose;
		internal OnCreateFrameDelegate OnCreateFrame;
		internal OnCloseFrameDelegate OnCloseFrame;
		internal OnSetFocusDelegate OnSetFocus;
		internal OnKillFocusDelegate OnKillFocus;
		internal OnFileOpenedDelegate OnFileOpened;
		internal OnFileSavingDelegate OnFileSaving;
		internal OnFileSavedDelegate OnFileSaved;
		internal OnModifiedDelegate OnModified;
		internal OnCaretMovedDelegate OnCaretMoved;
		internal OnScrollDelegate OnScroll;
		internal OnSelChangedDelegate OnSelChanged;
		internal OnChangedDelegate OnChanged;
		internal OnCharDelegate OnChar;
		internal OnModeChangedDelegate OnModeChanged;
		internal OnDocumentSelectChangedDelegate OnDocumentSelectChanged;
		internal OnDocumentCloseDelegate OnDocumentClose;
		internal OnTabMovedDelegate OnTabMoved;
		internal OnCustomBarClosingDelegate OnCustomBarClosing;
		internal OnCustomBarClosedDelegate OnCustomBarClosed;
		internal OnToolBarClosedDelegate OnToolBarClosed;
		internal OnToolBarShowDelegate OnToolBarShow;
		internal OnIdleDelegate OnIdle;
		internal OnMouseMoveDelegate OnMouseMove;
		internal OnLButtonDownDelegate OnLButtonDown;
		internal OnLButtonUpDelegate OnLButtonUp;
		internal OnLButtonDblClkDelegate OnLButtonDblClk;
		internal OnRButtonDownDelegate OnRButtonDown;
		internal OnRButtonUpDelegate OnRButtonUp;
		internal OnRButtonDblClkDelegate OnRButtonDblClk;
		internal OnMouseWheelDelegate OnMouseWheel;
		internal OnKeyDownDelegate OnKeyDown;
		internal OnKeyUpDelegate OnKeyUp;
		internal OnSysKeyDownDelegate OnSysKeyDown;
		internal OnSysKeyUpDelegate OnSysKeyUp;
		internal OnTimerDelegate OnTimer;
		internal OnPreTransCharDelegate OnPreTransChar;
		internal OnImeCharDelegate OnImeChar;
		internal KillTimerDelegate KillTimer;
		internal AutoTimerProcessDelegate AutoTimerProcess;
		internal OnWndMsgDelegate OnWndMsg;
		internal GetWndMsgListDelegate GetWndMsgList;

		/// <summary>
		/// Load-path and error state. Clear leaves these fields untouched, so they remain readable
		/// after a failure.
		/// </summary>
		internal String m_WrapDllPath;
		internal String m_DllName;
		internal String m_DllFolder;
		internal String m_ErrorMessage;
		internal String m_InitializeErrorMessage;
		/// <summary>
		/// Holds the plugin object. Clear sets it to null together with the handlers.
		/// </summary>
		internal Object m_Instance;
		internal System.Reflection.Assembly m_Assembly;
		internal System.Drawing.Icon m_Icon;

		/// <summary>
		/// Clear nulls the handlers, instance and icon, but not the strings, so the constructor
		/// sets them itself. Path and name start as empty strings while folder and both error
		/// messages start as null; code reading them has to allow for both empty and null.
		/// </summary>
		internal DllModule() {
			Clear();
			m_WrapDllPath = "";
			m_DllName = "";
			m_DllFolder = null;
			m_ErrorMessage = null;
			m_InitializeErrorMessage = null;
		}
		/// <summary>
		/// Resets every handler slot plus the instance and icon to null. Any handler added to this
		/// class must also be nulled here, or it would survive an error and still be invoked.
		/// m_Assembly, the path strings and the error messages are left unchanged.
		/// </summary>
		internal void Clear() {
			this.OnDllAttach = null;
			this.OnDllDetach = null;
			this.GetMenuText = null;
			this.GetStatusMessage = null;
			this.GetTooltipText = null;
			this.GetIcon = null;
			this.OnCommand = null;
			this.QueryStatus = null;
			this.OnEvents = null;
			this.GetName = null;
			this.GetVersion = null;
			this.PreTranslateMessage = null;
			this.QueryProperty = null;
			this.SetProperty = null;
			this.OnCreate = null;
			this.OnClose = null;
			this.OnCreateFrame = null;
			this.OnCloseFrame = null;
			this.OnSetFocus = null;
			this.OnKillFocus = null;
			this.OnFileOpened = null;
			this.OnFileSaving = null;
			this.OnFileSaved = null;
			this.OnModified = null;
			this.OnCaretMoved = null;
			this.OnScroll = null;
			this.OnSelChanged = null;
			this.OnChanged = null;
			this.OnChar = null;
			this.OnModeChanged = null;
			this.OnDocumentSelectChanged = null;
			this.OnDocumentClose = null;
			this.OnTabMoved = null;
			this.OnCustomBarClosing = null;
			this.OnCustomBarClosed = null;
			this.OnToolBarClosed = null;
			this.OnToolBarShow = null;
			this.OnIdle = null;
			this.OnMouseMove = null;
			this.OnLButtonDown = null;
			this.OnLButtonUp = null;
			this.OnLButtonDblClk = null;
			this.OnRButtonDown = null;
			this.OnRButtonUp = null;
			this.OnRButtonDblClk = null;
			this.OnMouseWheel = null;
			this.OnKeyDown = null;
			this.OnKeyUp = null;
			this.OnSysKeyDown = null;
			this.OnSysKeyUp = null;
			this.OnTimer = null;
			this.OnPreTransChar = null;
			this.OnImeChar = null;
			this.KillTimer = null;
			this.AutoTimerProcess = null;
			this.OnWndMsg = null;
			this.GetWndMsgList = null;
			this.m_Instance = null;
			this.m_Icon = null;
		}
		/// <summary>
		/// Reports a plugin failure. Clear runs first so that every handler slot and the instance
		/// are null before the error is shown; after this the module has no callable handlers and
		/// stays stopped until they are assigned again. Paths and the assembly reference are kept,
		/// since Clear does not touch them.
		/// </summary>
		internal unsafe void ErrorMessage(HWND__* hWnd, System.Exception e) {
			Clear();
			NativeFunctions.ErrorMessage(hWnd, e);
			// Set last, after the native report, so the stored message is present only once the
			// handlers are already gone. Callers can treat a non-null m_ErrorMessage as the
			// stopped state.
			m_ErrorMessage = "エラーが発生したため，動作を停止しました．";
		}
	}

	public class DllWrapper {
		/// <summary>
		/// A single shared module slot, null until it is assigned.
		/// </summary>
		internal static DllModule module = null;
	}
}
