/*
 * Reads a pack file, which is a header listing entries followed by the entries' bytes, from a file
 * under persistentDataPath or from a memory stream. The constructor reads the header at once and
 * keeps the stream open. IsOk reports whether that succeeded, and the read methods return empty or
 * null results when it did not. Files are read by index or by name, are LZF-decompressed when
 * flagged, and can be written out to a directory under persistentDataPath. Close releases the
 * stream and makes the reader report not OK.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Framework.Algorithms.Compression;
using UnityEngine;

namespace Framework.IO
{
    public class FilePackReader
    {
        private const int HeaderMagic = 1262698832;

        private string _sourcePath = "";
        private Stream _stream = null;
        private BinaryReader _streamReader = null;
        private List<FilePackEntry> _files;
        private long _firstFileOffset = 0;

        /// <summary>
        /// path is relative to Application.persistentDataPath.
        /// </summary>
        public FilePackReader(string path)
        {
            _sourcePath = Application.persistentDataPath + '/' + path;
            ReadHeader(_sourcePath);
        }

        /// <summary>
        /// The reader takes over the stream, and Close closes it.
        /// </summary>
        public FilePackReader(MemoryStream stream)
        {
            _sourcePath = string.Empty;
            ReadHeader(stream);
        }

        public bool IsOk()
        {
            return (_streamReader != null);
        }

        public void Close()
        {
            if (_streamReader != null)
            {
                _streamReader.Close();
                _stream = null;
                _streamReader = null;
            }
        }

        public IList<FilePackEntry> GetDirectory()
        {
            if (IsOk())
                return _files;
            else
                return new List<FilePackEntry>();
        }

        public byte[] GetFile(int index)
        {
            if (IsOk())
            {
                return ReadFile(index);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the first entry whose name compares equal to path, or null when none matches or
        /// the header was not read.
        /// </summary>
        public byte[] GetFile(string path)
        {
            if (IsOk())
            {
                int i = 0;
                foreach (FilePackEntry file in _files)
                {
                    if (file.File.CompareTo(path) == 0)
                    {
                        return ReadFile(i);
                    }

                    i++;
                }
            }

            return null;
        }

        public bool Extract(int index, string path)
        {
            try
            {
                // Both paths are resolved to full form so that '..' parts are collapsed, and an
                // entry whose name resolves outside baseDir is refused with false. Example:
                // extracting an entry named '../x' to 'out' resolves above baseDir, so nothing is
                // written.
                string baseDir = Path.GetFullPath(Application.persistentDataPath + '/' + path + '/');
                string outPath = Path.GetFullPath(Application.persistentDataPath + '/' + path + '/' + GetDirectory()[index].File);
                if (!outPath.StartsWith(baseDir, StringComparison.Ordinal))
                    return false;

                string directory = Path.GetDirectoryName(outPath);
                Directory.CreateDirectory(directory);

                FileStream stream = File.Create(outPath);
                if (stream != null)
                {
                    byte[] data = GetFile(index);

                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                return true;
            }
            catch (Exception e)
            {

            }

            // Any exception, such as a bad index or an I/O error, ends here as false.
            return false;
        }

        public bool ExtractAll(string path)
        {
            bool ret = true;
            for (int i = 0; i < _files.Count; i++)
            {
                // Extract runs before the &&, so every entry is attempted even after a failure;
                // the result is true only if all succeeded.
                ret = Extract(i, path) && ret;
            }
            return ret;
        }

        private bool ReadHeader(string path)
        {
            try
            {
                _stream = File.OpenRead(path);
                if (_stream != null)
                {
                    return ReadHeader(_stream);
                }
            }
            catch (Exception e)
            {

            }

            return false;
        }

        /// <summary>
        /// Header layout, read with BinaryReader: an int32 that must equal HeaderMagic, an int32
        /// entry count, then for each entry a boolean compress flag, an int64 offset, an int64 size
        /// and a length-prefixed name.
        /// </summary>
        private bool ReadHeader(Stream stream)
        {
            try
            {
                _stream = stream;
                _streamReader = new BinaryReader(_stream);

                // check header
                int header = _streamReader.ReadInt32();
                if (header == HeaderMagic)
                {
                    int count = _streamReader.ReadInt32();
                    _files = new List<FilePackEntry>(count);
                    for (int i = 0; i < count; i++)
                    {
                        bool compress = _streamReader.ReadBoolean();
                        long offset = _streamReader.ReadInt64();
                        long size = _streamReader.ReadInt64();
                        string file = _streamReader.ReadString();
                        FilePackEntry entry = new FilePackEntry(file, offset, size, compress);
                        _files.Add(entry);
                    }

                    // Entry offsets count from here, the first byte after the header.
                    _firstFileOffset = _stream.Position;
                    return true;
                }
                else
                {
                    // A wrong magic value closes the reader, and the stream with it, so IsOk
                    // returns false.
                    _streamReader.Close();
                    _streamReader = null;
                    _stream = null;
                }
            }
            catch (Exception e)
            {
                // On failure, closes whichever of the reader or the stream exists and clears both,
                // so IsOk reports false.
                if (_streamReader != null)
                    _streamReader.Close();
                else if (_stream != null)
                    _stream.Close();
                _streamReader = null;
                _stream = null;
            }

            return false;
        }

        private byte[] ReadFile(int index)
        {
            // Example: an entry with offset 100 in a pack whose header ends at byte 64 is read
            // from position 164.
            long offset = _firstFileOffset + _files[index].Offset;
            _stream.Position = offset;
            byte[] bytes = new byte[_files[index].Size];
            // Reads exactly the stored size into the buffer, then decompresses it when the entry
            // is flagged.
            _streamReader.Read(bytes, 0, bytes.Length);

            // check if compressed
            if (_files[index].Compress)
            {
                bytes = LZF.Decompress(bytes);
            }

            return bytes;
        }
    }
}
