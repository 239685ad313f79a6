/*
 * Wraps one editor document window handle and drives the editor through its custom window
 * messages, sent with SendMessage. Each wrapper converts managed values to the structures, buffers
 * and flag words a message takes, and converts the reply back. Static helpers find the document
 * windows of the first process with the editor's name, and pick the window that is highest in
 * Z-order. Instance methods share one reusable StringBuilder, which each text-returning call
 * resets first; several of them grow it by asking for the needed size and repeating the request.
 * Higher-level helpers such as GetText, SelectAll, view save and restore, and box selection are
 * built by chaining these message calls, and box selection also injects keystrokes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace Mery.DotNetLib {
	/// <summary>
	/// Every instance method sends to hwnd, so an instance is only as valid as the handle it was
	/// built with. Apart from the handle, the only state it carries is the shared reply buffer.
	/// </summary>
	public class Editor {
		#region Constants

        /// <summary>
        /// Coordinate kinds sent in WPARAM by the caret, selection, line-count and conversion
        /// messages: 0 for view positions, 1 for logical positions, and 2 for device positions.
        /// Only GetCaretPosOfScreen sends 2.
        /// </summary>
        static int POS_VIEW = 0;
		static int POS_LOGICAL = 1;
		static int POS_DEVICE = 2;
		/// <summary>
		/// Starting capacity of the shared reply buffer. A reply that fills Capacity - 1 characters
		/// (1023 here) triggers the size query and retry in the methods that implement one.
		/// </summary>
		static int INIT_BUF_SIZE = 1024;
		/// <summary>
		/// Minimum capacity GetMode guarantees before asking for the mode name; the request carries
		/// no length, so the name has to fit in this space.
		/// </summary>
		static int MAX_MODE_NAME = 260;

		#endregion

		#region Data Structures

		/// <summary>
		/// 位置
		/// </summary>
		public struct Point {
			/// <summary>
			/// Two sequential ints passed by ref as WPARAM or LPARAM, so the editor reads or writes
			/// x and y in place. GetLength and SelectAll pass a line's length as x and a line index
			/// as y.
			/// </summary>
			public int x;
			public int y;
			public Point(int x, int y) { this.x = x; this.y = y; }
			/// <summary>
			/// Formats as "x,y", e.g. (3,7) gives "3,7"; the ',' is a char appended between the two
			/// number strings.
			/// </summary>
			public override string ToString() { return x.ToString() + ',' + y.ToString(); }
		}

		/// <summary>
		/// ビュー情報
		/// </summary>
		public class ViewInfo {
			/// <summary>
			/// Filled by GetViewInfo in view coordinates and replayed by RestoreViewInfo. Begin and
			/// End are the raw selection start and end, not sorted, so Begin may come after End.
			/// </summary>
			public Point Begin;       //!< 現在の選択先頭位置
			public Point End;         //!< 現在の選択末尾位置
			public SEL_TYPE SelectType; //!< 現在の選択のタイプ
			public Point Scroll;      //!< 現在のスクロール位置
		}

		#endregion

		#region Windows API

		/// <summary>
		/// Mirrors the platform RECT that GetWindowRect fills with the window's outer edges in
		/// screen coordinates.
		/// </summary>
		private struct RECT {
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// Platform POINT used only for the screen/client conversions; its layout is the same as
		/// Editor.Point, but the two are kept as separate types.
		/// </summary>
		private struct POINT {
			public int x;
			public int y;
		}

		/// <summary>
		/// キーボード入力
		/// </summary>
		private struct SInput {
			/// <summary>
			/// One keyboard entry for SendInput; type 1 marks it as keyboard input. Select only
			/// varies wVK and dwFlags, passing 1 for key down and 3 for key up, as its comments
			/// label them.
			/// </summary>
			public int type;
			private short wVK;
			private short wScan;
			private int dwFlags;
			private int time;
			private UIntPtr dwExtraInfo;
			/// <summary>
			/// The two padding ints enlarge the struct, so Marshal.SizeOf, which is passed as
			/// cbSize, covers the platform's input record, whose union is larger than the keyboard
			/// fields alone.
			/// </summary>
			private int padding1;
			private int padding2;

			public SInput(short wVK, int dwFlags) {
				this.type = 1; // INPUT_KEYBOARD
				this.wVK = wVK;
				this.wScan = 0;
				this.dwFlags = dwFlags;
				this.time = 0;
				this.dwExtraInfo = UIntPtr.Zero;
				this.padding1 = this.padding2 = 0;
			}
		}

		/// <summary>
		/// SendMessage is declared once per argument shape so the marshaler converts each form.
		/// IntPtr and UIntPtr carry plain numbers, string carries text the editor reads,
		/// StringBuilder and char[] are buffers the editor writes, and out bool and ref structs
		/// receive values it fills.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, UIntPtr lParam);

		/// <summary>
		/// The editor writes into the builder's buffer. The wrappers report the builder's Capacity
		/// as the buffer size, and the text seen after return ends at the first NUL.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, StringBuilder lParam);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

		/// <summary>
		/// Used by QueryStatus: the editor writes a BOOL through LPARAM, and it comes back as the
		/// out parameter.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, out bool lParam);

		/// <summary>
		/// Used by GetLine: the line request travels by ref in WPARAM, and the line text comes back
		/// in the builder.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, ref GET_LINE_INFO info, StringBuilder text);

		/// <summary>
		/// Used by GetLineLength with a null LPARAM, so only the size in the reply matters.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, ref GET_LINE_INFO info, IntPtr lParam);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref Point lParam);

		/// <summary>
		/// Two points by ref, one read as input and one written as output, for the conversion
		/// messages and SetSelView.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, ref Point wParam, ref Point lParam);

		/// <summary>
		/// Used by EnumConfig; the array receives the NUL-separated list of mode names.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, char[] lParam);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref MATCH_REGEX_INFO info);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref FIND_REGEX_INFO info);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref CUSTOM_BAR_INFO lParam);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref TOOLBAR_INFO lParam);

		/// <summary>
		/// Injects the key events that Select builds for box selection; cbSize has to be
		/// Marshal.SizeOf of one entry.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendInput(uint nInputs, SInput[] pInputs, int cbSize);

		/// <summary>
		/// Returns the previously active window; Select keeps it so it can reactivate that window
		/// afterwards.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SetActiveWindow(IntPtr hWnd);

		/// <summary>
		/// Writes the style word in SetChild, CustomBarOpen and ToolBarOpen, always after reading
		/// it with GetWindowLong so existing bits are kept.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

		/// <summary>
		/// GetActiveEditor passes 0 to get the first window at the same Z-order level and 2 to step
		/// to the next window below.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern uint GetWindowRect(IntPtr hWnd, ref RECT lpRect);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern uint ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern uint ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SetParent(IntPtr hChild, IntPtr hParent);

		/// <summary>
		/// Copies at most nMaxCount characters, terminator included, so with the capacity of 16
		/// used here, class names longer than 15 characters are cut.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int GetClassName(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		/// <summary>
		/// Writes the owning process id, which GetEditorHandles compares with the editor process
		/// id.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode)]
		private static extern int GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

		/// <summary>
		/// Callback for EnumWindows; a nonzero return continues enumeration.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
		private delegate int EnumWindowsProc(IntPtr hWnd, int lParam);

		/// <summary>
		/// Calls the callback once per top-level window until it returns 0.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern int EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

		#endregion
		/// <summary>
		/// Windowスタイル<br/>
		/// http://msdn.microsoft.com/ja-jp/library/cc662842.aspx
		/// </summary>
		[Flags]
		private enum WINDOW_STYLE : uint {
			/// <summary>
			/// Style bits used when reparenting windows; the code only uses POPUP, CHILD,
			/// CLIPSIBLINGS and CLIPCHILDREN.
			/// </summary>
			OVERLAPPED = 0x00000000,
			POPUP = 0x80000000,
			CHILD = 0x40000000,
			MINIMIZE = 0x20000000,
			VISIBLE = 0x10000000,
			DISABLED = 0x08000000,
			CLIPSIBLINGS = 0x04000000,
			CLIPCHILDREN = 0x02000000,
			MAXIMIZE = 0x01000000,
			/// <summary>
			/// Resolves to BORDER | DLGFRAME = 0x00C00000; C# allows a member to refer to members
			/// declared after it.
			/// </summary>
			CAPTION = BORDER | DLGFRAME,
			BORDER = 0x00800000,
			DLGFRAME = 0x00400000,
			VSCROLL = 0x00200000,
			HSCROLL = 0x00100000,
			SYSMENU = 0x00080000,
			THICKFRAME = 0x00040000,
			GROUP = 0x00020000,
			TABSTOP = 0x00010000,
			/// <summary>
			/// MINIMIZEBOX and MAXIMIZEBOX share their values with GROUP and TABSTOP, so a flag
			/// test or ToString cannot tell these pairs apart.
			/// </summary>
			MINIMIZEBOX = 0x00020000,
			MAXIMIZEBOX = 0x00010000,
		}

		/// <summary>
		/// Negative offsets for GetWindowLong and SetWindowLong; only STYLE is used in this class.
		/// </summary>
		private enum GWL_INDEX : int {
			WNDPROC = -4,
			HINSTANCE = -6,
			HWNDPARENT = -8,
			STYLE = -16,
			EXSTYLE = -20,
			USERDATA = -21,
			ID = -12,
		}

		/// <summary>
		/// Request block for ME_GET_LINE. cch is the buffer capacity in characters, and 0 asks only
		/// for the size. flags selects logical or view lines, and yLine is the line index.
		/// </summary>
		private struct GET_LINE_INFO {
			public UIntPtr cch;
			public uint flags;
			public UIntPtr yLine;

			/// <summary>
			/// capacity and line pass through uint into UIntPtr, so a negative line becomes a large
			/// unsigned index rather than an error.
			/// </summary>
			public GET_LINE_INFO(int capacity, bool logical, int line) {
				this.cch = (UIntPtr)(uint)capacity;
				this.flags = (uint)(logical ? POS_LOGICAL : POS_VIEW);
				this.yLine = (UIntPtr)(uint)line;
			}
		}

		#region Editor Messeae Constants

		/// <summary>
		/// ME_FIRST is WM_USER + 0x400 = 0x800, and every ME_ code is an offset from it. For
		/// example, ME_GET_LINE = 0x805 and ME_OUTPUT_STRING = 0x830, and ME_LAST = 0x8FF marks the
		/// top of the range.
		/// </summary>
		private enum MESSEAGE_CODE : int {
			WM_USER = 0x0400,
			ME_FIRST = (WM_USER + 0x400),
			ME_NEW = (ME_FIRST + 0),   //!< 新規
			ME_GET_CMD_ID = (ME_FIRST + 1),   //!< インスタンスハンドル(LPARAM)に該当するコマンドID
			ME_QUERY_STATUS = (ME_FIRST + 2),   //!< コマンドID(WPARAM)のステータス
			ME_GET_SEL_TEXT = (ME_FIRST + 3),   //!< 選択文字列
			ME_GET_LINES = (ME_FIRST + 4),   //!< テキストの行数
			ME_GET_LINE = (ME_FIRST + 5),   //!< 指定行のテキスト
			ME_GET_CARET_POS = (ME_FIRST + 6),   //!< キャレット位置
			ME_GET_SCROLL_POS = (ME_FIRST + 7),   //!< スクロール位置
			ME_LINE_FROM_CHAR = (ME_FIRST + 8),   //!< 何文字め(LPARAM)が何行めにあるか
			ME_LINE_INDEX = (ME_FIRST + 9),   //!< 何行め(LPARAM)の先頭の値
			ME_LOAD_FILE = (ME_FIRST + 10),  //!< ファイル(LPARAM)を開く
			ME_LOGICAL_TO_SERIAL = (ME_FIRST + 11),  //!< 論理位置を文字位置に変換
			ME_LOGICAL_TO_VIEW = (ME_FIRST + 12),  //!< 論理位置を表示位置に変換
			ME_SAVE_FILE = (ME_FIRST + 13),  //!< ファイル(LPARAM)に保存
			ME_SERIAL_TO_LOGICAL = (ME_FIRST + 14),  //!< 文字位置を論理位置に変換
			ME_SET_CARET_POS = (ME_FIRST + 15),  //!< キャレット位置を設定
			ME_SET_SCROLL_POS = (ME_FIRST + 16),  //!< スクロール位置を設定
			ME_VIEW_TO_LOGICAL = (ME_FIRST + 17),  //!< 表示位置を論理位置に変換
			ME_EXEC_COMMAND = (ME_FIRST + 18),  //!< コマンドID(WPARAM)を実行
			ME_GET_MODIFIED = (ME_FIRST + 19),  //!< 変更されているかどうか
			ME_SET_MODIFIED = (ME_FIRST + 20),  //!< 変更フラグ(WPARAM)を設定
			ME_GET_SEL_START = (ME_FIRST + 21),  //!< 選択の開始位置
			ME_GET_SEL_END = (ME_FIRST + 22),  //!< 選択の終了位置
			ME_SET_SEL_LENGTH = (ME_FIRST + 23),  //!< キャレットからWPARAMの文字数を選択状態にする
			ME_GET_MODE = (ME_FIRST + 24),  //!< 現在の編集モード名をLPARAMの文字列に返します
			ME_SET_MODE = (ME_FIRST + 25),  //!< 編集モード名(LPARAM)に変更する
			ME_EMPTY_UNDO_BUFFER = (ME_FIRST + 26),  //!< UNDOバッファをクリア
			ME_INSERT_STRING = (ME_FIRST + 27),  //!< WPARAM: 挿入タイプ(挿入/上書) LPARAM:文字列
			ME_SET_SEL_VIEW = (ME_FIRST + 28),  //!< WPARAM から LPARAM までを選択します
			ME_FIND = (ME_FIRST + 29),  //!< 検索。LPARAM: 検索文字列
			ME_REPLACE = (ME_FIRST + 30),  //!< 置換。LPARAM: 検索文字列 "\0" 置換文字列
			ME_SET_STATUS = (ME_FIRST + 31),  //!< ステータスバーに文字列(LPARAM)を表示します
			ME_CONVERT = (ME_FIRST + 32),  //!< 変換。WPARAM: CONVERT_FLAG
			ME_GET_MARGIN = (ME_FIRST + 33),  //!< ガターに表示している桁数を返します
			ME_GET_VERSION = (ME_FIRST + 34),  //!< ME_GET_VERSION
			ME_REDRAW = (ME_FIRST + 35),  //!< WPARAM 1 : 再描画する , 0 : 再描画しない
			ME_GET_SEL_TYPE = (ME_FIRST + 36),  //!< 選択情報を返します
			ME_IS_CHAR_HALF_OR_FULL = (ME_FIRST + 37),  //!< 文字(WPARAM)が半角か全角かを調べます
			/// <summary>
			/// Multiplexed message: the low word of WPARAM holds an INFO_CODE, and for some codes
			/// the high word holds a document index plus one.
			/// </summary>
			ME_INFO = (ME_FIRST + 38),  //!< 情報を取得・設定します
			ME_GET_STATUS = (ME_FIRST + 39),  //!< ステータスを返します
			ME_CUSTOM_BAR_OPEN = (ME_FIRST + 40),  //!< カスタムバーを開きます
			ME_CUSTOM_BAR_CLOSE = (ME_FIRST + 41),  //!< カスタムバーを閉じます
			ME_MATCH_REGEX = (ME_FIRST + 42),  //!< 正規表現によるマッチ
			ME_FIND_REGEX = (ME_FIRST + 43),  //!< 正規表現による検索
			ME_ENUM_MODE = (ME_FIRST + 44),  //!< サポートしているモード名を列挙します
			ME_TOOL_BAR_OPEN = (ME_FIRST + 45),  //!< ツールバーを開きます
			ME_TOOL_BAR_CLOSE = (ME_FIRST + 46),  //!< ツールバーを閉じます
			ME_TOOL_BAR_SHOW = (ME_FIRST + 47),  //!< ツールバーの表示を切り替えます
			ME_OUTPUT_STRING = (ME_FIRST + 48),  //!< アウトプットバーに文字列を表示します
			ME_GET_OUTPUT_STRING = (ME_FIRST + 49),  //!< アウトプットバーの文字列を取得します
			ME_LAST = (ME_FIRST + 0xFF),
		}

		/// <summary>
		/// Sub-codes for ME_INFO, all below 0x10000, so they fit the low word of WPARAM. This
		/// leaves the high word free for the index that GetDocumentPath, CloseDocument and
		/// SaveDocument(int) pack there.
		/// </summary>
		private enum INFO_CODE : int {
			MI_GET_FILE_NAME = 256,     //!< フルパスへのポインタを返します
			MI_GET_APP_VERSION = 257,     //!< アプリケーションのバージョンを問い合わせます
			MI_IS_WINDOW_COMBINED = 258,     //!< ウィンドウが結合されているか
			MI_WINDOW_COMBINE = 259,     //!< ウィンドウを結合するかどうか設定します
			MI_GET_DOC_COUNT = 260,     //!< ドキュメントの数を返します
			MI_INDEX_TO_DOC = 261,     //!< インデックスからドキュメントのウィンドウハンドルを返します
			MI_DOC_TO_INDEX = 262,     //!< ドキュメントのウィンドウハンドルからインデックスを返します
			MI_GET_ACTIVE_INDEX = 263,     //!< アクティブなドキュメントのインデックスを返します
			MI_SET_ACTIVE_INDEX = 264,     //!< アクティブにするドキュメントのインデックスを指定します
			MI_GET_ACTIVE_DOC = 265,     //!< アクティブなドキュメントのウィンドウハンドルを返します
			MI_SET_ACTIVE_DOC = 266,     //!< アクティブにするドキュメントのウィンドウハンドルを指定します
			MI_CLOSE_DOC = 267,     //!< ドキュメントを閉じます
			MI_SAVE_DOC = 268,     //!< ドキュメントを保存します
			MI_GET_FONT_NAME = 269,     //!< 表示用のフォント名を返します
			MI_GET_FONT_CHARSET = 270,     //!< 表示用フォントの文字セットを取得します
			MI_GET_FONT_SIZE = 271,     //!< 表示用フォントのサイズを取得します
			MI_GET_TEXT_COLOR = 272,     //!< 表示用フォントのタイプに応じた文字色を取得します
			MI_GET_BACK_COLOR = 273,     //!< 表示用フォントのタイプに応じた背景色を取得します
			MI_GET_INVERT_COLOR = 274,     //!< 色逆転機能が有効か
		}

		// [ ME_OUTPUT_STRING ]の動作タイプ
		[Flags]
		private enum OUTPUTBAR_COMMAND : int {
			/// <summary>
			/// WPARAM values for ME_OUTPUT_STRING; OutputBarWrite instead sends WPARAM 0 together
			/// with the text.
			/// </summary>
			OPEN = 0x0001,
			CLOSE = 0x0002,
			FOCUS = 0x0004,
			CLEAR = 0x0008
		}

		#endregion

		#region Editor Message Public enums and Structures

		/// <summary>
		/// ツールバー・カスタムバー バー位置
		/// </summary>
		public enum BAR_POS : int {
			/// <summary>
			/// Sent as CUSTOM_BAR_INFO.iPos by CustomBarOpen.
			/// </summary>
			LEFT = 0,
			TOP = 1,
			RIGHT = 2,
			BOTTOM = 3
		}

        /// <summary>
        /// 色の種類
        /// </summary>
        public enum COLOR_TYPE : int {
            /// <summary>
            /// Numbered from 0 in declaration order and sent as LPARAM to the color queries, so
            /// reordering members changes which color is asked for.
            /// </summary>
            GENERAL,            //!< 通常文字
            SELECTION,          //!< 選択範囲
            CURRENT_LINE,       //!< カレント行
            HYPERLINK,          //!< ハイパーリンク
            STRING,             //!< 文字列
            COMMENT,            //!< コメント
            SCRIPT,             //!< スクリプト
            BRACKET,            //!< 記号
            TAG,                //!< タグ
            KEYWORD_1,          //!< キーワード１
            KEYWORD_2,          //!< キーワード２
            KEYWORD_3,          //!< キーワード３
            KEYWORD_4,          //!< キーワード４
            KEYWORD_5,          //!< キーワード５
            KEYWORD_6,          //!< キーワード６
            KEYWORD_7,          //!< キーワード７
            KEYWORD_8,          //!< キーワード８
            CRLF,               //!< 改行
            WRAP,               //!< ラップ
            TAB,                //!< タブ
            EOF,                //!< EOF
            CARET_LINE,         //!< カレント行表示
            LINE_NUMBERS,       //!< 行番号表示
            RULER,              //!< ルーラー
            VERTICAL_LINE,      //!< 縦線
            SB_ALPHABETIC,      //!< 半角アルファベット
            SB_NUMBER,          //!< 半角数字
            SB_SYMBOL,          //!< 半角記号
            SB_KATAKANA,        //!< 半角カタカナ
            SB_SPACE,           //!< 半角スペース
            DB_ALPHABET,        //!< 全角アルファベット
            DB_NUMBER,          //!< 全角数字
            DB_SYMBOL,          //!< 全角記号
            DB_HIRAGANA,        //!< 全角ひらがな
            DB_KATAKANA,        //!< 全角カタカナ
            DB_KANJI,           //!< 全角漢字
            DB_SPACE,           //!< 全角スペース
            BOOKMARK,           //!< ブックマーク
            SEARCH_STRING,      //!< 検索語
            FOREIGN,            //!< 外字
            OTHER,              //!< その他
            CONTROL,            //!< 制御文字 (0x00-0x1f,0x7f-0x9f,0xfd-0xff)
            INVALID,            //!< invalid character
        }

		/// <summary>
		/// Mery コマンドID
		/// </summary>
		public enum COMMAND_ID : int {
			/// <summary>
			/// IDs for ExecCommand. After MEID_NEW = 2048, each member is one more than the one
			/// before it, so inserting a member in the middle shifts every later ID.
			/// </summary>
			MEID_NEW = 2048,
			MEID_NEW_PASTE,
			MEID_NEW_PASTE_QUOTES,
			MEID_OPEN,
			MEID_FIND_IN_FILES,
			MEID_SAVE_ALL,
			MEID_SAVE_CLOSE_ALL,
			MEID_CLOSE_ALL,
			MEID_CASCADE,
			MEID_TILE_HORZ,
			MEID_TILE_VERT,
			MEID_MINIMIZE_ALL,
			MEID_CLOSE_TRAY_ICON,
			MEID_FILE_NEW,
			MEID_FILE_OPEN,
			MEID_FILE_CLOSE_OPEN,
			MEID_FILE_SAVE,
			MEID_FILE_SAVE_AS,
			MEID_FILE_SAVE_ALL,
			MEID_FILE_INSERT,
			MEID_FILE_RELOAD_AUTO_SELECT,
			MEID_FILE_RELOAD_UTF16LE,
			MEID_FILE_RELOAD_UTF16BE,
			MEID_FILE_RELOAD_UTF8,
			MEID_FILE_RELOAD_UTF7,
			MEID_FILE_RELOAD_ARABIC,
			MEID_FILE_RELOAD_BALTIC,
			MEID_FILE_RELOAD_CENTRAL_EUROPEAN,
			MEID_FILE_RELOAD_CHINESE_SIMPLIFIED,
			MEID_FILE_RELOAD_CHINESE_TRADITIONAL,
			MEID_FILE_RELOAD_CYRILLIC,
			MEID_FILE_RELOAD_GREEK,
			MEID_FILE_RELOAD_HEBREW,
			MEID_FILE_RELOAD_EUC,
			MEID_FILE_RELOAD_JIS,
			MEID_FILE_RELOAD_SHIFTJIS,
			MEID_FILE_RELOAD_KOREAN,
			MEID_FILE_RELOAD_THAI,
			MEID_FILE_RELOAD_TURKISH,
			MEID_FILE_RELOAD_VIETNAMESE,
			MEID_FILE_RELOAD_WESTERN_EUROPEAN,
			MEID_FILE_LINE_ENDING_CRLF,
			MEID_FILE_LINE_ENDING_CR,
			MEID_FILE_LINE_ENDING_LF,
			MEID_FILE_PRINT,
			MEID_FILE_PRINT_PREVIEW,
			MEID_FILE_SAVE_CLOSE,
			MEID_FILE_CLOSE,
			MEID_FILE_SAVE_CLOSE_ALL,
			MEID_FILE_CLOSE_ALL,
			MEID_EDIT_UNDO,
			MEID_EDIT_REDO,
			MEID_EDIT_CUT,
			MEID_EDIT_COPY,
			MEID_EDIT_PASTE,
			MEID_EDIT_COPY_QUOTES,
			MEID_EDIT_DELETE,
			MEID_EDIT_SELECT_ALL,
			MEID_EDIT_DATE_TIME,
			MEID_EDIT_GO_TO_LINE,
			MEID_EDIT_GO_TO_FILE,
			MEID_EDIT_READ_ONLY,
			MEID_EDIT_INSERT_NEW_LINES,
			MEID_EDIT_REMOVE_NEW_LINES,
			MEID_EDIT_SPLIT_LINES,
			MEID_EDIT_JOIN_LINES,
			MEID_EDIT_UPPER_CASE,
			MEID_EDIT_LOWER_CASE,
			MEID_EDIT_CAPITALIZE,
			MEID_EDIT_HALF_WIDTH,
			MEID_EDIT_FULL_WIDTH,
			MEID_EDIT_TABIFY,
			MEID_EDIT_UNTABIFY,
			MEID_EDIT_INDENT,
			MEID_EDIT_UNINDENT,
			MEID_EDIT_RECONVERT,
			MEID_EDIT_BASE64_DECODE,
			MEID_EDIT_INSERT,
			MEID_EDIT_TOGGLE_BOOKMARK,
			MEID_EDIT_NEXT_BOOKMARK,
			MEID_EDIT_PREV_BOOKMARK,
			MEID_EDIT_CLEAR_BOOKMARK,
			MEID_EDIT_TOGGLE_SPELL,
			MEID_EDIT_NEXT_SPELL,
			MEID_EDIT_PREV_SPELL,
			MEID_SEARCH_FIND,
			MEID_SEARCH_NEXT,
			MEID_SEARCH_PREV,
			MEID_SEARCH_NEXT_WORD,
			MEID_SEARCH_PREV_WORD,
			MEID_SEARCH_REPLACE,
			MEID_SEARCH_ERASE_FIND_HIGHLIGHT,
			MEID_SEARCH_FIND_IN_FILES,
			MEID_SEARCH_REPLACE_IN_FILES,
			MEID_SEARCH_GOOGLE,
			MEID_SEARCH_WIKIPEDIA,
			MEID_VIEW_MODE_CUSTOMIZE,
			MEID_VIEW_INVERT_COLOR,
			MEID_VIEW_WRAP_NONE,
			MEID_VIEW_WRAP_BY_CHAR,
			MEID_VIEW_WRAP_BY_WINDOW,
			MEID_VIEW_SHOW_LINE_NUMBERS,
			MEID_VIEW_SHOW_RULER,
			MEID_VIEW_SHOW_CRLF,
			MEID_VIEW_SHOW_WRAP,
			MEID_VIEW_SHOW_EOF,
			MEID_VIEW_SHOW_TABS,
			MEID_VIEW_SHOW_SB_SPACES,
			MEID_VIEW_SHOW_DB_SPACES,
			MEID_VIEW_CRLF_DIFFERENT,
			MEID_VIEW_STANDARD_BAR,
			MEID_VIEW_MACROS_BAR,
			MEID_VIEW_PLUGINS_BAR,
			MEID_VIEW_TOOLS_BAR,
			MEID_VIEW_TOOL_BAR_TITLES,
			MEID_VIEW_LOCK_TOOL_BARS,
			MEID_VIEW_TOOL_BAR_CUSTOMIZE,
			MEID_VIEW_STATUS_BAR,
			MEID_VIEW_OUTPUT_BAR,
			MEID_VIEW_INC_FONT_SIZE,
			MEID_VIEW_DEC_FONT_SIZE,
			MEID_VIEW_FONT_CUSTOMIZE,
			MEID_MACROS_RECORD,
			MEID_MACROS_RUN,
			MEID_MACROS_SAVE,
			MEID_MACROS_EDIT,
			MEID_MACROS_SELECT,
			MEID_MACROS_SELECT_THIS,
			MEID_MACROS_CUSTOMIZE,
			MEID_TOOLS_OPTIONS,
			MEID_TOOLS_COMPLETION,
			MEID_TOOLS_SQL_FORMAT,
			MEID_TOOLS_XML_FORMAT,
			MEID_TOOLS_PLUGIN_CUSTOMIZE,
			MEID_TOOLS_TOOL_CUSTOMIZE,
			MEID_TOOLS_TERMINATE_TOOL,
			MEID_TOOLS_POPUP_MENU_CUSTOMIZE,
			MEID_WINDOW_ALWAYS_TOP,
			MEID_WINDOW_SPLIT,
			MEID_WINDOW_NEXT_PANE,
			MEID_WINDOW_PREV_PANE,
			MEID_WINDOW_ACTIVE_PANE,
			MEID_WINDOW_COMBINE,
			MEID_WINDOW_CASCADE,
			MEID_WINDOW_TILE_HORZ,
			MEID_WINDOW_TILE_VERT,
			MEID_WINDOW_MINIMIZE_ALL,
			MEID_WINDOW_NEXT,
			MEID_WINDOW_PREV,
			MEID_HELP_ONLINE,
			MEID_HELP_KEYBOARD_MAP,
			MEID_HELP_ABOUT,
			MEID_EDIT_PASTE_QUOTES,
			MEID_EDIT_COPY_LINK,
			MEID_EDIT_OPEN_LINK,
			MEID_VIEW_FULL_SCREEN,
			MEID_MACROS_RUN_OPTIONS,
			/// <summary>
			/// Fixed bases start separate ranges at 4096, 5120, 6144, 7168 and 8192, independent of
			/// the sequential members above.
			/// </summary>
			MEID_MY_DICTS = 4096,
			MEID_MY_MODES = 4096 + 1024,
			MEID_MY_MACROS = 4096 + 2048,
			MEID_MY_PLUGINS = 4096 + 3072,
			MEID_MY_TOOLS = 4096 + 4096
		}

		/// <summary>
		/// ConvertFlags
		/// </summary>
		public enum CONVERT_FLAG : int {
			/// <summary>
			/// WPARAM for Convert: one of the first five values (0 to 4), optionally ORed with
			/// SELECT_ALL, e.g. MAKE_UPPER | SELECT_ALL = 0x101.
			/// </summary>
			MAKE_LOWER,
			MAKE_UPPER,
			HAN_TO_ZEN,
			ZEN_TO_HAN,
			CAPITALIZE,
			SELECT_ALL = 0x100
		}

		/// <summary>
		/// Find flag
		/// </summary>
		[Flags]
		public enum FIND_FLAG : int {
			/// <summary>
			/// Bits combined with |, e.g. REG_EXP | MATCH_CASE = 0x28. Find, Replace, MatchRegex,
			/// FindRegex and FindRegexAll send the combined value as a number.
			/// </summary>
			NEXT = 0x0001,
			REPLACE_ALL = 0x0002,
			OPEN_DOC = 0x0004,
			MATCH_CASE = 0x0008,
			RECURSIVE = 0x0010,
			REG_EXP = 0x0020,
			ONLY_WORD = 0x0040,
			AROUND = 0x0080,
			REPLACE_SEL_ONLY = 0x0100,
			CLOSE = 0x0200,
			FILENAMES_ONLY = 0x0400,
			REPLACE_BACKUP = 0x0800
		}

		/// <summary>
		/// 挿入タイプ
		/// </summary>
		public enum INSERT_TYPE : int {
			/// <summary>
			/// Sent as its int value in the WPARAM of ME_INSERT_STRING.
			/// </summary>
			PER_PROP = 0,
			INSERT = 1,
			OVERWRITE = 2,
		}

		/// <summary>
		/// 選択タイプ
		/// </summary>
		public enum SEL_TYPE : int {
			/// <summary>
			/// Result of GetSelType after masking to the low four bits. Passing NONE makes Select
			/// clear the selection instead of using its coordinates.
			/// </summary>
			NONE = 0,
			CHAR = 1,
			BOX = 2
		}

        #endregion

        #region Editor Message Public Structures

		/// <summary>
		/// Passed by ref to ME_CUSTOM_BAR_OPEN. cbsize is set to Marshal.SizeOf of this layout, and
		/// title marshals as a pointer to a Unicode string.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct CUSTOM_BAR_INFO {
			public uint cbsize;       //!< [ IN ] 
			public IntPtr hwndCustomBar;    //!< [ OUT ]
			public IntPtr hwndClient;       //!< [ IN ]
			public string title;            //!< [ IN ]
			public int iPos;                //!< [ IN ] BAR_POS
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct FIND_REGEX_INFO {
			/// <summary>
			/// text points into an unmanaged UTF-16 copy of the searched string. start, end and
			/// next point to pointer-sized slots that the editor fills with addresses inside that
			/// copy.
			/// </summary>
			public uint cbSize;
			public uint flags;
			public string regex;
			public IntPtr text;
			public IntPtr start;
			public IntPtr end;
			public IntPtr next;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct MATCH_REGEX_INFO {
			/// <summary>
			/// result is preset to a string of cchResult NUL characters, which serves as the output
			/// space; regex, text and replace marshal as pointers to Unicode strings.
			/// </summary>
			public uint cbSize;
			public uint flags;
			public string regex;
			public string text;
			public string replace;
			public string result;
			public uint cchResult;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct TOOLBAR_INFO {
			/// <summary>
			/// ToolBarOpen fills cbsize, hwndClient, nFlags and bVisible; nID and hwndTooBar stay
			/// 0.
			/// </summary>
			public uint cbsize;
			public IntPtr hwndTooBar;
			public IntPtr hwndClient;
			public uint nID;
			public uint nFlags;
			public int bVisible;
		}

		#endregion


		#region Private fields

		/// <summary>
		/// Shared reply buffer, created lazily by InitBuf and reused by the methods that return
		/// editor text. Its capacity grows when a reply needs more space and never shrinks, so one
		/// long reply makes later calls start with that size. Callers receive a separate string
		/// through ToString.
		/// </summary>
		private StringBuilder buf;      //! バッファ

		#endregion

		#region Public properties

		/// <summary>
		/// Target of every message; SetChild also uses it as the new parent, and MoveToCenter uses
		/// it for the reference size.
		/// </summary>
		public IntPtr hwnd { get; set; }        //!< ウィンドウ

		#endregion

		#region Initializer

		/// <summary>
		/// Has to run before each use of buf. It creates the builder on the first call and clears
		/// leftover text, including the NUL padding that MatchRegex leaves after setting Length to
		/// Capacity.
		/// </summary>
		private void InitBuf() {
			if (buf == null) buf = new StringBuilder(INIT_BUF_SIZE);
			buf.Length = 0;
		}

		/// <summary>
		/// Only stores the handle; nothing checks here that it is an editor window.
		/// </summary>
		public Editor(IntPtr hwnd) { this.hwnd = hwnd; }

		#endregion

		#region Methods - Utility API

		/// <summary>
		/// アクティブなエディタを返す
		/// </summary>
		/// <returns>見つからない場合は最初のエディタを返す</returns>
		public static Editor GetActiveEditor() {
			// Starts at the first window on handles[0]'s Z-order level and walks downward, so the
			// first editor handle it meets is the topmost editor window. With no editor windows,
			// handles[0] throws IndexOutOfRangeException.
			var handles = GetEditorHandles();
			for (var hWnd = GetWindow(handles[0], 0); // GW_HWNDFIRST
				hWnd != IntPtr.Zero;
				hWnd = GetWindow(hWnd, 2) // GW_HWNDNEXT
				) {
				// Linear scan of the few editor handles for each window visited in Z-order.
				foreach (var h in handles) {
					if (hWnd == h) {
						return new Editor(h);
					}
				}
			}
			// Reached only when the walk meets none of the handles; the first enumerated editor
			// window is used instead.
			return new Editor(handles[0]);
		}

		/// <summary>
		/// ウィンドウの領域を取得する
		/// </summary>
		public Rectangle GetWindowRect() {
			var rect = new RECT() { left = 0, top = 0, right = 0, bottom = 0 };
			GetWindowRect(hwnd, ref rect);
			// Converts edges to a location plus a size, e.g. left 100, right 900, top 50 and
			// bottom 650 give width 800 and height 600 at (100,50).
			return new Rectangle(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
		}

		/// <summary>
		/// スクリーン座標をクライアント座標に変換する
		/// </summary>
		public System.Drawing.Point ScreenToClient(System.Drawing.Point point) {
			// Copies into the platform POINT, converts it relative to the editor window's client
			// area, and copies the result back.
			var pt = new POINT() { x = point.X, y = point.Y };
			ScreenToClient(hwnd, ref pt);
			return new System.Drawing.Point(pt.x, pt.y);
		}
		/// <summary>
		/// Only the location is converted; a translation leaves the size unchanged.
		/// </summary>
		public Rectangle ScreenToClient(Rectangle rect) {
			return new Rectangle(ScreenToClient(rect.Location), rect.Size);
		}

		/// <summary>
		/// クライアント座標をスクリーン座標に変換する
		/// </summary>
		public System.Drawing.Point ClientToScreen(System.Drawing.Point point) {
			// Inverse of ScreenToClient: client coordinates of the editor window become screen
			// coordinates.
			var pt = new POINT() { x = point.X, y = point.Y };
			ClientToScreen(hwnd, ref pt);
			return new System.Drawing.Point(pt.x, pt.y);
		}
		/// <summary>
		/// As with ScreenToClient(Rectangle), only the location moves and the size is kept.
		/// </summary>
		public Rectangle ClientToScreen(Rectangle rect) {
			return new Rectangle(ClientToScreen(rect.Location), rect.Size);
		}

		/// <summary>
		/// コントロールをエディタの子ウィンドウにする
		/// </summary>
		public void SetChild(Control control) {
			// Rewrites the control's style before reparenting. Because & binds tighter than |, the
			// next line computes (style & ~POPUP) | CHILD, clearing the popup bit and setting the
			// child bit.
			var style = GetWindowLong(control.Handle, (int)GWL_INDEX.STYLE);
			style = style & ~(uint)WINDOW_STYLE.POPUP | (uint)WINDOW_STYLE.CHILD;
			// The clip flags keep the new child's painting from overlapping its siblings and its
			// own children.
			style |= (uint)(WINDOW_STYLE.CLIPSIBLINGS | WINDOW_STYLE.CLIPCHILDREN);
			SetWindowLong(control.Handle, (int)GWL_INDEX.STYLE, style);
			// SetParent runs after the style change, so the control becomes the editor's child
			// with the child style already in place.
			SetParent(control.Handle, hwnd);
		}

		/// <summary>
		/// コントロールを中央に移動する
		/// </summary>
		public void MoveToCenter(Control control) {
			// Uses only the editor window's size, not its screen position, so the location is
			// relative to the editor, which fits a control already made a child by SetChild. E.g.
			// an 800x600 editor and a 200x100 control give (300,250); a control larger than the
			// editor gets negative coordinates.
			var rectMe = GetWindowRect();
			control.Location = new System.Drawing.Point((rectMe.Width - control.Width) / 2, (rectMe.Height - control.Height) / 2);
		}

		/// <summary>
		/// エディタクラスのウィンドウの一覧を取得する
		/// </summary>
		public static IntPtr[] GetEditorHandles() {
			// Collects the top-level windows owned by the process whose class name is exactly
			// "TChildForm", in EnumWindows order. If no process with that name runs, processes[0]
			// throws IndexOutOfRangeException.
			var handles = new List<IntPtr>();
			var processes = Process.GetProcessesByName("Mery");
            // When several instances run, only the first process returned is searched.
            var meryProcessID = (uint)processes[0].Id;
			EnumWindows((hWnd, lParam) => {
				uint processID;
				GetWindowThreadProcessId(hWnd, out processID);
				if (processID == meryProcessID) {
					// A capacity of 16 leaves room for the 10-character class name; longer names
					// are cut and cannot equal it.
					var className = new StringBuilder(16);
					GetClassName(hWnd, className, className.Capacity);
					if (className.ToString() == "TChildForm") {
						handles.Add(hWnd);
					}
				}
				// Always returning 1 visits every top-level window; the matching ones accumulate
				// in the captured list.
				return 1;
			}, IntPtr.Zero);
			return handles.ToArray();
		}

		#endregion

		#region Methods - Editer Message API

		/// <summary>
		/// 新規<br/>
		/// ME_NEW
		/// </summary>
		public IntPtr New() {
			// Returns the raw reply without interpreting it.
			return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_NEW, IntPtr.Zero, IntPtr.Zero);
		}

		/// <summary>
		/// ファイル(LPARAM)を開く。<br/>
		/// ME_LOAD_FILE
		/// </summary>
		/// <param name="filename">ファイル名</param>
		/// <param name="allowNewWindow">WPARAM に 1 を渡す場合は true</param>
		/// <returns></returns>
		public bool LoadFile(string filename, bool allowNewWindow) {
			// WPARAM is 1 when allowNewWindow is set and 0 otherwise; any nonzero reply becomes
			// true.
			return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LOAD_FILE, (IntPtr)(allowNewWindow ? 1 : 0), filename) != IntPtr.Zero;
		}

		/// <summary>
		/// ファイル(LPARAM)に保存します。<br/>
		/// ME_SAVE_FILE
		/// </summary>
		/// <param name="filename">ファイル名</param>
		/// <returns></returns>
		public bool SaveFile(string filename) {
			// Always sends WPARAM 1 with the file name; any nonzero reply becomes true.
			return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SAVE_FILE, (IntPtr)1, filename) != IntPtr.Zero;
		}

		/// <summary>
		/// コマンドID(WPARAM)を実行します。<br/>
		/// ME_EXEC_COMMAND
		/// </summary>
		public void ExecCommand(uint cmdID) {
			// The command ID travels in WPARAM; the reply is discarded.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_EXEC_COMMAND, (IntPtr)cmdID, IntPtr.Zero);
		}
		/// <summary>
		/// Typed overload that forwards the enum's numeric value.
		/// </summary>
		public void ExecCommand(COMMAND_ID cmdID) {
			ExecCommand((uint)cmdID);
		}

		/// <summary>
		/// インスタンスハンドル(LPARAM)に該当するコマンドID<br/>
		/// ME_GET_CMD_ID
		/// </summary>
		public uint GetCmdID(IntPtr hInstance) {
			// The instance handle goes in LPARAM, and the reply is cast to uint as the command ID.
			return (uint)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_CMD_ID, IntPtr.Zero, hInstance);
		}

		/// <summary>
		/// コマンドID(WPARAM)のステータス<br/>
		/// ME_QUERY_STATUS
		/// </summary>
		public bool QueryStatus(uint cmdID, out bool check) {
			// One message yields both results: the return value is a nonzero test of the reply,
			// and check is written by the editor through the out bool.
			return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_QUERY_STATUS, (IntPtr)cmdID, out check) != IntPtr.Zero;
		}

		/// <summary>
		/// ビュー情報を取得します
		/// </summary>
		public ViewInfo GetViewInfo() {
			// Four separate queries, all in view coordinates; the object initializer runs them in
			// the order written.
			return new ViewInfo {
				SelectType = GetSelType(),
				Begin = GetSelStart(false),
				End = GetSelEnd(false),
				Scroll = GetScrollPos()
			};
		}

		/// <summary>
		/// ビュー情報を復元します
		/// </summary>
		public void RestoreViewInfo(ViewInfo info) {
			// With a selection, reselects from Begin to End in view coordinates with the saved
			// type, and BOX goes through the keystroke path in Select. Without one, only the caret
			// moves to Begin.
			if (info.SelectType != SEL_TYPE.NONE) {
				Select(info.Begin.x, info.Begin.y, info.End.x, info.End.y, false, info.SelectType);
			} else {
				SetCaretPos(info.Begin, false);
			}
			// Scroll is set after the caret or selection, so the saved scroll position is the last
			// one applied.
			SetScrollPos(info.Scroll.x, info.Scroll.y);
		}

		/// <summary>
		/// テキストの行数を取得します
		/// </summary>
		/// <returns></returns>
		public int GetLines(bool logical) {
			// The count is in logical or view lines depending on the flag in WPARAM.
			return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINES, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), IntPtr.Zero);
		}

		/// <summary>
		/// 指定された行のテキストを取得します。<br/>
		/// ME_GET_LINE
		/// </summary>
		public string GetLine(int line, bool logical) {
			// Reads in up to three steps. The first request uses the current capacity. A reply
			// that fills Capacity - 1 characters may be cut, so the code asks again with cch 0 for
			// the needed size, grows the buffer, and reads again. E.g. with capacity 1024, 1023
			// characters back triggers the retry, even for a line exactly that long.
			InitBuf();
			var info = new GET_LINE_INFO(buf.Capacity, logical, line);
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, buf);
			if (buf.Length == buf.Capacity - 1) {
				info.cch = UIntPtr.Zero;
				// The cch 0 reply is used as the new minimum capacity.
				buf.EnsureCapacity((int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, buf));
				// EnsureCapacity may allocate more than was asked, so the actual Capacity is sent
				// rather than the reported size.
				info.cch = (UIntPtr)(uint)buf.Capacity;
				SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, buf);
			}
			return buf.ToString();
		}
		/// <summary>
		/// Makes a single request sized by the caller, with no retry, so a line longer than length
		/// comes back cut.
		/// </summary>
		public string GetLine(int line, int length, bool logical) {
			InitBuf();
			// Adds one slot for the terminator, e.g. length 80 sends cch 81.
			length++;
			if (buf.Capacity < length) buf.EnsureCapacity(length);
			var info = new GET_LINE_INFO(length, logical, line);
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, buf);
			return buf.ToString();
		}

		/// <summary>
		/// 指定された行の長さを取得します。
		/// </summary>
		/// <param name="line"></param>
		/// <param name="logical"></param>
		/// <returns></returns>
		public int GetLineLength(int line, bool logical) {
			// Sends cch 0 with no buffer and uses only the size in the reply. Subtracting one
			// gives the character count; GetLine grows its buffer from this same reply.
			var info = new GET_LINE_INFO(0, logical, line);
			return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, IntPtr.Zero) - 1;
		}

		/// <summary>
		/// 文章の長さを取得します。
		/// </summary>
		/// <param name="inculdeLine">改行を含むかどうか</param>
		public int GetLength(bool inculdeLine) {
			// Total length is the serial index just past the end: the last logical line's length
			// is converted with LogicalToSerial at that line's index.
			var numOfLines = GetLines(true);
			var lenOfLastLine = GetLineLength(numOfLines - 1, true);
			var length = LogicalToSerial(lenOfLastLine, numOfLines - 1);
			// Subtracts one position per break between lines, e.g. 3 lines ending at serial 20
			// give 18.
			if (!inculdeLine) length -= (numOfLines - 1);
			return length;
		}

        /// <summary>
        /// テキストを取得します
        /// </summary>
        public string GetText() {
            // Reads each logical line separately, joining them with "\n" and adding no break after
            // the last line. Each line costs one ME_GET_LINE round trip, or three when the buffer
            // has to grow.
            var numOfLines = GetLines(true);
            // The capacity from GetLength plus one is only a size hint; the appends work
            // regardless.
            var sb = new StringBuilder(GetLength(true) + 1);
            for (int i = 0; i < numOfLines - 1; i++) {
                sb.Append(GetLine(i, true)); sb.Append("\n");
            }
            sb.Append(GetLine(numOfLines - 1, true));
            return sb.ToString();
        }

		/// <summary>
		/// テキストを取得(高速版 テキスト全選択してテキストを取得します)
		/// </summary>
		public string GetTextFast() {
			// Saves the selection and scroll, selects everything, reads it in one selection
			// request, then restores the saved view. The selection and scroll change for a moment,
			// and restoring a box selection injects keystrokes.
			var info = GetViewInfo();
			SelectAll();
			var text = GetSelText();
			RestoreViewInfo(info);
			return text;
		}

		/// <summary>
		/// テキストを設定
		/// </summary>
		public void SetText(string text) {
			// The select-all has to come first so the inserted text takes the place of the whole
			// existing text.
			SelectAll(); // 全部選択
			InsertString(text, INSERT_TYPE.INSERT);
		}

		/// <summary>
		/// キャレットの位置を取得します。<br/>
		/// ME_GET_CARET_POS
		/// </summary>
		public Point GetCaretPos(bool logical) {
			var pos = new Point();
			// The editor writes the position into pos, in the kind given by WPARAM.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_CARET_POS, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), ref pos);
			return pos;
		}
		public Point GetCaretPosOfScreen() {
			var pos = new Point();
			// Same message, with POS_DEVICE (2) in WPARAM.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_CARET_POS, (IntPtr)POS_DEVICE, ref pos);
			return pos;
		}


		/// <summary>
		/// キャレットの位置を設定します。<br/>
		/// ME_SET_CARET_POS
		/// </summary>
		public void SetCaretPos(int x, int y, bool logical) {
			var pos = new Point(x, y);
			// The position goes by ref in LPARAM and the coordinate kind in WPARAM.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_CARET_POS, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), ref pos);
		}
        public void SetCaretPos(Point pos, bool logical) {
            SetCaretPos(pos.x, pos.y, logical);
        }

        /// <summary>
        /// キャレットの位置を設定します。extend が true の場合は WPARAM の上位ワードに 1 を設定します。<br/>
        /// ME_SET_CARET_POS
        /// </summary>
        public void SetCaretPosEx(int x, int y, bool extend, bool logical) {
            // Packs extend into bit 16 and the coordinate kind into the low bits, e.g. extend with
            // logical gives 0x10001 and extend with view gives 0x10000.
            var wparam = (extend?1:0)<<16 | (logical ? POS_LOGICAL : POS_VIEW);
			var pos = new Point(x, y);
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_CARET_POS, (IntPtr)wparam, ref pos);
		}
        public void SetCaretPosEx(Point pos, bool extend, bool logical) {
            SetCaretPosEx(pos.x, pos.y, extend, logical);
        }


		/// <summary>
        /// スクロール位置を取得します。<br/>
        /// ME_GET_SCROLL_POS
        /// </summary>
        public Point GetScrollPos() {
            var pos = new Point();
            // WPARAM is unused (0); the editor writes the scroll position into pos.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SCROLL_POS, IntPtr.Zero, ref pos);
            return pos;
        }

		/// <summary>
		/// スクロール位置を設定します。<br/>
		/// ME_SET_SCROLL_POS
		/// </summary>
		public void SetScrollPos(int x, int y) {
			var point = new Point(x, y);
			// The new scroll position goes by ref in LPARAM.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_SCROLL_POS, IntPtr.Zero, ref point);
		}
		public void SetScrollPos(Point point) {
			SetScrollPos(point.x, point.y);
		}

		/// <summary>
		/// 何文字め(LPARAM)が何行めにあるか<br/>
		/// ME_LINE_FROM_CHAR
		/// </summary>
		public int LineFromChar(int serialIndex, bool logical) {
			// The serial index goes in LPARAM and the coordinate kind in WPARAM; the reply is the
			// line holding that index.
			return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LINE_FROM_CHAR, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), (IntPtr)serialIndex);
		}

		/// <summary>
		/// 何行め(LPARAM)の先頭の値<br/>
		/// ME_LINE_INDEX
		/// </summary>
		public int LineIndex(int line, bool logical) {
			// Reverse of LineFromChar: the line goes in LPARAM, and the reply is the value for
			// that line's first position.
			return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LINE_INDEX, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), (IntPtr)line);
		}

		/// <summary>
		/// ME_LOGICAL_TO_SERIALPOS
		/// </summary>
		public int LogicalToSerial(int x, int y) {
			var pos = new Point(x, y);
			// The position goes by ref in LPARAM, and the reply is the serial index. GetLength and
			// SelectAll call this with x equal to the last line's length to find the end of the
			// text.
			return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LOGICAL_TO_SERIAL, IntPtr.Zero, ref pos);
		}
		public int LogicalToSerial(Point point) {
			return LogicalToSerial(point.x, point.y);
		}

		/// <summary>
		/// ME_LOGICAL_TO_VIEWPOS
		/// </summary>
		public Point LogicalToView(int x, int y) {
			var point = new Point(x, y);
			var result = new Point();
			// The input point goes in WPARAM, and the editor writes the view position into result.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LOGICAL_TO_VIEW, ref point, ref result);
			return result;
		}
		public Point LogicalToView(Point point) {
			return LogicalToView(point.x, point.y);
		}

		/// <summary>
		/// ME_SERIAL_TO_LOGICALPOS
		/// </summary>
		public Point SerialToLogical(int serialIndex) {
			var pos = new Point();
			// The serial index goes in WPARAM, and the logical position comes back in pos.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SERIAL_TO_LOGICAL, (IntPtr)serialIndex, ref pos);
			return pos;
		}

		/// <summary>
		/// ME_VIEW_TO_LOGICALPOS
		/// </summary>
		public Point ViewToLogical(int x, int y) {
			var point = new Point(x, y);
			var result = new Point();
			// The input point goes in WPARAM, and the editor writes the logical position into
			// result.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_VIEW_TO_LOGICAL, ref point, ref result);
			return result;
		}
		public Point ViewToLogical(Point point) {
			return ViewToLogical(point.x, point.y);
		}

		/// <summary>
		/// 変更されているかどうかを取得します。<br/>
		/// ME_GET_MODIFIED
		/// </summary>
		public bool GetModified() {
			// Any nonzero reply means modified.
			return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_MODIFIED, IntPtr.Zero, IntPtr.Zero) != IntPtr.Zero;
		}

		/// <summary>
		/// 変更されたかのフラグを設定<br/>
		/// ME_SET_MODIFIED
		/// </summary>
		/// <param name="modified">変更フラグ</param>
		public void SetModified(bool modified) {
			// Sends 1 or 0 in WPARAM.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_MODIFIED, (IntPtr)(modified ? 1 : 0), IntPtr.Zero);
		}

		/// <summary>
		/// 選択文字列を取得<br/>
		/// ME_GET_SEL_TEXT
		/// </summary>
		public string GetSelText() {
			// Uses the same grow-and-retry pattern as GetLine, but with the capacity in WPARAM. A
			// full reply (Capacity - 1 characters) leads to a size query with WPARAM 0, then a
			// second read that passes the reported size.
			InitBuf();
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_TEXT, (IntPtr)buf.Capacity, buf);
			if (buf.Length == buf.Capacity - 1) {
				var size = (uint)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_TEXT, IntPtr.Zero, IntPtr.Zero);
				buf.EnsureCapacity((int)size);
				SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_TEXT, (IntPtr)size, buf);
			}
			return buf.ToString();
		}

		/// <summary>
        /// 選択の開始位置を返します。論理位置または表示位置<br/>
		/// ME_GET_SEL_START
		/// </summary>
		public Point GetSelStart(bool logical) {
			// Raw start as reported, which may lie after the end; GetSelTop and GetSelBottom put
			// the two ends in order.
			var pos = new Point();
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_START, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), ref pos);
			return pos;
		}

		/// <summary>
        /// 選択の終了位置を返します。論理位置または表示位置<br/>
		/// ME_GET_SEL_END
		/// </summary>
		public Point GetSelEnd(bool logical) {
			var pos = new Point();
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_END, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), ref pos);
			return pos;
		}

		/// <summary>
		/// 選択範囲の先頭位置を返します。論理位置または表示位置<br/>
		/// ME_GET_SEL_START
		/// </summary>
		public Point GetSelTop(bool logical) {
			// Puts the two ends in order: on one line the smaller x comes first, otherwise the
			// smaller y. E.g. start (5,3) and end (2,1) return end (2,1).
			var start = GetSelStart(logical);
			var end = GetSelEnd(logical);
			if (start.y == end.y) {
				// 横方向のみの選択
				return start.x <= end.x ? start : end;
			} else if (start.y >= end.y) {
				// Equal lines were handled above, so here start.y > end.y and end comes first.
				return end;
			} else {
				return start;
			}
		}

		/// <summary>
		/// 選択範囲の末尾位置を返します。論理位置または表示位置<br/>
		/// ME_GET_SEL_END
		/// </summary>
		public Point GetSelBottom(bool logical) {
			// Mirror of GetSelTop: for start (5,3) and end (2,1), start is the bottom.
			var start = GetSelStart(logical);
			var end = GetSelEnd(logical);
			if (start.y == end.y) {
				// 横方向のみの選択
				return start.x <= end.x ? end : start;
			} else if (start.y <= end.y) {
				return end;
			} else {
				return start;
			}
		}
		
		/// <summary>
		/// 選択範囲を指定する<br/>
		/// ME_SET_SEL_VIEW
		/// </summary>
		public void SetSelView(int startX, int startY, int endX, int endY) {
			// Both points go by ref in view coordinates.
			var start = new Point(startX, startY);
			var end = new Point(endX, endY);
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_SEL_VIEW, ref start, ref end);
		}
		public void SetSelView(Point start, Point end) {
			SetSelView(start.x, start.y, end.x, end.y);
		}

		/// <summary>
		/// 選択範囲を指定する - 論理座標
		/// </summary>
		public void SetSelLogical(int startX, int startY, int endX, int endY) {
			// Converts each logical end to a view position first, so every selection goes through
			// ME_SET_SEL_VIEW.
			var start = LogicalToView(startX, startY);
			var end = LogicalToView(endX, endY);
			SetSelView(start, end);
		}
		public void SetSelLogical(Point start, Point end) {
			SetSelLogical(start.x, start.y, end.x, end.y);
		}

		/// <summary>
		/// キャレットから(WPARAM)の文字が選択状態に<br/>
		/// ME_SET_SEL_LENGTH
		/// </summary>
		/// <param name="length">
		/// ■指定方法<br/>
		/// 0の場合は、範囲選択をクリアし、キャレット位置は変わりません。<br/>
		/// 負数の場合は、上方向に範囲選択状態にします。<br/>
		/// 正数の場合は、下方向に範囲選択状態にします。<br/>
		/// </param>
		public void SetSelLength(int length) {
			// Counts from the caret, with the sign giving the direction; SelectAll and
			// Select(NONE) rely on this.
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_SEL_LENGTH, (IntPtr)length, IntPtr.Zero);
		}

		/// <summary>
		/// 選択情報を返します<br/>
		/// ME_GET_SEL_TYPE
		/// </summary>
		public SEL_TYPE GetSelType() {
			// Keeps only the low four bits of the reply, e.g. 0x12 becomes 2 (BOX).
			return (SEL_TYPE)((int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_TYPE, IntPtr.Zero, IntPtr.Zero) & 15);
		}

		/// <summary>
		/// 選択を行います
		/// </summary>
		/// <param name="box">箱型選択にする場合はTrue</param>
		public void Select(int beginX, int beginY, int endX, int endY, bool logical, bool box) {
			// A range on one line, or any non-box request, is selected as characters in the
			// requested coordinate kind.
			if (!box || (beginY == endY)) {
				if (logical) {
					SetSelLogical(beginX, beginY, endX, endY);
				} else {
					SetSelView(beginX, beginY, endX, endY);
				}
			} else {
				// 箱型選択を行う場合は、選択行の行端より位置選択を行った後に、
				// 右移動を行う事で箱選択状態にして選択します。

				var limit = GetLineLength(endY, logical);
				// Activates the editor window so the injected keys reach it, keeping the
				// previously active window for later.
				var save = SetActiveWindow(hwnd);

				// When the end line reaches endX, the code selects normally, then holds Shift+Alt
				// and steps one key away from the end toward the begin side and one key back. The
				// caret ends where it was, but the selection becomes a box; e.g. beginX 2 < endX 8
				// sends Left, then Right.
				if (limit >= endX) {
					Select(beginX, beginY, endX, endY, logical, false);
					// [Shift]+[Alt]を押したまま左右キーを往復させて箱型選択状態にします
					short code = beginX < endX ? (short)/* VK_LEFT */0x25 : (short)/* VK_RIGHT */0x27;
					// The return key is the opposite arrow of code.
					short antiCode = code == /* VK_LEFT */0x25 ? (short)/* VK_RIGHT */0x27 : (short)/* VK_LEFT */0x25;
					// Order matters: modifiers down, the two arrow taps, then modifiers released
					// in reverse order.
					var inputs = new SInput[] {
					  new SInput(/* VK_SHIFT */0x10, /*DOWN*/       1),
					  new SInput(/* VK_MENU */0x12, /*DOWN*/        1),
					  new SInput(code, /*DOWN*/                     1),
					  new SInput(code, /*UP*/                       3),
					  new SInput(antiCode, /*DOWN*/                 1),
					  new SInput(antiCode, /*UP*/                   3),
					  new SInput(/* VK_MENU */0x12, /*UP*/          3),
					  new SInput(/* VK_SHIFT */0x10, /*UP*/         3)
					};
					// Sends all entries in one call; the entry size comes from Marshal.SizeOf.
					SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(inputs[0]));
				} else {
					// The end line is shorter than endX, so the code selects up to its end
					// (limit), then holds Shift+Alt and presses Right endX - limit times to reach
					// the column past the text. E.g. endX 10 and limit 6 give 4 presses.
					Select(beginX, beginY, limit, endY, logical, false);
					var inputs = new List<SInput>();
					// [Shift]+[Alt]を押したまま行端から右キーで移動します
					inputs.Add(new SInput(/* VK_SHIFT */0x10, /*DOWN*/ 1));
					inputs.Add(new SInput(/* VK_MENU */0x12, /*DOWN*/  1));
					for (var i = endX - limit; i > 0; i--) {
						inputs.Add(new SInput(/* VK_RIGHT */0x27, /*DOWN*/ 1));
						inputs.Add(new SInput(/* VK_RIGHT */0x27, /*UP*/   3));
					}
					inputs.Add(new SInput(/* VK_MENU */0x12, /*UP*/    3));
					inputs.Add(new SInput(/* VK_SHIFT */0x10, /*UP*/   3));
					// The list always holds at least the four modifier entries, so inputs[0]
					// exists.
					SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf(inputs[0]));
				}
				// 最後に戻す
				if (save != IntPtr.Zero && save != hwnd) SetActiveWindow(save);
			}
		}

		/// <summary>
		/// 指定した座標で選択を行います。
		/// </summary>
		/// <param name="logical">論理座標扱いにする場合はTrue、表示位置の場合はFalse</param>
		/// <param name="selectType">選択タイプ</param>
		public void Select(int beginX, int beginY, int endX, int endY, bool logical, SEL_TYPE selectType) {
			// NONE clears the selection with SetSelLength(0) and ignores every coordinate; CHAR
			// and BOX go to the bool overload.
			if (selectType == SEL_TYPE.NONE) {
				// 選択なし
				SetSelLength(0);
			} else {
				Select(beginX, beginY, endX, endY, logical, selectType == SEL_TYPE.BOX);
			}
		}
		public void Select(Point begin, Point end, bool logical, bool box) {
			Select(begin.x, begin.y, end.x, end.y, logical, box);
		}
		public void Select(Point begin, Point end, bool logical, SEL_TYPE selectType) {
			Select(begin.x, begin.y, end.x, end.y, logical, selectType);
		}

		/// <summary>
		/// 全選択
		/// </summary>
		public int SelectAll() {
			// Computes the serial length of the text the same way GetLength(true) does, puts the
			// caret at the view start, and selects that many characters forward. The length is
			// returned.
			var numOfLines = GetLines(true);
			var lenOfLastLine = GetLineLength(numOfLines - 1, true);
			var length = LogicalToSerial(lenOfLastLine, numOfLines - 1);

			SetCaretPos(0, 0, false);
			SetSelLength(length);
			return length;
		}

		/// <summary>
		/// ME_ENUM_MODE
		/// </summary>
		public string[] EnumConfig() {
			// Makes two calls: WPARAM 0 returns the size in characters, then the list is written
			// into a char array of that size.
			var size = (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_ENUM_MODE, IntPtr.Zero, IntPtr.Zero);
			var chars = new char[size];
			SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_ENUM_MODE, (IntPtr)size, chars);
			// The last two characters are dropped and the rest is split on NUL, e.g. size 12
			// leaves a 10-character string. A size below 2 makes the string constructor throw.
			var list = new string(chars, 0, size - 2);
			return list.Split((char)0);
		}

        /// <summary>
        /// 現在の編集モード名を取得します<br/>
        /// ME_GET_MODE
        /// </summary>
        public string GetMode() {
            InitBuf();
            // The buffer is raised to MAX_MODE_NAME, since the request passes no size.
            if (buf.Capacity < MAX_MODE_NAME) buf.EnsureCapacity(MAX_MODE_NAME);
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_MODE, IntPtr.Zero, buf);
            return buf.ToString();
        }

        /// <summary>
        /// 編集モード名(LPARAM)に変更する<br/>
        /// ME_SET_MODE
        /// </summary>
        public void SetMode(string mode) {
            // The mode name is sent in LPARAM.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_MODE, IntPtr.Zero, mode);
        }

        /// <summary>
        /// UNDOバッファをクリア<br/>
        /// ME_EMPTY_UNDO_BUFFER
        /// </summary>
        public void EmptyUndoBuffer() {
            // Both parameters are unused (0).
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_EMPTY_UNDO_BUFFER, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// WPARAM: 挿入タイプ(挿入/上書) LPARAM:文字列<br/>
        /// ME_INSERT_STRING
        /// </summary>
        public void InsertString(string text, INSERT_TYPE type) {
            // The type is sent as its int value (0, 1 or 2) in WPARAM, with the text in LPARAM.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INSERT_STRING, (IntPtr)(int)type, text);
        }

        /// <summary>
        /// 文字列(LPARAM)を検索します<br/>
        /// ME_FIND
        /// </summary>
        public bool Find(string text, FIND_FLAG flags) {
            // The flags go in WPARAM as an int and the search text in LPARAM; a nonzero reply
            // becomes true.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_FIND, (IntPtr)(int)flags, text) != IntPtr.Zero;
        }

        /// <summary>
        /// 文字列を置換します。
        /// LPARAM: 検索文字列 "\0" 置換文字列 "\0"<br/>
        /// ME_REPLACE
        /// </summary>
        public bool Replace(string from, string to, FIND_FLAG flags) {
            // Builds one buffer laid out as from, NUL, to, NUL; e.g. "a" and "b" give 4
            // characters, exactly the capacity from.Length + to.Length + 2. A null argument throws
            // at .Length.
            var sb = new StringBuilder(from.Length + to.Length + 2);
            sb.Append(from);
            sb.Append('\0');
            sb.Append(to);
            sb.Append('\0');
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_REPLACE, (IntPtr)(int)flags, sb) != IntPtr.Zero;
        }

        /// <summary>
        /// ME_CONVERT
        /// </summary>
        public bool Convert(uint flags) {
            // The flags come from CONVERT_FLAG and go in WPARAM; a nonzero reply becomes true.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_CONVERT, (IntPtr)flags, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// ガターに表示している桁数を返します<br/>
        /// ME_GET_MARGIN
        /// </summary>
        public int GetMargin() {
            // Returns the reply as the digit count.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_MARGIN, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// ME_GET_VERSION
        /// </summary>
        public uint GetVersion() {
            // Returns the raw reply as uint.
            return (uint)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_VERSION, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 再描画するかどうかを設定します<br/>
        /// ME_REDRAW
        /// </summary>
        public void SetRedraw(bool redraw) {
            // Sends 1 or 0 in WPARAM.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_REDRAW, (IntPtr)(redraw ? 1 : 0), IntPtr.Zero);
        }

        /// <summary>
        /// 文字(WPARAM)が半角か全角かを調べます<br/>
        /// ME_IS_CHAR_HALF_OR_FULL
        /// </summary>
        public int IsCharHalfOrFull(char ch) {
            // The char goes in WPARAM as its UTF-16 code unit, and the raw int reply is returned
            // without interpretation.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_IS_CHAR_HALF_OR_FULL, (IntPtr)(int)ch, IntPtr.Zero);
        }

        #region ME_INFO

        /// <summary>
        /// ドキュメントのパスを取得します<br/>
        /// ME_INFO
        /// </summary>
        public string GetDocumentPath() {
            // Index -1 puts 0 in the high word, the form with no index.
            return GetDocumentPath(-1);
        }
        public string GetDocumentPath(int index) {
            InitBuf();
            // WPARAM = ((index + 1) << 16) | 256, e.g. index 2 gives 0x30100 and index -1 gives
            // 0x100. No size is sent, so the path has to fit the buffer's current capacity, which
            // is at least 1024.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)((((index + 1) << 16) | (int)INFO_CODE.MI_GET_FILE_NAME)), buf);
            return buf.ToString();
        }

        /// <summary>
        /// Meryのバージョンを取得します
        /// </summary>
        public string GetAppVersion() {
            InitBuf();
            // No size is sent; the reply text lands in the shared buffer.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_APP_VERSION), buf);
            return buf.ToString();
        }

        /// <summary>
        /// ウィンドウが結合されているかどうか<br/>
        /// true = 結合 false = 非結合
        /// </summary>
        public bool IsCombined() {
            // Any nonzero reply means combined.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_IS_WINDOW_COMBINED), IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// ウィンドウを結合するかどうか設定します
        /// </summary>
        public void SetCombied(bool combie) {
            // The flag travels in LPARAM as 1 or 0, while WPARAM holds the sub-code.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_WINDOW_COMBINE), (IntPtr)(combie ? 1 : 0));
        }

        /// <summary>
        /// ドキュメントの数を返します
        /// </summary>
        public int GetDocumentCount() {
            // Returns the reply as the count.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_DOC_COUNT), IntPtr.Zero);
        }

        /// <summary>
        /// インデックスからドキュメントのウィンドウハンドルを返します
        /// </summary>
        public IntPtr GetDocument(int index) {
            // The index goes in LPARAM, and the reply is returned as the window handle.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_INDEX_TO_DOC), (IntPtr)index);
        }

        /// <summary>
        /// ドキュメントのウィンドウハンドルからインデックスを返します
        /// </summary>
        public int GetDocumentIndex(IntPtr hWnd) {
            // The handle goes in LPARAM, and the reply is returned as the index.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_DOC_TO_INDEX), hWnd);
        }

        /// <summary>
        /// アクティブなドキュメントのインデックスを返します
        /// </summary>
        public int GetActiveDocumentIndex() {
            // Returns the reply as the index.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_ACTIVE_INDEX), IntPtr.Zero);
        }

        /// <summary>
        /// アクティブにするドキュメントのインデックスを指定します
        /// </summary>
        public void SetActiveDocument(int index) {
            // Overload by index; the IntPtr overload below selects a document by handle instead.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_SET_ACTIVE_INDEX), (IntPtr)index);
        }

        /// <summary>
        /// アクティブなドキュメントのウィンドウハンドルを返します
        /// </summary>
        public IntPtr GetActiveDocument() {
            // Returns the reply as the window handle.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_ACTIVE_DOC), IntPtr.Zero);
        }

        /// <summary>
        /// アクティブにするドキュメントのウィンドウハンドルを指定します
        /// </summary>
        public void SetActiveDocument(IntPtr hWnd) {
            // The handle goes in LPARAM.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_SET_ACTIVE_DOC), hWnd);
        }

        /// <summary>
        /// ドキュメントを閉じます
        /// </summary>
        public void CloseDocument() {
            // Index -1 gives 0 in the high word.
            CloseDocument(-1);
        }
        public void CloseDocument(int index) {
            // Packs the index the same way GetDocumentPath does, e.g. index 0 gives 0x1010B.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(((index + 1) << 16) | (int)INFO_CODE.MI_CLOSE_DOC), IntPtr.Zero);
        }

        /// <summary>
        /// ドキュメントを保存します
        /// </summary>
        public void SaveDocument() {
            // Sends the bare sub-code, the same WPARAM that SaveDocument(-1) produces.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_SAVE_DOC), IntPtr.Zero);
        }
        public void SaveDocument(int index) {
            // Packs the index into the high word as index + 1, e.g. index 1 gives 0x2010C.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(((index + 1) << 16) | (int)INFO_CODE.MI_SAVE_DOC), IntPtr.Zero);
        }

        /// <summary>
        /// 表示用フォントの名前を取得します
        /// </summary>
        public string GetFontName() {
            InitBuf();
            // No size is sent; the font name lands in the shared buffer.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_FONT_NAME), buf);
            return buf.ToString();
        }

        /// <summary>
        /// 表示用フォントの文字セットを取得します
        /// </summary>
        public string GetCharset() {
            InitBuf();
            // The reply is read as text from the shared buffer, not as a number.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_FONT_CHARSET), buf);
            return buf.ToString();
        }

        /// <summary>
        /// 表示用フォントのサイズを取得します
        /// </summary>
        public int GetFontSize() {
            // Returns the reply as the size.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_FONT_SIZE), IntPtr.Zero);
        }

        /// <summary>
        /// 表示用フォントのタイプに応じた文字色を取得します
        /// </summary>
        public Color GetTextColor(COLOR_TYPE color) {
            // Red comes from the low byte of the reply, green from the next byte and blue from
            // bits 16-23. A top byte of 0x1F gives alpha 0; any other top byte gives 255. E.g.
            // 0x00FF8000 gives R 0x00, G 0x80, B 0xFF, opaque.
            var rgb = (uint)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_TEXT_COLOR), (IntPtr)(int)color).ToInt32();
            return Color.FromArgb(((rgb >> 24) == 0x1F) ? 0 : 255, (int)(rgb & 255), (int)((rgb >> 8) & 255), (int)((rgb >> 16) & 255));
        }

        /// <summary>
        /// 表示用フォントのタイプに応じた背景色を取得します
        /// </summary>
        public Color GetBackColor(COLOR_TYPE color) {
            var rgb = (uint)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_BACK_COLOR), (IntPtr)(int)color).ToInt32();
            // Same unpacking as GetTextColor.
            return Color.FromArgb(((rgb >> 24) == 0x1F) ? 0 : 255, (int)(rgb & 255), (int)((rgb >> 8) & 255), (int)((rgb >> 16) & 255));
        }

        /// <summary>
        /// 色反転機能が有効かどうかを判定します<br/>
        /// true = 有効 false = 無効
        /// </summary>
        public bool IsInvertColor() {
            // Any nonzero reply means enabled.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)(INFO_CODE.MI_GET_INVERT_COLOR), IntPtr.Zero) != IntPtr.Zero;
        }

        #endregion

        /// <summary>
        /// ME_GET_STATUS
        /// </summary>
        public string GetStatus() {
            InitBuf();
            // Uses the grow-and-retry pattern: capacity in WPARAM, a size query with WPARAM 0 when
            // the reply is full, then a reread with the new Capacity.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_STATUS, (IntPtr)buf.Capacity, buf);
            if (buf.Length == buf.Capacity - 1) {
                buf.EnsureCapacity((int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_STATUS, IntPtr.Zero, IntPtr.Zero));
                SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_STATUS, (IntPtr)buf.Capacity, buf);
            }
            return buf.ToString();
        }

        /// <summary>
        /// 指定した文字列をステータスバーに表示する<br/>
        /// ME_SET_STATUS
        /// </summary>
        public void SetStatus(string text) {
            // The text goes in LPARAM.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_STATUS, IntPtr.Zero, text);
        }

        /// <summary>
        /// ME_MATCH_REGEX
        /// </summary>
        public struct MatchRegexResult {
            /// <summary>
            /// hasMatch is the nonzero reply of the last request; result is the output text from
            /// that request.
            /// </summary>
            public bool hasMatch;
            public string result;
        }

        /// <summary>
        /// 正規表現によるマッチ<br/>
        /// ME_MATCH_REGEX
        /// </summary>
        public MatchRegexResult MatchRegex(int size, string text, string regex, string replace, FIND_FLAG flags) {
            // Prepares the output space in the shared buffer before the request, sized from the
            // input text and the current capacity.
            InitBuf();
            var info = new MATCH_REGEX_INFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.flags = (uint)flags;
            info.regex = regex;
            info.text = text;
            info.replace = replace;
            // size is raised to at least text.Length, so the -1 passed by the short overload
            // becomes text.Length.
            if (size < text.Length) size = text.Length;
            if (size > buf.Capacity) buf.EnsureCapacity(size);
            // Setting Length to Capacity pads with NUL characters, so ToString gives a string of
            // Capacity NULs that marshals as a writable area of cchResult characters.
            buf.Length = buf.Capacity;
            info.result = buf.ToString();
            info.cchResult = (uint)info.result.Length;
            var hasMatch = false;
            for (; ; ) {
                // Each pass sends the same request with a fresh output area; info.result comes
                // back as the editor's output.
                hasMatch = SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_MATCH_REGEX, IntPtr.Zero, ref info) != IntPtr.Zero;
                // Stop on no match, or when the result is shorter than the result space minus one.
                // Otherwise the result may be cut off, so the space is doubled and the call
                // repeated; for example, 1024 becomes 2048.
                if (!hasMatch || info.result.Length < info.cchResult - 1) break;
                // バッファが足りない可能性があるので、バッファを増やして再トライ
                buf.EnsureCapacity(buf.Capacity * 2);
                // Refills the doubled buffer with NULs and resets the output string and its length
                // before the retry.
                buf.Length = buf.Capacity;
                info.result = buf.ToString();
                info.cchResult = (uint)info.result.Length;
            }
            // buf is left padded to its capacity; the next InitBuf clears it.
            return new MatchRegexResult() {
                hasMatch = hasMatch,
                result = info.result
            };
        }
        /// <summary>
        /// size -1 makes the output space text.Length, or the buffer's current capacity if that is
        /// larger.
        /// </summary>
        public MatchRegexResult MatchRegex(string text, string regex, string replace, FIND_FLAG flags) {
            return MatchRegex(-1, text, regex, replace, flags);
        }

        /// <summary>
        /// ME_FIND_REGEX
        /// </summary>
        public struct FindRegexResult {
            /// <summary>
            /// start and end bound the match, and next is where the following search begins. All
            /// three are character indexes into the whole text, not relative to offset.
            /// </summary>
            public bool hasHit;
            public int start;
            public int end;
            public int next;
        }

        /// <summary>
        /// 正規表現による検索
        /// </summary>
        /// <param name="text">検索する文章</param>
        /// <param name="offset">検索開始位置　位置は文字単位で指定(文章の先頭は0)</param>
        /// <param name="regex">正規表現</param>
        /// <param name="flags">フラグ (FIND_FLAGS) REG_EXP, MATCH_CASE, ONLY_WORD が有効</param>
        /// <returns>見つかった場合はTrueが入っている</returns>
        public FindRegexResult FindRegex(string text, int offset, string regex, FIND_FLAG flags) {
            // Copies text to unmanaged UTF-16 memory, points the request offset characters into
            // it, and gives the editor three slots to write the match addresses into. Those
            // addresses are then turned back into character indexes, and both unmanaged blocks are
            // freed.
            var info = new FIND_REGEX_INFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.flags = (uint)flags;
            info.regex = regex;
            var result = new FindRegexResult();
            // Bytes per UTF-16 character, used both to move the start pointer and to turn byte
            // distances into indexes.
            const int len = 2;
            var text_ = Marshal.StringToHGlobalUni(text);
            // The search begins offset characters in, e.g. offset 10 moves the pointer 20 bytes.
            info.text = IntPtr.Add(text_, offset * len);
            // One block holds three consecutive pointer-sized slots: start, end and next.
            var mem = Marshal.AllocHGlobal(IntPtr.Size * 3);
            info.start = mem;
            info.end = IntPtr.Add(info.start, IntPtr.Size);
            info.next = IntPtr.Add(info.end, IntPtr.Size);
            result.hasHit = SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_FIND_REGEX, IntPtr.Zero, ref info) != IntPtr.Zero;
            if (result.hasHit) {
                // Turns an address back into an index as (address - base) / 2, e.g. base 0x1000
                // and start address 0x100A give 5. The index counts from the start of text even
                // when offset > 0.
                result.start = (Marshal.ReadInt32(info.start) - text_.ToInt32()) / len;
                result.end = (Marshal.ReadInt32(info.end) - text_.ToInt32()) / len;
                result.next = (Marshal.ReadInt32(info.next) - text_.ToInt32()) / len;
            } else {
                // Without a hit, all three indexes are 0.
                result.start = result.end = result.next = 0;
            }
            // Both blocks are freed only after the slots have been read.
            Marshal.FreeHGlobal(text_);
            Marshal.FreeHGlobal(mem);
            return result;
        }
        public FindRegexResult FindRegex(string text, string regex, FIND_FLAG flags) {
            // Searches from the first character.
            return FindRegex(text, 0, regex, flags);
        }

        /// <summary>
        /// すべてを検索
        /// </summary>
        /// <param name="text">検索する文章</param>
        /// <param name="offset">検索開始位置　位置は文字単位で指定(文章の先頭は0)</param>
        /// <param name="to">この位置で検索を打ち切る位置は文字単位で指定</param>
        /// <param name="regex">正規表現</param>
        /// <param name="flags">フラグ (FIND_FLAGS) REG_EXP, MATCH_CASE, ONLY_WORD が有効</param>
        /// <returns>見つかった結果の一覧</returns>
        public FindRegexResult[] FindRegexAll(string text, int offset, int to, string regex, FIND_FLAG flags) {
            // Repeats the FindRegex request over one unmanaged copy of text. Each search restarts
            // at the previous hit's next index, and hits are collected until there is no match,
            // or, when to >= 0, until a match starts at or after to.
            var info = new FIND_REGEX_INFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.flags = (uint)flags;
            info.regex = regex;
            var results = new List<FindRegexResult>();
            const int len = 2;
            var text_ = Marshal.StringToHGlobalUni(text);
            var mem = Marshal.AllocHGlobal(IntPtr.Size * 3);
            for (; ; ) {
                var result = new FindRegexResult();
                // Only the text pointer changes between passes; the three slot pointers are reset
                // to the same reused block.
                info.text = IntPtr.Add(text_, offset * len);
                info.start = mem;
                info.end = IntPtr.Add(info.start, IntPtr.Size);
                info.next = IntPtr.Add(info.end, IntPtr.Size);
                result.hasHit = SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_FIND_REGEX, IntPtr.Zero, ref info) != IntPtr.Zero;
                if (!result.hasHit) break;
                result.start = (Marshal.ReadInt32(info.start) - text_.ToInt32()) / len;
                result.end = (Marshal.ReadInt32(info.end) - text_.ToInt32()) / len;
                result.next = (Marshal.ReadInt32(info.next) - text_.ToInt32()) / len;
                // to < 0 means no limit, and the stopping match is not added; e.g. with to 50, a
                // match starting at 50 ends the loop.
                if (to >= 0 && to <= result.start) break;
                results.Add(result);
                offset = result.next;
            }
            Marshal.FreeHGlobal(text_);
            Marshal.FreeHGlobal(mem);
            return results.ToArray();
        }
        public FindRegexResult[] FindRegexAll(string text, int offset, string regex, FIND_FLAG flags) {
            // -1 for to searches to the end of the text.
            return FindRegexAll(text, offset, -1, regex, flags);
        }
        public FindRegexResult[] FindRegexAll(string text, string regex, FIND_FLAG flags) {
            // Searches the whole text from index 0.
            return FindRegexAll(text, 0, -1, regex, flags);
        }

        /// <summary>
        /// ME_CUSTOM_BAR_OPEN
        /// </summary>
        private int CustomBarOpen(IntPtr hClientWnd, string title, BAR_POS pos) {

            // The reply is returned as the bar ID; hwndCustomBar is neither set nor read back.
            var info = new CUSTOM_BAR_INFO();
            info.cbsize = (uint)Marshal.SizeOf(info);
            info.hwndClient = hClientWnd;
            info.title = title;
            info.iPos = (int)pos;
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_CUSTOM_BAR_OPEN, IntPtr.Zero, ref info);

        }
        /// <summary>
        /// For a Form, the style is masked, the clip flags are added, and CHILD is added when
        /// isChild is set, all before the handle goes to the editor. Other controls keep their
        /// style.
        /// </summary>
        public int CustomBarOpen(Control client, string title, BAR_POS pos, bool isChild) {
            var hWnd = client.Handle;
            if (client is Form) {
                // カスタムバーの子ウィンドウにするのでCAPTIONは困る
                var style = GetWindowLong(hWnd, (int)GWL_INDEX.STYLE);
                // The mask clears its bits first; the clip and child bits are ORed in afterwards,
                // so they end up set.
                style &= 0x7F30FFFF;
                style |= (uint)(WINDOW_STYLE.CLIPSIBLINGS | WINDOW_STYLE.CLIPCHILDREN);
                if (isChild) style |= (uint)WINDOW_STYLE.CHILD;
                SetWindowLong(hWnd, (int)GWL_INDEX.STYLE, style);
            }
            var barID = CustomBarOpen(hWnd, title, pos);
            // The control is shown only when the editor returns an ID above 0.
            if (barID > 0) client.Visible = true;
            return barID;
        }
        public int CustomBarOpen(Control client, string title, BAR_POS pos) {
            // Defaults to making the form a child window.
            return CustomBarOpen(client, title, pos, true);
        }

        /// <summary>
        /// ME_CUSTOM_BAR_CLOSE
        /// </summary>
        public void CustomBarClose(int barID) {
            // The bar ID goes in WPARAM.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_CUSTOM_BAR_CLOSE, (IntPtr)barID, IntPtr.Zero);
        }

        /// <summary>
        /// ME_TOOL_BAR_OPEN
        /// </summary>
        private int ToolBarOpen(IntPtr hClientWnd, uint flags, bool visible) {
            // The reply is returned as the toolbar ID.
            var tb = new TOOLBAR_INFO();
            tb.cbsize = (uint)Marshal.SizeOf(tb);
            tb.hwndClient = hClientWnd;
            tb.nFlags = flags;
            tb.bVisible = visible ? 1 : 0;
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_TOOL_BAR_OPEN, IntPtr.Zero, ref tb);
        }
        /// <summary>
        /// Same style rewrite as CustomBarOpen, except that CHILD is always added; the control's
        /// Visible is not touched here.
        /// </summary>
        public int ToolBarOpen(Control client, uint flags, bool visible) {
            var hWnd = client.Handle;
            if (client is Form) {
                // ツールバーの子ウィンドウにするのでCAPTIONは困る
                var style = GetWindowLong(hWnd, (int)GWL_INDEX.STYLE);
                // The same fixed mask as in CustomBarOpen is applied before the new bits are ORed
                // in.
                style &= 0x7F30FFFF;
                style |= (uint)(WINDOW_STYLE.CHILD | WINDOW_STYLE.CLIPSIBLINGS | WINDOW_STYLE.CLIPCHILDREN);
                SetWindowLong(hWnd, (int)GWL_INDEX.STYLE, style);
            }
            return ToolBarOpen(hWnd, flags, visible);
        }

        /// <summary>
        /// ME_TOOL_BAR_CLOSE
        /// </summary>
        /// <returns>既に表示されていたらTrue、既に隠されていたらFalse</returns>
        public bool ToolBarClose(int toolbarID) {
            // The toolbar ID goes in WPARAM; any nonzero reply becomes true.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_TOOL_BAR_CLOSE, (IntPtr)toolbarID, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// ME_TOOL_BAR_SHOW
        /// </summary>
        /// <returns>既に表示されていたらTrue、既に隠されていたらFalse</returns>
        public bool ToolBarShow(int toolbarID, bool visible) {
            // The ID goes in WPARAM and the visibility, 1 or 0, in LPARAM.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_TOOL_BAR_SHOW, (IntPtr)toolbarID, (IntPtr)(visible ? 1 : 0)) != IntPtr.Zero;
        }

        /// <summary>
        /// アウトプットバーを表示します <br/>
        /// ME_OUTPUT_STRING
        /// </summary>
        /// <returns>既に表示されていたらTrue、既に隠されていたらFalse</returns>
        public bool OutputBarOpen() {
            // The command OPEN (1) goes in WPARAM with no text.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_OUTPUT_STRING, (IntPtr)(int)OUTPUTBAR_COMMAND.OPEN, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// アウトプットバーを非表示にします<br/>
        /// ME_OUTPUT_STRING
        /// </summary>
        /// <returns>既に表示されていたらTrue、既に隠されていたらFalse</returns>
        public bool OutputBarClose() {
            // The command CLOSE (2) goes in WPARAM.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_OUTPUT_STRING, (IntPtr)(int)OUTPUTBAR_COMMAND.CLOSE, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// アウトプットバーにフォーカスを移します<br/>
        /// ME_OUTPUT_STRING
        /// </summary>
        /// <returns>既に表示されていたらTrue、隠されていたのに表示したらFalse</returns>
        public bool OutputBarFocus() {
            // The command FOCUS (4) goes in WPARAM.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_OUTPUT_STRING, (IntPtr)(int)OUTPUTBAR_COMMAND.FOCUS, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// アウトプットバーにクリアを行います<br/>
        /// ME_OUTPUT_STRING
        /// </summary>
        /// <returns>既に表示されていたらTrue、隠されていたのに表示したらFalse</returns>
        public bool OutputBarClear() {
            // The command CLEAR (8) goes in WPARAM.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_OUTPUT_STRING, (IntPtr)(int)OUTPUTBAR_COMMAND.CLEAR, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// アウトプットバーに文字列を追記します<br/>
        /// ME_OUTPUT_STRING
        /// </summary>
        /// <returns>既に表示されていたらTrue、隠されていたのに表示したらFalse</returns>
        public bool OutputBarWrite(string text) {
            // WPARAM 0, unlike the command values, goes with the text in LPARAM.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_OUTPUT_STRING, IntPtr.Zero, text) != IntPtr.Zero;
        }

        /// <summary>
        /// アウトプットバーに文字列を改行ありで追記します<br/>
        /// ME_OUTPUT_STRING
        /// </summary>
        /// <returns>既に表示されていたらTrue、隠されていたのに表示したらFalse</returns>
        public bool OutputBarWriteln(string text) {
            // Appends a single '\n' and sends the result through OutputBarWrite.
            return OutputBarWrite(text + '\n');
        }

        /// <summary>
        /// アウトプットバーのテキストを取得します<br/>
        /// ME_GET_OUTPUT_STRING
        /// </summary>
        public string OutputBarGetText() {
            // Uses the grow-and-retry pattern: capacity in WPARAM, a size query with WPARAM 0 when
            // the reply is full, then a reread with the new Capacity.
            InitBuf();
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_OUTPUT_STRING, (IntPtr)buf.Capacity, buf);
            if (buf.Length == buf.Capacity - 1) {
                buf.EnsureCapacity((int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_OUTPUT_STRING, IntPtr.Zero, IntPtr.Zero));
                SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_OUTPUT_STRING, (IntPtr)buf.Capacity, buf);
            }
            return buf.ToString();
        }


        #endregion
    }
}
