using System;
using System.IO;
using UnityEngine;

namespace SollaRio
{
	/// <summary>
	/// File access on the local file system. The state is static; constructing an instance sets
	/// the delimiter and the settings path. Relative paths are taken from the working directory.
	/// </summary>
	public class ApplicationStorage
	{
		public static string sPathDelimiter;
		/// <summary>The data directory with a trailing delimiter.</summary>
		public static string mSettingsPath;
		/// <summary>Absolute world directory with a trailing delimiter; the game sets it.</summary>
		public static string mWorldDataPath;

		public static string WorldDataPath { get { return mWorldDataPath; } }

		public ApplicationStorage()
		{
			sPathDelimiter = Path.DirectorySeparatorChar.ToString();
			mSettingsPath = Application.persistentDataPath + sPathDelimiter;
		}

		/// <summary>Opens a file; modes that may create it also create its directory.</summary>
		public static Stream GetFile(string path, FileMode mode, FileAccess access)
		{
			if (mode != FileMode.Open && mode != FileMode.Truncate)
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			return new FileStream(path, mode, access);
		}

		public static void Close(Stream stream)
		{
			if (stream != null)
				stream.Dispose();
		}

		public static bool ExistsFile(string path) { return File.Exists(path); }
		public static void DeleteFile(string path) { File.Delete(path); }
		/// <summary>Throws when the source is missing or the target exists.</summary>
		public static void MoveFile(string from, string to) { File.Move(from, to); }
		public static bool ExistsDirectory(string path) { return Directory.Exists(path); }
		public static void CreateDirectory(string path) { Directory.CreateDirectory(path); }
		/// <summary>Paths of the files in dir matching pattern, e.g. "*.dcdi".</summary>
		public static string[] GetDirectoryFiles(string dir, string pattern)
		{
			// Sorted by name, so the world list keeps one order on every file system.
			string[] files = Directory.GetFiles(dir, pattern);
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}
		/// <summary>Absolute path; a trailing delimiter is kept.</summary>
		public static string GetFullPath(string path) { return Path.GetFullPath(path); }
	}
}
