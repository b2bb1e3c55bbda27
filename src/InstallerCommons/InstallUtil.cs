using SevenZip;
using SevenZip.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading;

namespace InstallerCommons {
    /// <summary>
    /// Static helpers for path checks and 7-Zip extraction. The only shared state is ZipErrorFile.
    /// </summary>
    public class InstallUtil {

        /// <summary>
        /// returns true, if a file can be written in 'dir'
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static bool CheckDirectoryAccess(string dir) {
            // Any failure, including a directory that cannot be created, counts as no write
            // access.
            try {
                Directory.CreateDirectory(dir);
                // The probe file has a random name and DeleteOnClose, so it is removed on dispose
                // and nothing is left in dir.
                using (FileStream fs = File.Create(Path.Combine(dir, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) {
                }
                return true;
            } catch (UnauthorizedAccessException ua) {
                return false;
            } catch (Exception e) {
                return false;
            }
        }

        /// <summary>
        /// returns true, if the current computer supports long paths
        /// </summary>
        /// <returns></returns>
        public static bool CheckSystemSupportForLongPathes() {
            string tempDir = string.Empty;
            try {
                tempDir = JoinPath(Path.GetTempPath(), "LM", "test");
                // Thirty 15-character segments plus their separators add 480 characters beyond the
                // temp path, far over the classic 260-character limit.
                string longDir = JoinPath(new[] { tempDir }.Concat(Enumerable.Repeat("0123456789_ABCD", 30)).ToArray());
                string longFilePath = JoinPath(longDir, $"{Guid.NewGuid()}");

                if (!Directory.Exists(longDir)) {
                    Directory.CreateDirectory(longDir);
                }
                // Writing bytes shows the file is usable, not only creatable.
                using (FileStream testFile = File.Create(longFilePath, 1, FileOptions.DeleteOnClose)) {
                    testFile.WriteByte(0x0);
                    testFile.WriteByte(0x1);
                }
                return true;
            } catch (PathTooLongException) {
                return false;
            } catch (IOException) {
                return false;
            } catch (Exception) {
                throw;
            } finally {
                // Removes the whole LM\test tree, including anything TryCreateFile or TryCreateDir
                // left there. Cleanup errors are ignored so they never change the result.
                try {
                    if (!string.IsNullOrEmpty(tempDir)) {
                        Directory.Delete(tempDir, true);
                    }
                } catch { /* ignore de initialization problems  */ }
            }
        }

        /// <summary>
        /// returns true, if at least one file exists
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool CheckExistingFiles(string[] source) {
            // An empty array returns false.
            try {
                foreach (string s in source) {
                    if (File.Exists(s)) {
                        return true;
                    }
                }
                return false;
            } catch (Exception e) {
                throw new Exception("InstallUtil.CheckExistingFiles", e);
            }
        }

        /// <summary>
        /// Relative entries resolve against the current directory, so the result depends on it. An
        /// empty array returns 0.
        /// </summary>
        public static int GetMaxPathLength(string[] source) {
            try {
                int maxLength = 0;

                foreach (string s in source) {
                    string fullName = Path.GetFullPath(s);

                    if (fullName.Length > maxLength) {
                        maxLength = fullName.Length;
                    }
                }

                return maxLength;
            } catch (Exception e) {
                throw new Exception("InstallUtil.GetMaxPathLength", e);
            }
        }

        /// <summary>
        /// exctract a part of a zip file
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="key">the relative path of the library directory in the zip file</param>
        /// <param name="destDir">destination of the content in the 'entry.name' directory</param>
        /// <returns>the number of entries in the archive</returns>
        public static int Extract7Zip(string zipFile,
                                      string key,
                                      string destDir,
                                      bool trySetTime,
                                      Action<double> progress,
                                      System.Threading.CancellationToken ct = default) {
            try {
                int count = 0;
                DateTime lastReport = DateTime.MinValue;
                int intervallMS = 50;

                using ArchiveReader reader = new ArchiveReader(zipFile, null, null);

                string destRoot = Path.GetFullPath(destDir);
                string destRootWithSeparator = Path.EndsInDirectorySeparator(destRoot) ? destRoot : destRoot + Path.DirectorySeparatorChar;

                // Case-insensitive prefix match that ends at a separator, so a sibling such as
                // "LibAB" is not taken for key "LibA". The array is fixed up front so its length
                // can serve as the progress denominator.
                var entries = reader.Entries.Where(entry => entry.Path.StartsWith(key, StringComparison.InvariantCultureIgnoreCase)
                                                            && (entry.Path.Length == key.Length || entry.Path[key.Length] is '\\' or '/')).ToArray();
                foreach (var entry in entries) {
                    // Cancellation is checked only between entries. It returns the count so far
                    // instead of throwing.
                    if (ct.IsCancellationRequested) {
                        return count;
                    }
                    var name = entry.Path;
                    // Skips the entry equal to key itself, which has no name left after key and
                    // separator.
                    if (name.Length < key.Length + 1) {
                        continue;
                    }
                    // Removes key plus one separator character. For example, key "Lib\Tooth" and
                    // entry "Lib\Tooth\a.stl" give "a.stl".
                    name = name.Remove(0, key.Length + 1);

                    // ".." segments are resolved before the comparison, so no entry is written
                    // outside destDir. Such entries are noted in the error file and skipped.
                    string path = Path.GetFullPath(Path.Combine(destRoot, name));
                    if (!path.StartsWith(destRootWithSeparator, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(path, destRoot, StringComparison.OrdinalIgnoreCase)) {
                        WriteZipErrorFile(Path.GetFileNameWithoutExtension(zipFile), $"the following entry lies outside the destination directory and was skipped: '{entry.Path}'");
                        continue;
                    }

                    if (entry.IsDirectory) {
                        if (!Directory.Exists(path)) {
                            Directory.CreateDirectory(path);
                        }
                    } else {
                        var directoryName = Path.GetDirectoryName(path);
                        // Parents not stored as archive entries are created on demand and only
                        // noted in the error file.
                        if (!Directory.Exists(directoryName)) {
                            // directories inside the zip may not have been stored
                            Directory.CreateDirectory(directoryName);
                            WriteZipErrorFile(Path.GetFileNameWithoutExtension(zipFile), $"the following directory was not found in the zip file: '{directoryName}'");
                        }

                        // FileMode.Create overwrites an existing file of the same name.
                        using (var fs = File.Open(path, FileMode.Create, FileAccess.Write)) {
                            ArchiveFlags flags = trySetTime ? ArchiveFlags.SetAttributes : ArchiveFlags.None;
                            reader.Extract(entry.Index, fs, flags);
                        }
                    }

                    ++count;

                    if (progress != null) {
                        // At most one report per 50 ms, as a fraction of all selected entries. For
                        // example, 30 of 120 gives 0.25.
                        if ((DateTime.UtcNow - lastReport).TotalMilliseconds > intervallMS) {
                            progress(count / (double)entries.Length);
                            lastReport = DateTime.UtcNow;
                        }
                    }
                }

                // Sends 1.0 on normal completion even if the last update was throttled. Cancelled
                // runs return earlier and skip this.
                progress?.Invoke(1.0);

                return count;
            } catch (OperationCanceledException) {
                throw;
            } catch (Exception ec) {
                throw new Exception($"Extract7Zip failed for file {zipFile} with key = {key} and destDir={destDir}", ec);
            }
        }

        /// <summary>
        /// tests target file system for the maximum suport path length:
        /// 
        /// Returns the max supported path length for files.
        /// </summary>
        /// <param name="minTestLength">smallest supported path length in characters</param>
        /// <param name="maxTestLength">biggest supported path length in characters</param>
        /// <returns>maximum supported filepath length. Not a filepath name. Filename length has to be deducted from it.</returns>
        public static int GetMaxPathLengthForFiles(int minTestLength, int maxTestLength) {
            // Returns the length just below the first failing one. If none fails, maxTestLength is
            // returned without ever being tried. Each step costs one file creation.
            for (int i = minTestLength; i < maxTestLength; i++) {
                if (TryCreateFile(i) == false) {
                    return i - 1;
                }
            }
            return maxTestLength;
        }
        public static int GetMaxPathLengthForDirs(int minTestLength, int maxTestLength)
        {
            for (int i = minTestLength; i < maxTestLength; i++)
            {
                if (TryCreateDir(i) == false)
                {
                    return i - 1;
                }
            }
            return maxTestLength;
        }

        /// <summary>
        /// Test if creation of a file with the given path length is possible.
        /// 
        /// The file is created in the folder LM\test of the temp directory.
        /// </summary>
        /// <param name="pathLength">path length to be tested for support</param>
        /// <returns></returns>
        public static bool TryCreateFile(int pathLength)
        {
            try{
                // GetTempPath ends with a separator, so plain concatenation gives ...\LM\test.
                string tempDir = System.IO.Path.GetTempPath() + "LM\\test";
                if (!Directory.Exists(tempDir)) {
                    Directory.CreateDirectory(tempDir);
                }

                string fileName = "";
                // The name gets pathLength - tempDir.Length - 1 characters, so tempDir, separator
                // and name total pathLength. At or below tempDir.Length + 1 the name is empty and
                // the attempt fails.
                for (int cnt = tempDir.Length + 1; cnt < pathLength; cnt++) {
                    fileName = fileName + "x";
                }

                using var file = File.Create(Path.Combine(tempDir, fileName), 1, FileOptions.DeleteOnClose);
                return true;
            } catch (PathTooLongException) {
                // a PathTooLongException would be thrown when calling Directory.CreateDirectory with a too long path
                return false;
            } catch (Exception e) {
                return false;
            }
        }
        /// <summary>
        /// Unlike test files, created directories are not deleted. They stay under LM\test until
        /// CheckSystemSupportForLongPathes removes that tree.
        /// </summary>
        public static bool TryCreateDir(int pathLength) {
            try {
                string tempDir = System.IO.Path.GetTempPath() + "LM\\test";
                if (!Directory.Exists(tempDir)) {
                    Directory.CreateDirectory(tempDir);
                }

                string dirName = "";
                for (int cnt = tempDir.Length + 1; cnt < pathLength; cnt++) {
                    dirName = dirName + "x";
                }

                Directory.CreateDirectory(Path.Combine(tempDir, dirName));
                return true;
            } catch (PathTooLongException) {
                // a PathTooLongException would be thrown when calling Directory.CreateDirectory with a too long path
                return false;
            } catch (Exception e) {
                return false;
            }
        }

        /// <summary>
        /// path to the error file for zip extraction errors
        /// </summary>
        public static string ZipErrorFile { get; set; }

        /// <summary>
        /// Appends one "(id) error" line per call. Any failure returns false instead of throwing,
        /// including an unset ZipErrorFile.
        /// </summary>
        public static bool WriteZipErrorFile(string id, string error) {
            try {
                using (StreamWriter sw = File.AppendText(ZipErrorFile)) {
                    sw.WriteLine($"({id}) {error}");
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }

        static string JoinPath(params string[] components) {
            return Path.Join(components);
        }
    }
}
