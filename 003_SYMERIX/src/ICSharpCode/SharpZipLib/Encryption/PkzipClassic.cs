using System;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Checksums;

namespace ICSharpCode.SharpZipLib.Encryption {

	/// <summary>
	/// PkzipClassic embodies the classic or original encryption facilities used in Pkzip archives.
	/// While it has been superceded by more recent and more powerful algorithms, its still in use and
	/// is viable for preventing casual snooping
	/// </summary>
	public abstract class PkzipClassic : SymmetricAlgorithm
	{
		/// <summary>
		/// Generates new encryption keys based on given seed
		/// </summary>
		/// <param name="seed">The seed value to initialise keys with</param>
		/// <returns>A new key value</returns>
		static public byte[] GenerateKeys(byte[] seed)
		{
			// Keys are derived from every seed byte in order, so an empty seed is rejected rather
			// than returning the untouched initial keys.
			if ( seed == null ) {
				throw new ArgumentNullException("seed");
			}

			if ( seed.Length == 0 ) {
				throw new ArgumentException("Length is zero", "seed");
			}

			uint[] keys = new uint[] {
				0x12345678, 0x23456789, 0x34567890
			};

			for (int i = 0; i < seed.Length; ++i) {
				keys[0] = Crc32.ComputeCrc32(keys[0], seed[i]);
				// Only the low 8 bits of keys[0] are added. For example, 0x1234ABCD adds 0xCD.
				keys[1] = keys[1] + (byte)keys[0];
				keys[1] = keys[1] * 0x08088405 + 1;
				keys[2] = Crc32.ComputeCrc32(keys[2], (byte)(keys[1] >> 24));
			}

			// Each key is written low byte first: 0x12345678 becomes bytes 78 56 34 12.
			var result = new byte[12];
			result[0] = (byte)keys[0];
			result[1] = (byte)(keys[0] >> 8);
			result[2] = (byte)(keys[0] >> 16);
			result[3] = (byte)(keys[0] >> 24);
			result[4] = (byte)keys[1];
			result[5] = (byte)(keys[1] >> 8);
			result[6] = (byte)(keys[1] >> 16);
			result[7] = (byte)(keys[1] >> 24);
			result[8] = (byte)keys[2];
			result[9] = (byte)(keys[2] >> 8);
			result[10] = (byte)(keys[2] >> 16);
			result[11] = (byte)(keys[2] >> 24);

			return result;
		}
	}
}
