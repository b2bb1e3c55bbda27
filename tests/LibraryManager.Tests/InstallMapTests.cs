/*
 * Builds InstallMap objects from LibraryDownloadRequest pairs and checks how GetInstallDir
 * resolves keys. Every library path starts with the prefix P that the map is given, while the keys
 * asked for omit it and use a leading backslash or forward slashes.
 */
using DentalConfig;
using InstallerCommons;
using System;
using Xunit;

namespace LibraryManager.Tests {
    public class InstallMapTests {
        static InstallMap Map(params (string libraryPath, string actualPath)[] paths) {
            var request = new LibraryDownloadRequest();
            foreach (var (libraryPath, actualPath) in paths) {
                request.LibraryInstallationPaths.Add(new LibraryDownloadRequest.PathItem { LibraryPath = libraryPath, ActualPath = actualPath });
            }
            return new InstallMap(request, "P");
        }

        [Fact]
        public void ExactKeyGivesItsInstallDir() {
            Assert.Equal(@"D:\Lib", Map((@"P\CAD\Library", @"D:\Lib")).GetInstallDir(@"\CAD\Library", false));
        }

        [Theory]
        [InlineData(true, @"D:\Lib\Tooth\Antagonists")]
        [InlineData(false, "")]
        public void ParentFolderMatchesOnlyWithPartialMatch(bool allowPartialMatch, string expected) {
            // With partial match, the parent P\CAD maps to D:\Lib and the rest, Tooth/Antagonists,
            // is appended with backslashes.
            Assert.Equal(expected, Map((@"P\CAD", @"D:\Lib")).GetInstallDir("CAD/Tooth/Antagonists", allowPartialMatch));
        }

        [Fact]
        public void BlankMappingOrNullRequestGivesNoInstallDir() {
            // A whitespace ActualPath counts as unmapped. A null request gives "" even when
            // partial match is allowed.
            Assert.Equal("", Map((@"P\CAD", " ")).GetInstallDir("CAD", false));
            Assert.Equal("", new InstallMap(null, "P").GetInstallDir("CAD", true));
        }

        [Fact]
        public void LibraryPathListedTwiceThrows() {
            // Two equal LibraryPath values make the constructor throw.
            Assert.Throws<ArgumentException>(() => Map((@"P\CAD", "a"), (@"P\CAD", "b")));
        }
    }
}
