/*
 * Runs Mery.exe under mono on a temp file, types commands into its standard input, and checks the
 * report its Example plug-in prints. The output must list the plug-in and show the status line
 * once for the run command and once for the key bind.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Mery.Tests {
	public class ProgramTests {
		/// <summary>
		/// Runs the stand-in editor Mery.exe (a process named Mery) with the plug-ins laid out
		/// beside it, typing the given commands.
		/// </summary>
		static string Run(string file, params string[] commands) {
			var start = new ProcessStartInfo("mono", "Mery.exe \"" + file + "\"") {
				WorkingDirectory = Support.BinFolder,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			using (var process = Process.Start(start)) {
				foreach (var command in commands) process.StandardInput.WriteLine(command);
				// Closing input after all commands lets the program reach end of input; ReadToEnd
				// then waits until it stops writing.
				process.StandardInput.Close();
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void Example_CommandAndKeyBind_ReportTheActiveEditorsDocument() {
			var file = Path.GetFullPath(Support.TempFile("first line\nsecond"));
			// 116 is VK_F5, the key the plug-in's bind answers.
			var output = Run(file, "plugins", "run 0", "key 116", "quit");
			// 17 chars is 10 for "first line", 1 line break and 6 for "second".
			var status = "status: " + file + ": 2 lines, 17 chars, line 1 \"first line\"";
			Assert.Contains("0 Example", output);
			// Splitting on the status line gives 3 parts only when it appears exactly twice.
			Assert.Equal(3, output.Split(new[] { status }, System.StringSplitOptions.None).Length);
		}
	}
}
