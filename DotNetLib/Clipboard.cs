using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Mery.DotNetLib
{
	/// <summary>
	/// カスタムフォーマットに対応したクリップボード処理
	/// </summary>
	public class Clipboard{
		#region メソッド

		/// <summary>
		/// クリップボードを開く
		/// </summary>
		/// <returns>関数が成功すると0以外、失敗すると0が返る</returns>
		[DllImport("User32.dll")]
		private static extern bool OpenClipboard(IntPtr hWndOwner);

		/// <summary>
		/// 指定したデータをクリップボードに格納する
		/// </summary>
		/// <param name="format">指定するクリップボードフォーマット</param>
		/// <param name="hMem">指定するクリップボードデータのハンドル</param>
		/// <returns>
		/// 関数が成功すると格納したクリップボードデータのハンドル、失敗するとNULLが返る。
		/// クリップボードを閉じると、解放される
		/// </returns>
		[DllImport("User32.dll")]
		private static extern IntPtr SetClipboardData(uint format, IntPtr hMem);

		/// <summary>
		/// クリップボードから指定した形式のデータを取得する
		/// </summary>
		/// <param name="format">取得するクリップボードフォーマット</param>
		/// <returns>
		/// 関数が成功すると取得したクリップボードデータのハンドル、失敗するとNULLが返る。
		/// クリップボードを閉じられるまでは、保護される
		/// </returns>
		[DllImport("User32.dll")]
		private static extern IntPtr GetClipboardData(uint format);

		/// <summary>
		/// クリップボードデータのフォーマット名を取得する
		/// </summary>
		/// <param name="format">指定するクリップボードフォーマット</param>
		/// <param name="formatName">フォーマット名を格納するバッファを持つ文字列ビルダ。</param>
		/// <param name="maxCount">フォーマットを格納するバッファの最大サイズ。</param>
		/// <returns>
		/// 関数が成功すると格納したクリップボードデータのフォーマット名のバイト数、失敗すると0が返る
		/// </returns>
		[DllImport("User32.dll", EntryPoint="GetClipboardFormatNameW", CharSet=CharSet.Unicode)]
		private static extern int _GetClipboardFormatName(uint format, StringBuilder formatName, int maxCount);

		/// <summary>
		/// Clipboardを空にする
		/// </summary>
		/// <returns>関数が成功すると0以外、失敗すると0が返る</returns>
		[DllImport("User32.dll")]
		private static extern bool EmptyClipboard();

		/// <summary>
		/// クリップボードを解放する
		/// </summary>
		/// <returns>関数が成功すると0以外、失敗すると0が返る</returns>
		[DllImport("User32.dll")]
		private static extern bool CloseClipboard();

		/// <summary>
		/// ユーザー定義のカスタムフォーマット名で一意の書式識別子を受け取る
		/// </summary>
		/// <param name="formatName">登録するクリップボードフォーマット名</param>
		/// <returns>
		///  関数が成功すると一意の書式識別子、失敗すると0が返る。
		/// </returns>
		[DllImport("User32.dll", EntryPoint="RegisterClipboardFormatW", CharSet=CharSet.Unicode)]
		private static extern uint RegisterClipboardFormat(string formatName);
		
		/// <summary>
		/// クリップボードの指定した形式のデータが利用できるかを判断する
		/// </summary>
		/// <param name="format">判断したい書式識別子</param>
		/// <returns>クリップボードが指定した形式である場合、0以外、指定した形式でない場合、0が戻り値</returns>
		[DllImport("User32.dll")]
		private static extern bool IsClipboardFormatAvailable(uint format);
		
		/// <summary>
		/// ハンドルが指すメモリブロックをロックし、その先頭へのポインタを返す。
		/// ロックが外されるか、オブジェクトの参照カウントがゼロになるまでは、
		/// メモリブロックは移動もしないし、破棄もされない
		/// </summary>
		/// <param name="hMem">ロックするメモリブロックのハンドル</param>
		/// <returns>
		/// 関数が成功すると、ロックしたメモリブロックの先頭へのポイント、失敗するとNULLが返る
		/// </returns>
		[DllImport("Kernel32.dll")]
		private static extern IntPtr GlobalLock(IntPtr hMem);
		
		/// <summary>
		/// ロックされているメモリブロックのアンロック
		/// </summary>
		/// <param name="hMem">アンロックするメモリブロックのハンドル</param>
		/// <returns>
		/// 関数が成功すると0以外の値、失敗するとNULLが返る。
		/// 呼び出し時に hMemがアンロックされている場合は 0、エラーの場合はエラーコードが返される。
		/// </returns>
		[DllImport("Kernel32.dll")]
		private static extern bool GlobalUnlock(IntPtr hMem);
		#endregion

		#region 定数

		#region マジックナンバー

		/// <summary>
		/// メモリ ブロックを可動状態でアロケートする
		/// </summary>
		private const uint GMEM_MOVEABLE = (0x0002);

		/// <summary>
		/// メモリをゼロ クリアする。
		/// </summary>
		private const uint GMEM_ZEROINIT = (0x0040);

		/// <summary>
		/// 呼び出し側のアロケート メソッドとの互換性のみを確保するために使用する。
		/// </summary>
		private const uint GMEM_DDESHARE = (0x2000);

		/// <summary>
		/// 関数が失敗した時にメモリ オブジェクトのハンドルが無効であることを知らせる
		/// </summary>
		private const uint GMEM_INVALID_HANDLE = (0x8000);
		#endregion

		#region クリップボードの書式

		/// <summary>標準テキスト形式</summary>
		private const uint CF_TEXT = 1;

		/// <summary>ビットマップ形式</summary>
		private const uint CF_BITMAP = 2;

		/// <summary>OEM テキスト形式</summary>
		private const uint CF_OEMTEXT = 7;

		/// <summary>Unicode テキスト形式</summary>
		private const uint CF_UNICODETEXT = 13;

		/// <summary>ファイルドロップ形式</summary>
		private const uint CF_HDROP = 15;

		#endregion
		#endregion

		#region フィールド
		/// <summary>
		/// Format IDs come from RegisterClipboardFormat. They stay the same for a given name during
		/// the session and are 0 if registration failed.
		/// </summary>
		private uint CF_BOXTEXT_MSDEV;
		private uint CF_BOXTEXT_TEDIT;
		#endregion

		private static string GetClipboardFormatName(uint format)
		{
			StringBuilder formatName = new StringBuilder(32);
			// Names longer than the 32-character buffer are cut short, and a failure gives "".
			if (_GetClipboardFormatName(format, formatName, formatName.Capacity) > 0)
			{
				return formatName.ToString();
			}
			return "";
		}
		
		#region コンストラクタ
		public Clipboard()
		{
			//MSDev Column Selection形式とTEditor矩形選択形式を取得
			CF_BOXTEXT_MSDEV = RegisterClipboardFormat("MSDEVColumnSelect");
			CF_BOXTEXT_TEDIT = RegisterClipboardFormat("TEditor Box Type");
		}

		#endregion

		/// <summary>
		/// クリップボードに矩形選択の形式があるかどうかを返す
		/// </summary>
		public bool IsBoxing()
		{
			return IsClipboardFormatAvailable(CF_BOXTEXT_MSDEV) || IsClipboardFormatAvailable(CF_BOXTEXT_TEDIT);
		}


		public string GetText()
		{
			
			if(OpenClipboard(IntPtr.Zero))
			{
				IntPtr clipbordDataHandle;
				try
				{
					// CF_UNICODETEXT is checked first, since other editors may store only an empty
					// marker under a box format; box data is read as UTF-16 only without it.
					if(IsClipboardFormatAvailable(CF_UNICODETEXT))
					{
						clipbordDataHandle = GetClipboardData(CF_UNICODETEXT);
					}
					else if(IsClipboardFormatAvailable(CF_BOXTEXT_MSDEV))
					{
						clipbordDataHandle = GetClipboardData(CF_BOXTEXT_MSDEV);
					}
					else if(IsClipboardFormatAvailable(CF_BOXTEXT_TEDIT))
					{
						clipbordDataHandle = GetClipboardData(CF_BOXTEXT_TEDIT);
					}
					else
					{
						// The finally block still closes the clipboard on this early return.
						return "";
					}
			
					if(clipbordDataHandle != IntPtr.Zero)
					{
						try
						{
							//クリップボードデータ本体のアドレスを取得
							IntPtr clipbordDataAddress = GlobalLock(clipbordDataHandle);

							if(clipbordDataAddress == IntPtr.Zero)
							{
								//取得できなかったときは空文字を返す
								return "";
							}
					
							//クリップボードの文字列を返す
							return Marshal.PtrToStringUni(clipbordDataAddress);
						}
						finally
						{
							//クリップボードデータ本体のメモリ領域を解放する
							GlobalUnlock(clipbordDataHandle);
						}
				}
				}
				finally
				{
					//クリップボードを閉じる
					CloseClipboard();
				}
			}

			return "";
		}

		public void SetText(string text, bool isBoxing)
		{
			if(OpenClipboard(IntPtr.Zero))
			{
				try
				{
					//クリップボードを初期化する。
					if(!EmptyClipboard())
					{
						return;
					}

					// The system owns each block given to SetClipboardData, so every format gets
					// its own copy of the text.
					IntPtr clipboardData = Marshal.StringToHGlobalUni(text);

					if(clipboardData == IntPtr.Zero)
					{
						return;
					}
					
					//クリップボードにクリップボードデータを格納する
					if(isBoxing)
					{
						// Only the MSDEV box format is written, and it is set alongside plain
						// Unicode text so other applications can still paste.
						SetClipboardData(CF_BOXTEXT_MSDEV, Marshal.StringToHGlobalUni(text));
					}
					SetClipboardData(CF_UNICODETEXT, clipboardData);
				}
				finally
				{
					//クリップボードを閉じる
					CloseClipboard();
				}
			}
		}
		
		public void SetText(string text)
		{
			SetText(text, false);
		}
	}
	
}
