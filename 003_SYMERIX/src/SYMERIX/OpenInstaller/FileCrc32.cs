/*
 * Streams a file through SharpZipLib's Crc32 in 4 KB blocks and returns its CRC-32. It returns 0
 * for a missing file, the same value an empty file gives.
 */
using System;
using System.IO;

namespace SYMERIX.OpenInstaller{
	public class FileCrc32
	{
		static public long GetFileCrc32( string filename )
		{
			if( !File.Exists(filename) )
			{
				return 0;
			}

			ICSharpCode.SharpZipLib.Checksums.Crc32 hCrc = new ICSharpCode.SharpZipLib.Checksums.Crc32();
			hCrc.Reset();

			// ReadWrite sharing lets the file be read while other handles have it open for
			// writing.
			using( FileStream hFS = new FileStream( filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) )
			{
				const int READ_BLOCK = 1024*4;	// 4K
				Byte[] buffer = new Byte[READ_BLOCK];
				int nReadLength = 0;
				while( true )
				{
					nReadLength = hFS.Read(buffer, 0, buffer.Length);
					if( nReadLength <= 0)
					{
						break;
					}
					hCrc.Update(buffer, 0, nReadLength);
				} // while
			}
			return hCrc.Value;

		} // GetFileCrc32
	}
}
