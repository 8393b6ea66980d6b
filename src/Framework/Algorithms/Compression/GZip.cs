/*
 * Turns a string into Base64 text of its gzip-compressed UTF-8 bytes, and back. Zip encodes,
 * compresses into memory, then Base64-encodes; Unzip decodes Base64, decompresses, then reads
 * UTF-8. Both move bytes through CopyTo in 4096-byte chunks.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;

namespace Framework.Algorithms.Compression
{
	public static class GZip
	{
		private static UTF8Encoding _UTF8Encoding = new UTF8Encoding();

		public static string Zip(string str)
		{
			byte[] buffer = _UTF8Encoding.GetBytes(str);
			using (MemoryStream msi = new MemoryStream(buffer))
			using (MemoryStream mso = new MemoryStream())
			{
				using (Unity.IO.Compression.GZipStream gs = new Unity.IO.Compression.GZipStream(mso, Unity.IO.Compression.CompressionMode.Compress))
				{
					// The gzip stream is disposed before ToArray so its final block reaches mso.
					CopyTo(msi, gs);
				}

				return Convert.ToBase64String(mso.ToArray());
			}
		}

		public static string Unzip(string str)
		{
			byte[] buffer = System.Convert.FromBase64String(str);
			using (MemoryStream msi = new MemoryStream(buffer))
			using (MemoryStream mso = new MemoryStream())
			{
				using (Unity.IO.Compression.GZipStream gs = new Unity.IO.Compression.GZipStream(msi, Unity.IO.Compression.CompressionMode.Decompress))
				{
					CopyTo(gs, mso);
				}

				return Encoding.UTF8.GetString(mso.ToArray());
			}
		}

		public static void CopyTo(Stream src, Stream dest)
		{
			byte[] bytes = new byte[4096];

			int cnt;

			// Read returns 0 only at end of stream; writing cnt bytes skips leftover buffer
			// contents.
			while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
			{
				dest.Write(bytes, 0, cnt);
			}
		}
	}
}
