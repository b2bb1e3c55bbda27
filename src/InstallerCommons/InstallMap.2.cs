using System.Collections.Generic;
using System.IO;
using DentalConfig;

namespace InstallerCommons
{
	/// <summary>
	/// Maps library-relative folders to real install folders, with keys taken as given from the
	/// download request.
	/// </summary>
	public class InstallMap
	{
		public Dictionary<string, string>? Map { get; private set; }

		public string InstallDirPrefix { get; private set; } = "";

		public InstallMap(LibraryDownloadRequest? libraryDownloadRequest, string installDirPrefix)
		{
			InstallDirPrefix = installDirPrefix;
			if (libraryDownloadRequest == null)
			{
				return;
			}
			Map = new Dictionary<string, string>();
			foreach (var item in libraryDownloadRequest.LibraryInstallationPaths)
			{
				// Add throws on a duplicate LibraryPath, so a request listing the same library
				// folder twice fails construction.
				Map.Add(item.LibraryPath, item.ActualPath);
			}
		}

		/// <summary>
		/// Walks up from the item to its parents until a mapped folder is found, then appends the
		/// unmatched tail. Example: with "P\\a" mapped to "D:\\x", item "a/b/c.txt" becomes
		/// "D:\\x\\b\\c.txt". Returns "" when nothing matches, when the match is blank, or, without
		/// partial matching, when the exact path is not mapped.
		/// </summary>
		public string GetInstallDir(string relLibItemPath, bool allowPartialMatchOfParentFolder)
		{
			if (Map == null || relLibItemPath == null)
			{
				return "";
			}
			relLibItemPath = relLibItemPath.TrimStart(new char[2] {
				'\\',
				'/'
			});
			// Keys are expected to start with this prefix and a backslash.
			relLibItemPath = InstallDirPrefix + "\\" + relLibItemPath;
			string str = "";
			for (string text = relLibItemPath; !string.IsNullOrWhiteSpace(text); text = Path.GetDirectoryName(text))
			{
				if (Map!.TryGetValue(text, out var value))
				{
					if (string.IsNullOrWhiteSpace(value))
					{
						return "";
					}
					if (str.Length > 0)
					{
						if (!value.EndsWith("\\") && !value.EndsWith("/"))
						{
							value += "\\";
						}
						value += str.TrimStart(new char[2] {
							'\\',
							'/'
						});
					}
					return value;
				}
				if (!allowPartialMatchOfParentFolder)
				{
					return "";
				}
				string fileName = Path.GetFileName(text);
				if (str.Length > 0)
				{
					str = fileName + "\\" + str;
				}
				else
				{
					str = fileName;
				}
			}
			return "";
		}
	}
}
