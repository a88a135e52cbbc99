// Stand-in for the C1.C1Zip zip component (not the vendor's code): Create a zip file, add files
// to it under an entry name, Close it; the work is done by System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace C1.C1Zip
{
    public class C1ZipFile
    {
        private ZipArchive archive;

        public C1ZipEntryCollection Entries { get; private set; }

        /// <summary>Creates (or overwrites) the zip file at path.</summary>
        public void Create(string path)
        {
            archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create);
            Entries = new C1ZipEntryCollection(archive);
        }

        /// <summary>Writes the zip's directory and closes the file.</summary>
        public void Close()
        {
            archive?.Dispose();
            archive = null;
        }
    }

    public class C1ZipEntryCollection
    {
        private readonly ZipArchive archive;

        internal C1ZipEntryCollection(ZipArchive archive)
        {
            this.archive = archive;
        }

        /// <summary>Adds the file fileName to the zip as the entry entryName.</summary>
        public void Add(string fileName, string entryName)
        {
            archive.CreateEntryFromFile(fileName, entryName);
        }
    }
}
