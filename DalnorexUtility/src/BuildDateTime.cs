/*
 * Reads the build time of the running program from the linker timestamp in its PE file header, and
 * returns null when the assembly's file is not on disk.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Dalnorex.Utility
{
	public static class BuildDateTime
	{
		public static DateTime? TryGet()
		{
			var assembly = Assembly.GetEntryAssembly();

			if (assembly == null)
			{
				// With no entry assembly, the calling assembly's file is read instead.
				assembly = Assembly.GetCallingAssembly();
			}

			var path = assembly.Location;
			if (File.Exists(path))
			{
				// At least four bytes, so the buffer can hold the 32-bit offset and the signature
				// before it is reused for the header.
				var buffer = new byte[System.Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
				using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					try
					{
						fileStream.Position = 0x3C;
						fileStream.Read(buffer, 0, 4);
						fileStream.Position = BitConverter.ToUInt32(buffer, 0); // COFF header offset
						fileStream.Read(buffer, 0, 4); // "PE\0\0"
						fileStream.Read(buffer, 0, buffer.Length);
					}
					catch (Exception e)
					{
						// Read errors are logged, not thrown, and the header is still parsed from
						// whatever the buffer holds.
						MelravikDebug.Error(e.ToString());
					}
				}
				var pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				try
				{
					var coffHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(pinnedBuffer.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));

					// TimeDateStamp counts seconds from 1970-01-01; 86400 gives one day later,
					// then shifted to local time.
					return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(coffHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
				}
				finally
				{
					pinnedBuffer.Free();
				}
			}
			return null;
		}
	}
}
