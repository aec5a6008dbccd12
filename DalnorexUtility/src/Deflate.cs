/*
 * Compresses and decompresses raw DEFLATE data in memory, returning new byte arrays; the
 * whole-array overloads pass on to the ranged ones.
 */
using System.IO;
using System.IO.Compression;

namespace Dalnorex.Utility
{
	public static class Deflate
	{
		/// <summary>
		/// Chunk size shared by all decompress calls; at zero each read returns nothing, so the
		/// output is empty.
		/// </summary>
		public static int DecompressionReadSize = 4 * 1024;

		public static byte[] Compress(byte[] rawBytes)
		{
			return Compress(rawBytes, 0, rawBytes.Length);
		}

		public static byte[] Compress(byte[] rawBytes, int offset, int length)
		{
			using (var rawStream = new MemoryStream())
			{
				// Disposing zipStream flushes the final block before ToArray.
				using (var zipStream = new DeflateStream(rawStream, CompressionMode.Compress))
				{
					zipStream.Write(rawBytes, offset, length);
				}
				return rawStream.ToArray();
			}
		}

		public static byte[] Decompress(byte[] compressedBytes)
		{
			return Decompress(compressedBytes, 0, compressedBytes.Length);
		}

		public static byte[] Decompress(byte[] compressedBytes, int offset, int length)
		{
			using (var compressStream = new MemoryStream(compressedBytes, offset, length))
			{
				using (var rawStream = new MemoryStream())
				{
					using (var zipStream = new DeflateStream(compressStream, CompressionMode.Decompress))
					{
						var buffer = new byte[DecompressionReadSize];
						int bytesRead = 0;
						// The output size is unknown, so chunks are copied until Read returns zero
						// at the end of the data.
						while ((bytesRead = zipStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							rawStream.Write(buffer, 0, bytesRead);
						}
						return rawStream.ToArray();
					}
				}
			}
		}

		public static byte[] Decompress(Stream compressedStream)
		{
			using (var rawStream = new MemoryStream())
			{
				// Disposing zipStream also closes the caller's compressedStream.
				using (var zipStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
				{
					var buffer = new byte[DecompressionReadSize];
					int bytesRead = 0;
					while ((bytesRead = zipStream.Read(buffer, 0, buffer.Length)) > 0)
					{
						rawStream.Write(buffer, 0, bytesRead);
					}
					return rawStream.ToArray();
				}
			}
		}
	}
}
