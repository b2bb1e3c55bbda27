/*
 * Checks InstallUtil's file-system helpers: the access probe, existence and path-length checks,
 * appending to the zip error file, and the long-path probes under the temp folder. Each instance
 * works in its own temporary root, which Dispose deletes. The tests share a collection with
 * Extract7ZipTests because both set the static ZipErrorFile.
 */
using InstallerCommons;
using System;
using System.IO;
using Xunit;

namespace LibraryManager.Tests {
    [Collection("InstallUtil")]
    public class InstallUtilTests: IDisposable {
        readonly string root = Directory.CreateTempSubdirectory("lm").FullName;

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Every call writes the same empty file, root/file, so calling it twice in one test gives
        /// one path.
        /// </summary>
        string NewFile() {
            string file = Path.Combine(root, "file");
            File.WriteAllText(file, "");
            return file;
        }

        [Fact]
        public void CheckDirectoryAccessNeedsAWritableFolder() {
            string dir = Path.Combine(root, "new");

            Assert.True(InstallUtil.CheckDirectoryAccess(dir));
            // GetFiles would throw on a missing folder, so the probe must create the folder and
            // leave no file in it. A path below a file gives false instead of an exception.
            Assert.Empty(Directory.GetFiles(dir));
            Assert.False(InstallUtil.CheckDirectoryAccess(Path.Combine(NewFile(), "sub")));
        }

        [Fact]
        public void CheckExistingFilesIsTrueWhenOneExists() {
            string missing = Path.Combine(root, "missing");

            Assert.True(InstallUtil.CheckExistingFiles(new[] { missing, NewFile() }));
            Assert.False(InstallUtil.CheckExistingFiles(new[] { missing }));
        }

        [Fact]
        public void GetMaxPathLengthIsTheLongestFullPath() {
            string longer = Path.Combine(root, "abcdef");

            // Both paths are full, and root/abcdef is longer than root/a, so its length is the
            // expected result.
            Assert.Equal(longer.Length, InstallUtil.GetMaxPathLength(new[] { Path.Combine(root, "a"), longer }));
        }

        [Fact]
        public void WriteZipErrorFileAppendsOrGivesFalse() {
            InstallUtil.ZipErrorFile = Path.Combine(root, "zip.txt");

            Assert.True(InstallUtil.WriteZipErrorFile("id", "first"));
            Assert.True(InstallUtil.WriteZipErrorFile("id", "second"));
            // Each call adds one line of the form "(id) message".
            Assert.Equal(new[] { "(id) first", "(id) second" }, File.ReadAllLines(InstallUtil.ZipErrorFile));

            InstallUtil.ZipErrorFile = Path.Combine(root, "missing", "zip.txt");
            // A missing parent folder is not created; the write reports false.
            Assert.False(InstallUtil.WriteZipErrorFile("id", "lost"));
        }

        [Fact]
        public void PathLengthProbesGiveTheUpperBoundWhenAllSucceed() {
            string testDir = Path.GetTempPath() + "LM\\test";
            // With bounds of testDir's length plus 10 and plus 20, every probe fits, so the upper
            // bound comes back. The probes leave testDir in place, which the finally block needs,
            // because Directory.Delete throws on a missing folder.
            try {
                Assert.Equal(testDir.Length + 20, InstallUtil.GetMaxPathLengthForFiles(testDir.Length + 10, testDir.Length + 20));
                Assert.Equal(testDir.Length + 20, InstallUtil.GetMaxPathLengthForDirs(testDir.Length + 10, testDir.Length + 20));
            } finally {
                Directory.Delete(testDir, true);
            }
        }

        [Fact]
        public void LongPathCheckLeavesNoTestTree() {
            Assert.True(InstallUtil.CheckSystemSupportForLongPathes());
            // The long-path check removes the LM\test tree it builds under the temp folder.
            Assert.False(Directory.Exists(Path.Join(Path.GetTempPath(), "LM", "test")));
        }
    }
}
