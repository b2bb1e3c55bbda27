// Stand-in for the maker's configuration library: the download request as InstallMap reads it.
using System.Collections.Generic;

namespace DentalConfig {
    public class LibraryDownloadRequest {
        /// <summary>
        /// library folders of the request and the folders they are installed to
        /// </summary>
        public List<PathItem> LibraryInstallationPaths { get; set; } = new List<PathItem>();

        public class PathItem {
            public string LibraryPath { get; set; } = "";
            public string ActualPath { get; set; } = "";
        }
    }
}
