using DentalConfig.Utils;
using SevenZip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace InstallerCommons
{
	public class InstallUtil
	{
		public static bool CheckDirectoryAccess(string dir)
		{
			try
			{
				// Creates the folder first, then writes and deletes a throwaway file; any failure
				// counts as no access.
				DirectoryInfo di = Directory.CreateDirectory(dir);
				string path = Path.Combine(dir, Path.GetRandomFileName());
				using(FileStream fs = File.Create(path, 1, FileOptions.DeleteOnClose))
				{
				}
				return true;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Builds a temp path of over 450 characters (30 segments of 15) and writes a file there.
		/// Success means long paths work here; other failures are rethrown, and the test tree is
		/// always removed.
		/// </summary>
		public static bool CheckSystemSupportForLongPathes()
		{
			string s = string.Empty;
			try
			{
				s = JoinPath(new string[3]
				{
					Path.GetTempPath(),
					"LM",
					"test"
				});
				string path = JoinPath(new string[1]
				{
					s
				}.Concat(Enumerable.Repeat("0123456789_ABCD", 30)).ToArray());
				string filePath = JoinPath(new string[2]
				{
					path,
					$"{Guid.NewGuid()}"
				});
				if (!Directory.Exists(path) && path != null)
				{
					Directory.CreateDirectory(path);
				}
				using FileStream fileStream = File.Create(filePath, 1, FileOptions.DeleteOnClose);
				fileStream.WriteByte(0);
				fileStream.WriteByte(1);
				return true;
			}
			catch (PathTooLongException)
			{
				return false;
			}
			catch (IOException)
			{
				return false;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				try
				{
					if (!string.IsNullOrEmpty(s))
					{
						Directory.Delete(s, recursive: true);
					}
				}
				catch
				{
				}
			}
		}
		public static bool CheckExistingFiles(string[] source)
		{
			try
			{
				string[] array = source;
				foreach (string text in array)
				{
					if (File.Exists(text))
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception e)
			{
				throw new Exception("InstallUtil.CheckExistingFiles", e);
			}
		}

		/// <summary>
		/// Reports the longest full path length among the inputs, 0 for an empty array.
		/// </summary>
		public static int GetMaxPathLength(string[] source)
		{
			try
			{
				int num = 0;
				string[] array = source;
				foreach (string path in array)
				{
					string text = Path.GetFullPath(path);
					if (text.Length > num)
					{
						num = text.Length;
					}
				}
				return num;
			}
			catch (Exception e)
			{
				throw new Exception("InstallUtil.GetMaxPathLength", e);
			}
		}

		/// <summary>
		/// <paramref name = "key"/> is used to find the part of the zip-file to extract it to <paramref name="destDir"/>
		/// </summary>
		/// <param name="zipFile"></param>
		/// <param name="key"></param>
		/// <param name="destDir"></param>
		/// <returns>files extracted count</returns>
		public static int Extract7Zip(string zipFile, string key, string destDir, bool trySetTime, Action<double> progress, CancellationToken ct = default(CancellationToken))
		{
			try
			{
				int count = 0;
				var lastProgressTime = DateTime.MinValue;
				var progressTimeInterval = 50;

				using (SevenZipExtractor extractor = new SevenZipExtractor(zipFile))
				{
					// Prefix match ignores case; the key plus one separator character is stripped
					// from each entry name, and entries no longer than the key are skipped.
					ArchiveFileInfo[] files = extractor.ArchiveFileData.Where((ArchiveFileInfo e) => e.FileName.StartsWith(key, StringComparison.InvariantCultureIgnoreCase)).ToArray();
					foreach (ArchiveFileInfo archiveFileInfo in files)
					{
						if(ct.IsCancellationRequested)
						{
							// Cancellation returns the partial count instead of throwing.
							return count;
						}
						if (archiveFileInfo.FileName.Length >= key.Length + 1)
						{
							string fileName = archiveFileInfo.FileName.Remove(0, key.Length + 1);
							string text = Path.Combine(destDir, fileName);
							// Entries whose names resolve outside destDir, for example through
							// "..", are logged and not written.
							if (!IsPathInsideDirectory(text, destDir))
							{
								WriteZipErrorFile(Path.GetFileNameWithoutExtension(zipFile), "the following entry points outside of the destination directory and was skipped: '" + archiveFileInfo.FileName + "'");
								continue;
							}
							if (archiveFileInfo.IsDirectory)
							{
								if (!Directory.Exists(text))
								{
									Directory.CreateDirectory(text);
								}
							}
							else
							{
								string directoryName = Path.GetDirectoryName(text);
								if (!Directory.Exists(directoryName))
								{
									Directory.CreateDirectory(directoryName);
									// The archive lacked an explicit directory entry before this
									// file; the folder is created anyway and only logged.
									WriteZipErrorFile(Path.GetFileNameWithoutExtension(zipFile), "the following directory was not found in the zip file: '" + directoryName + "'");
								}
								using (FileStream stream = File.Open(text, FileMode.Create, FileAccess.Write))
								{
									extractor.ExtractFile(archiveFileInfo.Index, stream);
								}
								if (trySetTime)
								{
									try
									{
										File.SetLastWriteTime(text, archiveFileInfo.LastWriteTime);
										File.SetLastAccessTime(text, archiveFileInfo.LastWriteTime);
										File.SetCreationTime(text, archiveFileInfo.LastWriteTime);
									}
									catch (Exception e)
									{
										WriteZipErrorFile(zipFile, "Failed to set File.Set*Time: '" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e) + "'");
									}
								}
							}
							count++;
							if (progress != null)
							{
								// Progress is throttled to one report per 50 ms; a final 1.0
								// always follows the loop.
								if ((DateTime.UtcNow - lastProgressTime).TotalMilliseconds > progressTimeInterval)
								{
									progress((double)count / (double)files.Length);
									lastProgressTime = DateTime.UtcNow;
								}
							}
						}
					}
					progress?.Invoke(1.0);
				}
				return count;
			}
			catch(OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new Exception("Extract7Zip failed for file " + zipFile + " with key = " + key + " and destDir=" + destDir, e);
			}
		}

		/// <summary>
		/// Probes lengths upward and returns the last length that worked; if all pass,
		/// maxTestLength itself is returned even though it was never tried.
		/// </summary>
		public static int GetMaxPathLengthForFiles(int minTestLength, int maxTestLength)
		{
			for (int i = minTestLength; i < maxTestLength; i++)
			{
				if (!TryCreateFile(i))
				{
					return i - 1;
				}
			}
			return maxTestLength;
		}

		public static int GetMaxPathLengthForDirs(int minTestLength, int maxTestLength)
		{
			for (int i = minTestLength; i < maxTestLength; i++)
			{
				if (!TryCreateDir(i))
				{
					return i - 1;
				}
			}
			return maxTestLength;
		}

		public static bool TryCreateFile(int pathLength)
		{
			try
			{
				string path = Path.GetTempPath() + "LM\\test";
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				string text = "";
				// The name is padded so the full path has about pathLength characters.
				for (int i = path.Length + 1; i < pathLength; i++)
				{
					text += "x";
				}
				using(FileStream stream = File.Create(Path.Combine(path, text), 1, FileOptions.DeleteOnClose)){}
				return true;
			}
			catch (PathTooLongException)
			{
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool TryCreateDir(int pathLength)
		{
			try
			{
				string path = Path.GetTempPath() + "LM\\test";
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				string text = "";
				for (int i = path.Length + 1; i < pathLength; i++)
				{
					text += "x";
				}
				Directory.CreateDirectory(Path.Combine(path, text));
				return true;
			}
			catch (PathTooLongException)
			{
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static string ZipErrorFile { get; set; }

		public static bool WriteZipErrorFile(string id, string error)
		{
			try
			{
				// Appends one line per call; a failure only yields false, so logging never stops
				// extraction.
				using(StreamWriter sw = File.AppendText(ZipErrorFile))
				{
					sw.WriteLine("(" + id + ") " + error);
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		private static string JoinPath(params string[] components)
		{
			return System.IO.Path.Join(components);
		}

		private static bool IsPathInsideDirectory(string path, string baseDir)
		{
			string fullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir));
			string fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
			if (string.Equals(fullPath, fullBase, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			// The trailing separator stops "C:\\dir2" matching base "C:\\dir".
			string prefix = Path.EndsInDirectorySeparator(fullBase) ? fullBase : fullBase + Path.DirectorySeparatorChar;
			return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
		}
	}
}
