/*
 * Describes one file stored in a pack read by FilePackReader: its name, where its bytes start, how
 * many bytes are stored and whether those bytes are LZF-compressed.
 */
namespace Framework.IO
{
    public class FilePackEntry
    {

        private bool _compress = false;
        /// <summary>
        /// Relative to the end of the pack header, not to the start of the stream; FilePackReader
        /// adds the header length.
        /// </summary>
        private long _offset = 0;
        /// <summary>
        /// Stored length, which for a compressed entry is the compressed length.
        /// </summary>
        private long _size = 0;
        private string _file = "";

        public FilePackEntry(string file, long offset, long size, bool compress)
        {
            _compress = compress;
            _offset = offset;
            _size = size;
            _file = file;
        }

        public bool Compress
        {
            get { return _compress; }
            set { _compress = value; }
        }

        public long Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public string File
        {
            get { return _file; }
            set { _file = value; }
        }
    }
}
