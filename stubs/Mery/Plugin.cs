// STAND-IN for the editor's side of a plug-in: one copy of DllWrapper (Plugins/<Name>.dll),
// loaded with Assembly.LoadFile so that each copy has its own module, and its entry points called
// as the editor calls a wrapper DLL's exports.
using System;
using System.Reflection;

namespace Mery.Standin {
	public class Plugin {
		private readonly Type wrapper;
		public readonly IntPtr Module;

		public Plugin(string wrapDllPath, IntPtr hModule) {
			Module = hModule;
			wrapper = Assembly.LoadFile(System.IO.Path.GetFullPath(wrapDllPath)).GetType("Mery.DllWrapper");
			Call("Attach", hModule, wrapDllPath);
		}

		public object Call(string entryPoint, params object[] args) {
			return wrapper.GetMethod(entryPoint).Invoke(null, args);
		}

		public void OnEvents(IntPtr hWnd, uint nEvent, IntPtr lParam) { Call("OnEvents", hWnd, nEvent, lParam); }
		public void OnCommand(IntPtr hWnd) { Call("OnCommand", hWnd); }

		public bool QueryStatus(IntPtr hWnd, ref bool isChecked) {
			var args = new object[] { hWnd, isChecked };
			var enabled = (bool)Call("QueryStatus", args);
			isChecked = (bool)args[1];
			return enabled;
		}

		public bool PreTranslateMessage(IntPtr hEditorWnd, IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam) {
			return (bool)Call("PreTranslateMessage", hEditorWnd, hWnd, message, wParam, lParam, Environment.TickCount, 0, 0);
		}

		public string Describe() {
			return string.Format("{0} {1} menu \"{2}\" status \"{3}\"", Call("GetName"), Call("GetVersion"), Call("GetMenuText"), Call("GetStatusMessage"));
		}
	}
}
