/*
 * Computes a CRC-32 of a string's UTF-8 bytes with one table lookup per byte, using a 256-entry
 * table built once by MakeTable when the class is first used.
 */
using System;
using System.Text;

namespace Jalromex.Core
{
	/// CRC-32 checksums, used to key textures and models by file name
	public static class CRC
	{
		public static long GetCrc32(string text)
		{
			uint crc = 0xffffffff;
			foreach (byte b in Encoding.UTF8.GetBytes(text))
			{
				crc = mTable[(crc ^ b) & 0xff] ^ (crc >> 8);
			}
			// The final XOR inverts every bit; the uint result widens to a long, so it is never
			// negative.
			return crc ^ 0xffffffff;
		}

		private static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; ++i)
			{
				uint c = i;
				for (int k = 0; k < 8; ++k)
				{
					c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}

		private static uint[] mTable = MakeTable();
	}
}
