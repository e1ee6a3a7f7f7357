/*
 * Works out where a plugin assembly lives, where the editor executable is expected, and a
 * per-plugin data folder. The constructor records the location of the assembly that calls it and
 * expects Mery.exe three directory levels above that file. GetDefaultDataFolderPath uses the
 * assembly's own folder when a Mery.ini sits next to the executable, otherwise a folder under
 * roaming application data, and caches the choice. The save-path methods build file names on that
 * folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Mery.DotNetLib
{
	public class DllInfo
	{
		public string ExePath { get; private set; }

		public string DllName { get; private set; }

		private string DefaultDataFolder;

		private string DllPath;

		public DllInfo()
		{
			// GetCallingAssembly gives the assembly whose method invoked this constructor, not
			// this library.
			DllPath = System.Reflection.Assembly.GetCallingAssembly().Location;
			DllName = Path.GetFileNameWithoutExtension(DllPath);
			// For example, A\B\C\D\Plugin.dll becomes A\B\C\D, then A\B\C, then A\B, so ExePath is
			// A\B\Mery.exe.
			ExePath = Path.Combine(GetParentDirectory(DllPath, 3), "Mery.exe");
		}

		internal bool ExistsIniInMeryFolder(string exePath)
		{
			String filePath = Path.Combine(Path.GetDirectoryName(exePath), "Mery.ini");
			return File.Exists(filePath);
		}

		/// <summary>
		/// Each pass strips one trailing path segment.
		/// </summary>
		internal string GetParentDirectory(string path, int recursive)
		{
			for (int i = 0; i < recursive; i++)
			{
				path = Path.GetDirectoryName(path);
			}
			return path;
		}

		public string GetDefaultDataFolderPath()
		{
			// Null means not yet computed, so the folder is chosen once per instance and reused
			// after that.
			if (DefaultDataFolder == null)
			{
				if (ExistsIniInMeryFolder(ExePath))
				{
					DefaultDataFolder = Path.GetDirectoryName(DllPath);
				}
				else
				{
					String appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					// For example, this gives the application data folder followed by
					// Mery\plugins\Plugin for an assembly named Plugin.
					DefaultDataFolder = Path.Combine(appDataPath, "Mery\\plugins", DllName);
				}
			}

			return DefaultDataFolder;
		}

		public String GetDefaultSaveFilePath()
		{
			return GetDefaultSaveFilePath(".xml");
		}

		public String GetDefaultSaveFilePath(String extension)
		{
			// The data folder may be created or not; this only builds the path, e.g.
			// folder\Name.xml. The trailing dot keeps a dot inside the name from being taken as
			// an extension.
			return Path.Combine(GetDefaultDataFolderPath(), Path.ChangeExtension(DllName + ".", extension));
		}
	}
}
