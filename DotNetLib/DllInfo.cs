/*
 * Derives a Mery plugin's paths from the location of the assembly that creates it. The executable
 * is taken as Mery.exe three folder levels above the DLL. The settings folder is the DLL's own
 * folder when a Mery.ini sits next to that executable, and a per-user folder under application
 * data otherwise. The folder is cached on first use.
 */
using System;
using System.IO;
using System.Reflection;

namespace Mery.DotNetLib
{
    public class DllInfo
    {
        string DefaultDataFolder;

        public string ExePath { get; private set; }

        string DllPath;
        public string DllName { get; private set; }

        public DllInfo()
        {
            // GetCallingAssembly gives the assembly whose code called this constructor, which need
            // not be this library.
            DllPath = Assembly.GetCallingAssembly().Location;
            DllName = Path.GetFileNameWithoutExtension(DllPath);
            // For example, C:\M\Plugins\Foo\Foo.dll goes up three steps to C:\M, so ExePath
            // becomes C:\M\Mery.exe.
            ExePath = Path.Combine(GetParentDirectory(DllPath, 3), "Mery.exe");
        }

        internal bool ExistsIniInMeryFolder(string exePath)
        {
            return File.Exists(Path.Combine(Path.GetDirectoryName(exePath), "Mery.ini"));
        }

        /// <summary>
        /// 指定したパスの親フォルダのパスを返します
        /// </summary>
        /// <param name="path">フォルダのパス</param>
        /// <param name="recursive">さかのぼる回数</param>
        /// <returns></returns>
        internal string GetParentDirectory(string path,int recursive)
        {
            for (int i = 0; i < recursive; ++i)
            {
                path = Path.GetDirectoryName(path);
            }
            return path;
        }

        /// <summary>
        /// Meryプラグイン用設定ファイルのデフォルトのフォルダを返します
        /// </summary>
        /// <returns></returns>
        public string GetDefaultDataFolderPath()
        {
            // The folder is chosen once per instance, so later creating or deleting Mery.ini does
            // not move it.
            if (DefaultDataFolder == null)
            {
                if (ExistsIniInMeryFolder(ExePath))
                {
                    DefaultDataFolder = Path.GetDirectoryName(DllPath);
                }
                else
                {
                    var appData = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    DefaultDataFolder = Path.Combine(appData, @"Mery\Plugins", DllName);
                }
            }

            return DefaultDataFolder;
        }

        public string GetDefaultSaveFilePath()
        {
            return GetDefaultSaveFilePath(".xml");
        }

        public string  GetDefaultSaveFilePath(string extension)
        {
            // For a DllName of Foo and the default extension, this gives Foo.xml inside the data
            // folder.
            return Path.ChangeExtension(Path.Combine(GetDefaultDataFolderPath(), DllName), extension);
        }

    }
}
