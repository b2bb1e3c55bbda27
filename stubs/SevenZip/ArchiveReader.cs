// Stand-in for the 7-Zip archive reader that InstallUtil calls: it lists and extracts the entries
// of a 7z archive and hands the reading itself to SharpCompress.
using SevenZip.Extensions;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Readers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SevenZip {
    public class ArchiveReader: IDisposable {
        private readonly SevenZipArchive _archive;
        private readonly List<SevenZipArchiveEntry> _entries;

        public ArchiveReader(string path, string? password, ReaderOptions? options) {
            _archive = SevenZipArchive.Open(path, options ?? new ReaderOptions { Password = password });
            _entries = _archive.Entries.ToList();
            Entries = _entries.Select((entry, index) => new ArchiveEntry(entry.Key ?? "", entry.IsDirectory, index)).ToList();
        }

        /// <summary>
        /// the entries in the order of the archive; Index is the position in this list
        /// </summary>
        public IReadOnlyList<ArchiveEntry> Entries { get; }

        /// <summary>
        /// writes the content of the entry to the stream; with SetAttributes the entry's modification
        /// time is put on the file when the stream is a FileStream
        /// </summary>
        public void Extract(int index, Stream stream, ArchiveFlags flags) {
            SevenZipArchiveEntry entry = _entries[index];
            using (Stream entryStream = entry.OpenEntryStream()) {
                entryStream.CopyTo(stream);
            }
            if (flags.HasFlag(ArchiveFlags.SetAttributes) && stream is FileStream fs && entry.LastModifiedTime.HasValue) {
                fs.Flush();
                File.SetLastWriteTime(fs.SafeFileHandle, entry.LastModifiedTime.Value);
            }
        }

        public void Dispose() {
            _archive.Dispose();
        }
    }

    public class ArchiveEntry {
        public ArchiveEntry(string path, bool isDirectory, int index) {
            Path = path;
            IsDirectory = isDirectory;
            Index = index;
        }

        /// <summary>
        /// the path as stored in the archive
        /// </summary>
        public string Path { get; }
        public bool IsDirectory { get; }
        public int Index { get; }
    }
}
