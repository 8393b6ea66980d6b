// Stand-in for the Unity.IO.Compression library: GZipStream and CompressionMode, as
// src/Framework/Algorithms/Compression/GZip.cs uses them (construct over a stream, then Read or
// Write, then dispose). It hands on to System.IO.Compression.GZipStream.
using System.IO;

namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress,
		Compress
	}

	public class GZipStream : System.IO.Compression.GZipStream
	{
		public GZipStream(Stream stream, CompressionMode mode)
			: base(stream, ToSystem(mode))
		{
		}

		private static System.IO.Compression.CompressionMode ToSystem(CompressionMode mode)
		{
			return mode == CompressionMode.Compress
				? System.IO.Compression.CompressionMode.Compress
				: System.IO.Compression.CompressionMode.Decompress;
		}
	}
}
