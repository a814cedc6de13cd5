// Stand-in for the old Ionic.Utils.Zip API (ZipFile, ZipEntry): the old names and overloads that
// EvroRo calls, handed on to DotNetZip's Ionic.Zip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Ionic.Utils.Zip
{
    public class ZipFile : IDisposable, IEnumerable<ZipEntry>
    {
        private readonly Ionic.Zip.ZipFile zip;

        public ZipFile(string fileName)
        {
            zip = new Ionic.Zip.ZipFile(fileName);
        }

        private ZipFile(Ionic.Zip.ZipFile zip)
        {
            this.zip = zip;
        }

        public static ZipFile Read(string fileName)
        {
            return new ZipFile(Ionic.Zip.ZipFile.Read(fileName));
        }

        public static ZipFile Read(Stream zipStream)
        {
            return new ZipFile(Ionic.Zip.ZipFile.Read(zipStream));
        }

        public ICollection<string> EntryFilenames
        {
            get { return zip.EntryFileNames; }
        }

        public void AddFile(string fileName, string directoryPathInArchive)
        {
            zip.AddFile(fileName, directoryPathInArchive);
        }

        public void Save()
        {
            zip.Save();
        }

        public void Extract(string fileName, Stream outputStream)
        {
            zip[fileName].Extract(outputStream);
        }

        public void Extract(string fileName, string directoryName, bool wantOverwrite)
        {
            new ZipEntry(zip[fileName]).Extract(directoryName, wantOverwrite);
        }

        public void ExtractAll(string path, bool wantOverwrite)
        {
            zip.ExtractAll(path, ZipEntry.Action(wantOverwrite));
        }

        public IEnumerator<ZipEntry> GetEnumerator()
        {
            foreach (Ionic.Zip.ZipEntry entry in zip)
                yield return new ZipEntry(entry);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            zip.Dispose();
        }
    }

    public class ZipEntry
    {
        private readonly Ionic.Zip.ZipEntry entry;

        internal ZipEntry(Ionic.Zip.ZipEntry entry)
        {
            this.entry = entry;
        }

        public string FileName
        {
            get { return entry.FileName; }
        }

        public void Extract(string baseDirectory, bool wantOverwrite)
        {
            entry.Extract(baseDirectory, Action(wantOverwrite));
        }

        internal static Ionic.Zip.ExtractExistingFileAction Action(bool wantOverwrite)
        {
            return wantOverwrite ? Ionic.Zip.ExtractExistingFileAction.OverwriteSilently : Ionic.Zip.ExtractExistingFileAction.Throw;
        }
    }
}
