using DentalConfig;
using System;
using System.Collections.Generic;
using System.IO;

namespace InstallerCommons {
    /// <summary>
    /// maps the directories in the lib request file to the real install directory on the pc
    /// e.g.: LibraryInstallationPaths: '\CAD\Library' -> 'C:\welnodor\CAD\Library'
    /// </summary>
    public class InstallMap {
        public Dictionary<string, string>? Map { get; private set; }

        /// <summary>
        /// With a null request, Map stays null and every GetInstallDir call returns "". A
        /// LibraryPath listed twice makes Add throw ArgumentException.
        /// </summary>
        public InstallMap(LibraryDownloadRequest? libraryDownloadRequest, string installDirPrefix) {
            InstallDirPrefix = installDirPrefix;

            if (libraryDownloadRequest == null) {
                // it can happen that this is null in uinstall
                return;
            }

            Map = new Dictionary<string, string>();
            foreach (LibraryDownloadRequest.PathItem p in libraryDownloadRequest.LibraryInstallationPaths) {
                // Keys use the default case-sensitive ordinal comparer. They must match the
                // prefixed lookup path built in GetInstallDir exactly, including case and
                // separators.
                Map.Add(p.LibraryPath, p.ActualPath);
            }
        }

        /// <summary>
        /// The prefix is inserted before the relPath of the lib item:
        /// 'c:\install_prefix' + '\' + relLibItemPath
        /// </summary>
        public string InstallDirPrefix { get; private set; } = "";

        /// <summary>
        /// <para>
        /// returns the install path of the lib item. If nothing could be found, the library will not be installed but only downloaded.
        /// </para>
        /// <para>
        /// If the relLibItemPath does not exactly match a library given in the map, e.g: relLibItemPath =\CAD\Library\Tooth\Antagonists, 
        /// then the allowPartialMatchOfParentFolder flag has to be set to true. The path will be adjusted, so that e.g. Windows\CAD becomes C:\ProgramData\welnodor\Windows\CAD.
        /// The allowPartialMatchOfParentFolder flag is needed for branding. Only for free libraries this flag can be set to true, as in those cases there will not be any other exact 
        /// libraries to be handled.
        /// </para>
        /// </summary>
        /// <param name="relLibItemPath">1.'\CAD\Library\Tooth\Antagonists'. Or 2.'CAD\Library\Tooth\Antagonists'. Or 3. (set allowPartialMatchOfParentFolder = true)  'CAD\Library\Tooth\Antagonists' or '\CAD\Library\Tooth\Antagonists'</param>
        public string GetInstallDir(string relLibItemPath, bool allowPartialMatchOfParentFolder) {
            if (Map == null || relLibItemPath == null)
                return "";

            // 'c:\Test1\' + '\CAD\Library\Tooth\Antagonists' -> 'c:\Test1\CAD\Library\Tooth\Antagonists'
            relLibItemPath = relLibItemPath.TrimStart(new char[] { '\\', '/' });
            // Leading separators are trimmed so exactly one separator joins prefix and path. For
            // example, "c:\Test1" and "\CAD\Library" give "c:\Test1\CAD\Library".
            relLibItemPath = InstallDirPrefix + "\\" + relLibItemPath;

            string libPathToAdjust = "";

            // Walks from the full path up through its parents. GetDirectoryName returns null at
            // the root, which ends the loop.
            for (string? path = relLibItemPath; !string.IsNullOrWhiteSpace(path); path = Path.GetDirectoryName(path)) {
                if (Map.TryGetValue(path, out string? installDir)) {
                    // A blank mapping counts as no install dir, even though the key matched.
                    if (string.IsNullOrWhiteSpace(installDir))
                        return "";

                    // Leaf folders stripped during the walk are appended to the matched dir. For
                    // example, key "P\CAD" -> "D:\Lib" with path "P\CAD\Tooth\Antagonists" gives
                    // "D:\Lib\Tooth\Antagonists".
                    if (libPathToAdjust.Length > 0) {
                        if (!installDir.EndsWith(@"\") && !installDir.EndsWith(@"/")) {
                            installDir = installDir + @"\";
                        }
                        installDir += libPathToAdjust.TrimStart(new char[] { '\\', '/' });
                    }
                    return installDir;
                }

                // if no key was found, then allow removing the leaf
                if (allowPartialMatchOfParentFolder == true) {
                    // Prepending keeps the stripped folders in their original order.
                    string lastPath = Path.GetFileName(path);
                    if (libPathToAdjust.Length > 0) {
                        libPathToAdjust = lastPath + @"\" + libPathToAdjust;
                    } else {
                        libPathToAdjust = lastPath;
                    }
                } else {
                    // case that no key is parent and allowPartialMatchOfParentFolder = false
                    return "";
                }
            }

            // case that no key is parent and allowPartialMatchOfParentFolder = true
            return "";
        }
    }
}
