// Stand-in for the 7-Zip archive reader that InstallUtil calls: the options of ArchiveReader.Extract.
using System;

namespace SevenZip.Extensions {
    [Flags]
    public enum ArchiveFlags {
        None = 0,
        SetAttributes = 1
    }
}
