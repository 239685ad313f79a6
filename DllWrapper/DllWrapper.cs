/*
 * Loads a managed plugin assembly for a native editor and routes the editor's calls into it.
 * Attach derives the plugin folder from the wrapper's own path and loads the assembly from there.
 * It then creates an instance of the first exported class deriving from DllInstanceBase and binds
 * that instance's methods, by name, onto the delegate fields of a DllModule held in one static
 * slot. Every other public entry point of DllWrapper runs through Call, which reads that slot and
 * invokes the bound delegate or a fallback. On any exception, Call clears the module and reports
 * the error, and from then on the entry points return only fallback or default values until Attach
 * runs again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Mery.DotNetLib;

namespace Mery {
	///////////////////////////////////////////////////////////////////////////
	//	DLL読み込みクラス
	public class DllModule
	{
		/// <summary>
		/// Each delegate type fixes the exact signature a plugin method needs in order to be bound
		/// to the field of the same name. Attach binds without throwing on a mismatch, so a method
		/// whose parameters or return type differ leaves that field null and the wrapper uses its
		/// fallback instead.
		/// </summary>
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
		/// <summary>
		/// The wrapper's OnEvents loop passes one event bit at a time here, and only for bits that
		/// have no dedicated handler, so uEvent then has exactly one bit set.
		/// </summary>
		internal delegate void OnEventsDelegate(IntPtr hWnd, uint uEvent, IntPtr lParam);
		internal delegate String GetNameDelegate();
		internal delegate String GetVersionDelegate();
		/// <summary>
		/// Returning true from PreTranslateMessage marks the message as handled and skips the
		/// per-message handlers that would otherwise run.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool PreTranslateMessageDelegate(IntPtr hEditorWnd, IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam
			, int time, int x, int y);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool QueryPropertyDelegate(IntPtr hWnd);
		internal delegate void SetPropertyDelegate(IntPtr hWnd);

		/// <summary>
		/// These handlers match single bits decoded in OnEvent; only OnCreate receives the raw
		/// lParam, while the custom bar handlers get values read through it.
		/// </summary>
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
		/// <summary>
		/// For the mouse handlers, key is the low 32 bits of wParam and x, y are the signed low and
		/// high words of lParam; a true result reports the message as handled.
		/// </summary>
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
		/// <summary>
		/// keycode is the wParam value; repeat comes from bits 0 to 15 of lParam and previous from
		/// bit 30.
		/// </summary>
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
		/// <summary>
		/// input holds a single character taken from the low 16 bits of wParam and turned into a
		/// one-character string.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool OnImeCharDelegate(IntPtr hWnd, System.String input);
		[return: MarshalAs(UnmanagedType.U1)]
		internal delegate bool KillTimerDelegate(IntPtr hwnd, System.UInt16 timerID, [MarshalAs(UnmanagedType.U1)] bool force);
		/// <summary>
		/// A true result means the timer tick was consumed, and OnTimer is then not called for it.
		/// </summary>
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

		/// <summary>
		/// Attach fills each slot by reflection from the plugin method with the same name, so
		/// renaming a field here breaks the match. A slot stays null when no method fits, and every
		/// dispatcher checks for null first.
		/// </summary>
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
		/// <summary>
		/// ResolveFromDllFolder searches this folder for dependent assemblies; Attach sets it
		/// before registering that handler.
		/// </summary>
		internal String m_DllFolder;
		/// <summary>
		/// GetStatusMessage returns this first, then m_InitializeErrorMessage, and only then asks
		/// the plugin.
		/// </summary>
		internal String m_ErrorMessage;
		internal String m_InitializeErrorMessage;
		/// <summary>
		/// Holds the plugin object. Clear sets it to null together with the handlers.
		/// </summary>
		internal Object m_Instance;
		/// <summary>
		/// Set by Attach once the file loads, and it stays set even if a later step of Attach
		/// fails.
		/// </summary>
		internal System.Reflection.Assembly m_Assembly;
		/// <summary>
		/// Keeps the icon last returned by the plugin's GetIcon; Clear drops the reference without
		/// disposing it.
		/// </summary>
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

	/// <summary>
	/// All state lives in the static module slot, so one wrapper holds at most one plugin at a
	/// time.
	/// </summary>
	public class DllWrapper {
		/// <summary>
		/// A single shared module slot, null until it is assigned.
		/// </summary>
		internal static DllModule module = null;

		#region エディタから呼ばれる関数

		/// <summary>
		/// ラッパー自身のファイル名 (Plugins/Name.dll) から Plugins/Name/Name.dll を読み込み、
		/// DllInstanceBase を継承したクラスのメソッドを DllModule の同名のハンドラに結び付けます
		/// </summary>
		public static void Attach(IntPtr hModule, string wrapDllPath) {
			// A fresh module replaces any earlier one, so a repeated Attach drops the previous
			// plugin object and its handlers without calling its OnDllDetach.
			module = new DllModule();
			module.m_WrapDllPath = wrapDllPath;
			module.m_DllName = Path.GetFileNameWithoutExtension(wrapDllPath);
			module.m_DllFolder = Path.Combine(Path.GetDirectoryName(wrapDllPath), module.m_DllName);
			try {
				// 同じラッパーで Attach が繰り返されても、登録は一つだけにします
				AppDomain.CurrentDomain.AssemblyResolve -= ResolveFromDllFolder;
				AppDomain.CurrentDomain.AssemblyResolve += ResolveFromDllFolder;
				// GetFullPath is needed because Assembly.LoadFile accepts only absolute paths. The
				// existence check turns a missing file into a FileNotFoundException whose message
				// becomes the initialization error.
				string dllPath = Path.GetFullPath(Path.Combine(module.m_DllFolder, module.m_DllName + ".dll"));
				if (!File.Exists(dllPath)) throw new FileNotFoundException(dllPath + " が見つかりません", dllPath);
				// LoadFile does not probe the plugin folder for this assembly's dependencies; the
				// AssemblyResolve handler registered above looks there instead.
				module.m_Assembly = Assembly.LoadFile(dllPath);
				// Only exported types are searched, and the first direct or indirect subclass
				// found is used; if several derive from DllInstanceBase, the rest are ignored.
				Type type = Array.Find(module.m_Assembly.GetExportedTypes(), t => t.IsSubclassOf(typeof(DllInstanceBase)));
				if (type == null) throw new TypeLoadException(module.m_DllName + ".dll に DllInstanceBase を継承したクラスがありません");
				// Needs a public parameterless constructor. An exception thrown inside that
				// constructor arrives wrapped in a TargetInvocationException, which is why the
				// catch prefers InnerException.
				module.m_Instance = Activator.CreateInstance(type);
				// Reflection treats internal fields as non-public, so this walk covers every
				// handler slot; the string, object, assembly and icon fields fail the
				// delegate-type test and are skipped.
				foreach (FieldInfo field in typeof(DllModule).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)) {
					if (field.FieldType.IsSubclassOf(typeof(Delegate))) {
						// Binds case-sensitively to an instance method named like the field. It
						// returns null instead of throwing when no method with that name and a
						// matching signature exists, so an absent handler just leaves the slot
						// null.
						field.SetValue(module, Delegate.CreateDelegate(field.FieldType, module.m_Instance, field.Name, false, false));
					}
				}
			} catch (Exception e) {
				// Undoes any handlers bound before the failure so a half-initialised plugin is
				// never called; m_Assembly may still refer to the loaded file.
				module.Clear();
				// The message is only stored and later surfaced through GetStatusMessage;
				// NativeFunctions.ErrorMessage is not called for load failures.
				module.m_InitializeErrorMessage = (e.InnerException ?? e).Message;
				return;
			}
			// Reached only after a complete load; if the plugin's OnDllAttach throws, the
			// exception goes through Call and stops the plugin.
			Call(IntPtr.Zero, m => { if (m.OnDllAttach != null) m.OnDllAttach(hModule); return 0; });
		}

		/// <summary>
		/// Runs for any assembly the domain fails to resolve, not just the plugin's own references.
		/// It looks in the plugin folder for a file named after the simple assembly name, so a
		/// request for Foo.Util with any version checks Foo.Util.dll there.
		/// </summary>
		private static Assembly ResolveFromDllFolder(object sender, ResolveEventArgs args) {
			string path = Path.Combine(module.m_DllFolder, new AssemblyName(args.Name).Name + ".dll");
			// Returning null lets the runtime report the failure or lets other handlers answer.
			return File.Exists(path) ? Assembly.LoadFrom(path) : null;
		}

		public static void Detach(IntPtr hModule) {
			// With no module, or with a stopped one whose handlers are null, this does nothing.
			Call(IntPtr.Zero, m => { if (m.OnDllDetach != null) m.OnDllDetach(hModule); return 0; });
		}

		public static String GetName() {
			// Falls back to the file name without extension, so a plugin without GetName, or one
			// that has been stopped, still has a name.
			return Call(IntPtr.Zero, m => m.GetName != null ? m.GetName() : m.m_DllName);
		}

		public static String GetVersion() {
			return Call(IntPtr.Zero, m => m.GetVersion != null ? m.GetVersion() : null);
		}

		public static String GetMenuText() {
			// Falls back to GetName, which makes a second pass through Call; an exception there is
			// already handled inside that inner call.
			return Call(IntPtr.Zero, m => m.GetMenuText != null ? m.GetMenuText() : GetName());
		}

		public static String GetTooltipText() {
			return Call(IntPtr.Zero, m => m.GetTooltipText != null ? m.GetTooltipText() : null);
		}

		public static System.Drawing.Icon GetIcon(int width, int height) {
			// The returned icon is also kept in m_Icon, replacing any earlier reference; if the
			// handler throws, null is returned.
			return Call(IntPtr.Zero, m => m.GetIcon != null ? (m.m_Icon = m.GetIcon(width, height)) : null);
		}

		public static String GetStatusMessage() {
			// An error message takes precedence, so after a failure the status shows the stop or
			// load error instead of calling the plugin.
			return Call(IntPtr.Zero, m => m.m_ErrorMessage ?? m.m_InitializeErrorMessage ?? (m.GetStatusMessage != null ? m.GetStatusMessage() : null));
		}

		public static void OnCommand(IntPtr hWnd) {
			Call(hWnd, m => { if (m.OnCommand != null) m.OnCommand(hWnd); return 0; });
		}

		public static bool QueryStatus(IntPtr hWnd, ref bool isChecked) {
			// A lambda cannot capture a ref parameter, so the value goes through a local. It is
			// copied back even when Call catches an exception, and in that case enabled is false.
			bool check = isChecked;
			// Without a QueryStatus handler, the command counts as enabled exactly when an
			// OnCommand handler is bound.
			bool enabled = Call(hWnd, m => m.QueryStatus != null ? m.QueryStatus(hWnd, ref check) : m.OnCommand != null);
			isChecked = check;
			return enabled;
		}

		public static bool QueryProperty(IntPtr hWnd) {
			// Without a QueryProperty handler, properties count as available exactly when a
			// SetProperty handler is bound.
			return Call(hWnd, m => m.QueryProperty != null ? m.QueryProperty(hWnd) : m.SetProperty != null);
		}

		public static void SetProperty(IntPtr hWnd) {
			Call(hWnd, m => { if (m.SetProperty != null) m.SetProperty(hWnd); return 0; });
		}

		/// <summary>
		/// 立っているイベントのビットごとに、そのハンドラを、なければ OnEvents を呼びます
		/// </summary>
		public static void OnEvents(IntPtr hWnd, uint nEvent, IntPtr lParam) {
			Call(hWnd, m => {
				// Bits are tested from lowest to highest. For nEvent 0x41, the handler for 0x1
				// runs, then the one for 0x40, each falling back to OnEvents when missing. An
				// exception at one bit ends the loop, so later bits are not delivered.
				for (int bit = 0; bit < 32; bit++) {
					uint ev = 1u << bit;
					if ((nEvent & ev) != 0 && !OnEvent(m, hWnd, ev, lParam) && m.OnEvents != null) m.OnEvents(hWnd, ev, lParam);
				}
				return 0;
			});
		}

		private static bool OnEvent(DllModule m, IntPtr hWnd, uint ev, IntPtr lParam) {
			switch (ev) {
				// Returns true only when a dedicated handler exists and ran; false sends the bit
				// on to the general OnEvents handler.
				case 0x1: if (m.OnCreate == null) return false; m.OnCreate(hWnd, lParam); return true;
				case 0x2: if (m.OnClose == null) return false; m.OnClose(hWnd); return true;
				case 0x4: if (m.OnCreateFrame == null) return false; m.OnCreateFrame(hWnd); return true;
				case 0x8: if (m.OnCloseFrame == null) return false; m.OnCloseFrame(hWnd); return true;
				case 0x10: if (m.OnSetFocus == null) return false; m.OnSetFocus(hWnd); return true;
				case 0x20: if (m.OnKillFocus == null) return false; m.OnKillFocus(hWnd); return true;
				case 0x40: if (m.OnFileOpened == null) return false; m.OnFileOpened(hWnd); return true;
				case 0x80: if (m.OnFileSaved == null) return false; m.OnFileSaved(hWnd); return true;
				case 0x100: if (m.OnModified == null) return false; m.OnModified(hWnd); return true;
				case 0x200: if (m.OnCaretMoved == null) return false; m.OnCaretMoved(hWnd); return true;
				case 0x400: if (m.OnScroll == null) return false; m.OnScroll(hWnd); return true;
				case 0x800: if (m.OnSelChanged == null) return false; m.OnSelChanged(hWnd); return true;
				case 0x1000: if (m.OnChanged == null) return false; m.OnChanged(hWnd); return true;
				// The character code is taken from lParam and narrowed to one 16-bit char.
				case 0x2000: if (m.OnChar == null) return false; m.OnChar(hWnd, (char)lParam); return true;
				case 0x4000: if (m.OnModeChanged == null) return false; m.OnModeChanged(hWnd); return true;
				case 0x8000: if (m.OnDocumentSelectChanged == null) return false; m.OnDocumentSelectChanged(hWnd); return true;
				case 0x10000: if (m.OnDocumentClose == null) return false; m.OnDocumentClose(hWnd); return true;
				case 0x20000: if (m.OnTabMoved == null) return false; m.OnTabMoved(hWnd); return true;
				case 0x40000: if (m.OnCustomBarClosing == null) return false;
					// lParam must point to three 32-bit values whenever this bit is set and a
					// handler exists: id at byte offset 0, pos at 4 and flags at 8.
					m.OnCustomBarClosing(hWnd, Marshal.ReadInt32(lParam, 0), Marshal.ReadInt32(lParam, 4), (uint)Marshal.ReadInt32(lParam, 8)); return true;
				case 0x80000: if (m.OnCustomBarClosed == null) return false;
					m.OnCustomBarClosed(hWnd, Marshal.ReadInt32(lParam, 0), Marshal.ReadInt32(lParam, 4), (uint)Marshal.ReadInt32(lParam, 8)); return true;
				case 0x100000: if (m.OnToolBarClosed == null) return false; m.OnToolBarClosed(hWnd); return true;
				case 0x200000: if (m.OnToolBarShow == null) return false; m.OnToolBarShow(hWnd); return true;
				case 0x400000: if (m.OnIdle == null) return false; m.OnIdle(hWnd); return true;
				// The case order does not follow bit order, but each bit is matched on its own, so
				// reordering cases has no effect.
				case 0x800000: if (m.OnFileSaving == null) return false; m.OnFileSaving(hWnd); return true;
				// Bits with no case here, 0x1000000 and above, always go to OnEvents.
				default: return false;
			}
		}

		/// <summary>
		/// PreTranslateMessage ハンドラの後、メッセージごとのハンドラに渡します
		/// </summary>
		/// <returns>ハンドラがメッセージを処理した場合は true</returns>
		public static bool PreTranslateMessage(IntPtr hEditorWnd, IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam
			, int time, int x, int y) {
			return Call(hEditorWnd, m => {
				if (m.PreTranslateMessage != null && m.PreTranslateMessage(hEditorWnd, hWnd, message, wParam, lParam, time, x, y)) return true;
				// Only the low 32 bits of wParam and lParam are used. Every value below is decoded
				// from the same l, and each case uses only the values that fit its message.
				int w = (int)(long)wParam, l = (int)(long)lParam;
				// For mouse messages, l packs signed coordinates, so 0x00C80064 gives x 100 and y
				// 200; for keyboard messages, the same low word is the repeat count.
				int repeat = l & 0xFFFF, mx = (short)l, my = (short)(l >> 16);
				// These are the keyboard flag bits of lParam: bit 29 gives alt, bit 30 gives
				// previous, and bit 31, the sign bit, gives convert.
				bool alt = (l & 0x20000000) != 0, previous = (l & 0x40000000) != 0, convert = l < 0;
				switch (message) {
					// Message ids are the standard Win32 values: 0x100 to 0x106 for keyboard
					// (WM_KEYDOWN, WM_KEYUP, WM_CHAR, WM_SYSKEYDOWN, WM_SYSKEYUP, WM_SYSCHAR),
					// 0x113 for WM_TIMER, 0x200 to 0x20A for mouse and 0x286 for WM_IME_CHAR.
					// Keyboard and mouse handlers receive the editor window, not the message
					// target.
					case 0x100: return m.OnKeyDown != null && m.OnKeyDown(hEditorWnd, w, repeat, previous);
					case 0x101: return m.OnKeyUp != null && m.OnKeyUp(hEditorWnd, w);
					// WM_CHAR and WM_SYSCHAR share one handler, and the character is the low 16
					// bits of wParam.
					case 0x102: case 0x106: return m.OnPreTransChar != null && m.OnPreTransChar(hEditorWnd, (char)w, repeat, alt, previous, convert);
					case 0x104: return m.OnSysKeyDown != null && m.OnSysKeyDown(hEditorWnd, w, repeat, alt, previous);
					case 0x105: return m.OnSysKeyUp != null && m.OnSysKeyUp(hEditorWnd, w, alt);
					// Unlike the others, timer handlers get the target window hWnd. The id is the
					// low 16 bits of wParam, so 0x10005 becomes 5. AutoTimerProcess sees the tick
					// first, OnTimer runs only if it declines, and OnTimer's presence alone makes
					// the message count as handled.
					case 0x113:
						if (m.AutoTimerProcess != null && m.AutoTimerProcess(hWnd, (ushort)w)) return true;
						if (m.OnTimer == null) return false;
						m.OnTimer(hWnd, (ushort)w);
						return true;
					case 0x200: return m.OnMouseMove != null && m.OnMouseMove(hEditorWnd, w, mx, my);
					case 0x201: return m.OnLButtonDown != null && m.OnLButtonDown(hEditorWnd, w, mx, my);
					case 0x202: return m.OnLButtonUp != null && m.OnLButtonUp(hEditorWnd, w, mx, my);
					case 0x203: return m.OnLButtonDblClk != null && m.OnLButtonDblClk(hEditorWnd, w, mx, my);
					case 0x204: return m.OnRButtonDown != null && m.OnRButtonDown(hEditorWnd, w, mx, my);
					case 0x205: return m.OnRButtonUp != null && m.OnRButtonUp(hEditorWnd, w, mx, my);
					case 0x206: return m.OnRButtonDblClk != null && m.OnRButtonDblClk(hEditorWnd, w, mx, my);
					// key is only the low word of wParam and delta is its signed high word, so a
					// wParam of 0xFF880008 gives key 8 and delta -120.
					case 0x20A: return m.OnMouseWheel != null && m.OnMouseWheel(hEditorWnd, w & 0xFFFF, (short)(w >> 16), mx, my);
					// Only the low 16 bits of wParam become the one-character string.
					case 0x286: return m.OnImeChar != null && m.OnImeChar(hEditorWnd, ((char)w).ToString());
					default: return false;
				}
			});
		}

		/// <summary>
		/// プラグインがエディタのウィンドウから受け取りたいメッセージの一覧
		/// </summary>
		public static List<uint> GetWndMsgList() {
			return Call(IntPtr.Zero, m => {
				// No handler gives null rather than an empty list, so callers can tell "no list"
				// from an empty one.
				if (m.GetWndMsgList == null) return null;
				var list = new List<uint>();
				// The handler may fill the fresh list or replace it; whatever the reference holds
				// afterwards, even null, is returned.
				m.GetWndMsgList(ref list);
				return list;
			});
		}

		public static IntPtr OnWndMsg(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam, ref bool isContinue) {
			bool next = isContinue;
			// As in QueryStatus, the ref flag is copied through a local. Without a handler, the
			// result is IntPtr.Zero and isContinue comes back unchanged.
			IntPtr result = Call(hWnd, m => m.OnWndMsg != null ? m.OnWndMsg(hWnd, msg, wParam, lParam, ref next) : IntPtr.Zero);
			isContinue = next;
			return result;
		}

		/// <summary>
		/// ハンドラを呼びます。例外が起きたらエラーを表示してプラグインを止めます
		/// </summary>
		private static unsafe T Call<T>(IntPtr hWnd, Func<DllModule, T> call) {
			// The static slot is read once, so the whole call and its error handling use the same
			// module.
			DllModule m = module;
			// Before Attach, the result is the type's default: null, false, 0 or IntPtr.Zero.
			if (m == null) return default(T);
			try {
				return call(m);
			} catch (Exception e) {
				// Entry points called without a window pass IntPtr.Zero, which becomes a null
				// handle here. Afterwards the handlers are null, so later calls take their
				// fallbacks; for example, QueryStatus then reports disabled.
				m.ErrorMessage((HWND__*)hWnd, e);
				return default(T);
			}
		}

		#endregion
	}
}
