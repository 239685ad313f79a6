/*
 * Checks where the plug-in's DllInfo places its settings file, depending on whether Mery.ini sits
 * beside Mery.exe. SettingsPath builds a fresh editor folder in the temp directory: the wrapper
 * DLL under Plugins, the plug-in and DotNetLib in a same-named subfolder, and an empty Mery.exe.
 * It then loads the wrapper and reads the path back through GetTooltipText, which TestPlugin
 * answers with DllInfo.GetDefaultSaveFilePath.
 */
using System;
using System.IO;
using Mery.Standin;
using Xunit;

namespace Mery.Tests {
	public class DllInfoTests {
		/// <summary>
		/// Touching Support runs its static constructor before any test, registering the EUC-JP
		/// provider and the helper window class.
		/// </summary>
		static DllInfoTests() { Support.Init(); }

		/// <summary>Lays out the editor folder as a user installs it, and asks the plug-in where it keeps its settings</summary>
		static string SettingsPath(bool iniBesideExe, out string editorFolder) {
			// A new random folder per call keeps one test's Mery.ini from being seen by the other.
			editorFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			// Parent of the created TestPlugin folder, so plugins names the Plugins folder itself.
			var plugins = Directory.CreateDirectory(Path.Combine(editorFolder, "Plugins", "TestPlugin")).Parent.FullName;
			// The wrapper is copied under the plug-in's name; the .NET TestPlugin.dll and
			// DotNetLib.dll go in the Plugins/TestPlugin subfolder beside it.
			File.Copy(Path.Combine(Support.BinFolder, "DllWrapper.dll"), Path.Combine(plugins, "TestPlugin.dll"));
			foreach (var dll in new[] { "TestPlugin.dll", "DotNetLib.dll" })
				File.Copy(Path.Combine(Support.BinFolder, "Plugins", "TestPlugin", dll), Path.Combine(plugins, "TestPlugin", dll));
			File.WriteAllText(Path.Combine(editorFolder, "Mery.exe"), "");
			if (iniBesideExe) File.WriteAllText(Path.Combine(editorFolder, "Mery.ini"), "");
			// The Plugin is given IntPtr.Zero as its module handle.
			return (string)new Plugin(Path.Combine(plugins, "TestPlugin.dll"), IntPtr.Zero).Call("GetTooltipText");
		}

		[Fact]
		public void Settings_BesideTheDll_WhenMeryIniIsBesideMeryExe() {
			string editorFolder;
			var path = SettingsPath(true, out editorFolder);
			Assert.Equal(Path.Combine(editorFolder, "Plugins", "TestPlugin", "TestPlugin.xml"), path);
		}

		[Fact]
		public void Settings_UnderApplicationData_WithoutMeryIni() {
			string editorFolder;
			var path = SettingsPath(false, out editorFolder);
			// Without Mery.ini the path must start under the user's roaming ApplicationData folder
			// and contain no part of the temp editor folder.
			Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), path);
			Assert.EndsWith("TestPlugin.xml", path);
			Assert.DoesNotContain(editorFolder, path);
		}
	}
}
