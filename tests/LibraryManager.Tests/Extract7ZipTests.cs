/*
 * Runs InstallUtil.Extract7Zip on data/lib.7z with the key LibA and checks which files reach a
 * fresh destination, what goes to the zip error file, file times, cancellation and a missing
 * archive. Each test instance gets its own temporary root from the field initializer, and Dispose
 * deletes it recursively. The constructor points the static InstallUtil.ZipErrorFile into that
 * root. The shared xUnit collection keeps these tests from running in parallel with
 * InstallUtilTests, which also sets that static field.
 */
using InstallerCommons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace LibraryManager.Tests {
    /// <summary>
    /// data/lib.7z holds LibA (a.txt, sub/b.txt, and an entry named LibA/../../x.txt), LibAB/d.txt and
    /// LibB/c.txt.
    /// </summary>
    [Collection("InstallUtil")]
    public class Extract7ZipTests: IDisposable {
        static readonly string Archive = Path.Combine(AppContext.BaseDirectory, "data", "lib.7z");
        readonly string root = Directory.CreateTempSubdirectory("lm").FullName;
        readonly string dest;

        public Extract7ZipTests() {
            // dest lies two folders below root, so LibA/../../x.txt, if it escaped, would land in
            // root, which is where the skip test looks for it.
            dest = Path.Combine(root, "a", "dest");
            // as App's constructor does
            InstallUtil.ZipErrorFile = Path.Combine(root, "ZipErrorFile.txt");
        }

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void OnlyTheKeysEntriesLandInTheDestination() {
            var progress = new List<double>();

            int count = InstallUtil.Extract7Zip(Archive, "LibA", dest, false, progress.Add);

            // 3 matches the three LibA entries named above, the escaping one included, while only
            // two files reach the disk. No folder B shows that LibAB/d.txt was not taken as part
            // of LibA by string prefix.
            Assert.Equal(3, count);
            Assert.Equal(2, Directory.GetFiles(dest, "*", SearchOption.AllDirectories).Length);
            Assert.Equal("one\n", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.Equal("two\n", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));
            Assert.False(Directory.Exists(Path.Combine(dest, "B")));
            // The last progress value reported is the whole, 1.0.
            Assert.Equal(1.0, progress[^1]);
        }

        [Fact]
        public void EntryOutsideTheDestinationIsSkippedAndNoted() {
            InstallUtil.Extract7Zip(Archive, "LibA", dest, false, _ => { });

            Assert.False(File.Exists(Path.Combine(root, "x.txt")));
            // The skipped entry's archive path is written to the error file in single quotes.
            Assert.Contains("'LibA/../../x.txt'", File.ReadAllText(InstallUtil.ZipErrorFile));
        }

        [Fact]
        public void TrySetTimeGivesTheFileTheEntrysTime() {
            // Passing true here asks for each file to get its entry's stored time, which the test
            // expects in UTC.
            InstallUtil.Extract7Zip(Archive, "LibA", dest, true, _ => { });

            var entryTime = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Assert.Equal(entryTime, File.GetLastWriteTimeUtc(Path.Combine(dest, "a.txt")));
        }

        [Fact]
        public void CancelledTokenExtractsNothing() {
            // A token that is already cancelled stops the work before any entry is written.
            int count = InstallUtil.Extract7Zip(Archive, "LibA", dest, false, _ => { }, new CancellationToken(true));

            Assert.Equal(0, count);
            Assert.False(File.Exists(Path.Combine(dest, "a.txt")));
        }

        [Fact]
        public void MissingArchiveThrowsNamingIt() {
            string missing = Path.Combine(root, "missing.7z");

            // Assert.Throws needs exactly Exception, not a subtype; the message names the path,
            // and the cause is kept as InnerException.
            var e = Assert.Throws<Exception>(() => InstallUtil.Extract7Zip(missing, "LibA", dest, false, _ => { }));

            Assert.Contains(missing, e.Message);
            Assert.NotNull(e.InnerException);
        }
    }
}
