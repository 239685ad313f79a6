/*
 * Checks KeyBinds: creating named binds with handlers, setting keys from flags or text, formatting
 * them back, and running handlers on a key press. It also checks that the map round-trips through
 * XmlSerializer, alone or inside a Settings object. A bound handler reports through ran, so the
 * order of calls can be asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Mery.DotNetLib;
using Xunit;

namespace Mery.Tests {
	/// <summary>
	/// The bind map sits between two strings, so a load shows whether reading Keys stops exactly at
	/// its own element and leaves After to be read.
	/// </summary>
	public class Settings {
		public string Before = "";
		public KeyBinds Keys = new KeyBinds();
		public string After = "";
	}

	public class KeyBindTests {
		[Fact]
		public void KeyBinds_SetKeyAndCommand_FormatAndRunOnKeyPress() {
			var binds = new KeyBinds();
			var ran = new List<string>();
			// F5 with no modifiers; the next two parse text, which GetCommand writes back as "Ctrl
			// Alt F5" and an upper-case "A".
			binds.Create("report", (hwnd, bind) => ran.Add(bind.Name)).SetKey(false, false, false, (int)DllInstanceBase.VIRTUAL_KEY.VK_F5);
			binds.Create("find", (hwnd, bind) => ran.Add(bind.Name)).SetCommand("alt ctrl F5");
			binds.Create("letter", (hwnd, bind) => ran.Add(bind.Name)).SetCommand("a");

			Assert.Equal("F5", binds["report"].GetCommand());
			Assert.Equal("Ctrl Alt F5", binds["find"].GetCommand());
			Assert.Equal("A", binds["letter"].GetCommand());
			// Create on an existing name returns the same bind, and the null handler does not
			// remove the one already set, since "report" still runs below.
			Assert.Same(binds["report"], binds.Create("report", null));
			// 0x74 is VK_F5 and 'A' is 0x41, so "report" and "letter" run. Lower-case 'a' matches
			// nothing, and "find" needs Ctrl and Alt, so it never runs.
			Assert.True(binds.Bind(IntPtr.Zero, 0x74));
			Assert.True(binds.Bind(IntPtr.Zero, 'A'));
			Assert.False(binds.Bind(IntPtr.Zero, 'a'));
			Assert.Equal(new[] { "report", "letter" }, ran);
		}

		/// <summary>
		/// Serializes to an XML string and reads it back as a new object.
		/// </summary>
		static Settings RoundTrip(Settings settings) {
			var serializer = new XmlSerializer(typeof(Settings));
			var writer = new StringWriter();
			serializer.Serialize(writer, settings);
			return (Settings)serializer.Deserialize(new StringReader(writer.ToString()));
		}

		[Fact]
		public void KeyBinds_AsSettingsProperty_LoadBackWithWhatFollows() {
			var settings = new Settings { Before = "b", After = "a" };
			settings.Keys.Create("report", null).SetCommand("Shift F12");
			settings.Keys.Create("save", null).SetCommand("F2");

			var loaded = RoundTrip(settings);
			Assert.Equal("b", loaded.Before);
			Assert.Equal("a", loaded.After);
			Assert.Equal("Shift F12", loaded.Keys["report"].GetCommand());
			// Binds read from XML report IsLoaded.
			Assert.True(loaded.Keys["save"].IsLoaded);
			// a loaded bind runs once Create gives it a handler
			var ran = false;
			// 0x71 is VK_F2; the loaded "save" bind has no handler yet, so Bind returns false.
			Assert.False(loaded.Keys.Bind(IntPtr.Zero, 0x71));
			Assert.Same(loaded.Keys["save"], loaded.Keys.Create("save", (hwnd, bind) => ran = true));
			Assert.True(loaded.Keys.Bind(IntPtr.Zero, 0x71));
			Assert.True(ran);
		}

		[Fact]
		public void KeyBinds_EmptyMap_LoadsBackWithWhatFollows() {
			// With no binds the empty map must still let After load.
			var loaded = RoundTrip(new Settings { After = "a" });
			Assert.Equal("a", loaded.After);
		}

		[Fact]
		public void KeyBinds_Alone_LoadBack() {
			// Here KeyBinds is the XML root rather than a Settings member.
			var binds = new KeyBinds();
			binds.Create("x", null).SetCommand("Ctrl Alt Delete");
			var serializer = new XmlSerializer(typeof(KeyBinds));
			var writer = new StringWriter();
			serializer.Serialize(writer, binds);
			var loaded = (KeyBinds)serializer.Deserialize(new StringReader(writer.ToString()));
			Assert.Equal("Ctrl Alt Delete", loaded["x"].GetCommand());
		}
	}
}
