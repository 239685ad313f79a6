using Mery;
using Mery.DotNetLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Mery
{
	/// <summary>
	/// MeryRelay の機能実装を含むプラグインクラスです。
	/// </summary>
	public class MeryRelay : DllInstanceBase
	{
		/// <summary>
		/// 一時ファイルのパスです。
		/// </summary>
		private string BeginPath;

		/// <summary>
		/// 開始情報を格納するクラスです。
		/// </summary>
		private class TargetInfo
		{
			public string Path;
			public IntPtr Handle;
		}

		/// <summary>
		/// 開始情報のリストです。
		/// </summary>
		private List<TargetInfo> Targets = new List<TargetInfo>();

		/// <summary>
		/// Represents a Windows message for closing a window.
		/// </summary>
		private const uint WM_CLOSE = 0x0010;

		/// <summary>
		/// Sends the specified message to a window or windows.
		/// </summary>
		/// <param name="hWnd">A handle to the window whose window procedure will receive the message.</param>
		/// <param name="Msg">The message to be sent.</param>
		/// <param name="wParam">Additional message-specific information.</param>
		/// <param name="lParam">Additional message-specific information.</param>
		/// <returns>The result of the message processing.</returns>
		[System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SendMessageW", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// 初期化時の処理を実装します (任意)
		/// </summary>
		public MeryRelay()
		{
			BeginPath = Path.GetTempPath() + @"MeryRelay.txt";
		}

		/// <summary>
		/// Mery 終了時の処理を実装します (任意)
		/// </summary>
		/// <param name="hWnd">The handle to the editor window.</param>
		public void OnClose(IntPtr hWnd)
		{
			foreach(TargetInfo it in Targets)
			{
				// WM_CLOSE is sent synchronously, so each helper handles it before the editor
				// finishes closing.
				SendMessage(it.Handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
			}
			Targets.Clear();
		}

		/// <summary>
		/// ファイルが開かれた時の処理を実装します (任意)
		/// </summary>
		/// <param name="hWnd">The handle to the editor window.</param>
		public void OnFileOpened(IntPtr hWnd)
		{
			//一時ファイルが存在するかを調べる
			if (File.Exists(BeginPath) == true)
			{
				// The helper may still hold or be writing the file. Up to 10 tries, 200 ms apart
				// (about 2 s in all). If every try fails, the file is left in place.
				for (int i = 0; i < 10; i++)
				{
					try
					{
						TargetInfo info = new TargetInfo();
						using (StreamReader reader = new StreamReader(BeginPath))
						{
							info.Path = reader.ReadLine();
							// ReadToEnd takes everything after the first line. long.Parse accepts
							// surrounding whitespace, so a trailing line break is fine. The entry
							// is added only when both values parse and the file is deleted, so a
							// retry does not add it twice.
							info.Handle = (IntPtr)long.Parse(reader.ReadToEnd());
						}
						File.Delete(BeginPath);
						Targets.Add(info);
					}
					catch
					{
						Thread.Sleep(200);
						continue;
					}
					break;
				}
			}
		}

		/// <summary>
		/// 文書が閉じられた時の処理を実装します (任意)
		/// </summary>
		/// <param name="hWnd">The handle to the editor window.</param>
		public void OnDocumentClose(IntPtr hWnd)
		{
			// The check runs after a 100 ms delay rather than inside the close notification.
			SetTimer(hWnd, 0, 100, () =>
			{
				//開始情報リストをパスで引けるようにする
				Dictionary<string, TargetInfo> TargetDic = new Dictionary<string, TargetInfo>();
				foreach (TargetInfo it in Targets)
				{
					// Keys are uppercased so that path matching ignores case.
					TargetDic[it.Path.ToUpper()] = it;
				}
				//Mery 内に存在している場合は対象から外す
				Editor editor = new Editor(hWnd);
				for (int i = editor.GetDocumentCount() - 1; i >= 0; --i)
				{
					string path = editor.GetDocumentPath(i);
					if (string.IsNullOrEmpty(path) == false)
					{
						// Full-path and uppercase form, so it matches the keys built above.
						path = Path.GetFullPath(path).ToUpper();
						if (TargetDic.ContainsKey(path) == true)
						{
							TargetDic.Remove(path);
						}
					}

				}
				//残っているものは開始情報リストから削除してウィンドウを閉じる
				foreach (TargetInfo it in TargetDic.Values)
				{
					for (int i = Targets.Count - 1; i >= 0; i--)
					{
						// Compares paths, so every entry of a file relayed more than once is
						// removed and closed.
						if (Targets[i].Path.ToUpper() == it.Path.ToUpper())
						{
							SendMessage(Targets[i].Handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
							Targets.RemoveAt(i);
						}
					}
				}
			});
		}
	}
}
