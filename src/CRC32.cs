/*
 * Computes the standard CRC-32 checksum over a stream or a string. It uses the reflected
 * polynomial 0xEDB88320, starts from all ones and inverts the result at the end. The constructor
 * builds the 256-entry lookup table that both GetCrc32 overloads use.
 */
using System.IO;

public class CRC32
{
		/// <summary>
		/// Entry n holds the CRC remainder of byte value n after eight shift steps.
		/// </summary>
		private uint[] crc32Table;
		private const int BUFFER_SIZE = 1024;
 
		public uint GetCrc32(Stream stream)
		{
			uint crc32Result;
	
			crc32Result = 0xFFFFFFFF;
			byte[] buffer = new byte[BUFFER_SIZE];
			int readSize = BUFFER_SIZE;
	
			// Reads in chunks of 1024 bytes until Read returns 0. Only count bytes of each chunk
			// are used, since the last chunk may be partial. An empty stream returns 0.
			int count = stream.Read(buffer, 0, readSize);
			while (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF) ];
				}
				count = stream.Read(buffer, 0, readSize);
			}
	
			return ~crc32Result;
		}

	public uint GetCrc32(string text)
	{
		uint crc32Result;
	
		crc32Result = 0xFFFFFFFF;
		
		for (int i = 0; i < text.Length; i++)
		{
			// Each character's code is fed to the table in place of a byte.
			crc32Result = ((crc32Result) >> 8) ^ crc32Table[(text[i]) ^ ((crc32Result) & 0x000000FF) ];
		}
		
		return ~crc32Result;
	}
		
        public CRC32()
        {
        	uint ulPolynomial = 0xEDB88320;            
            crc32Table = new uint[256];

            for (uint i = 0; i < 256; i++)
            {            
				uint j;
                uint k = i;
                for (j = 8; j > 0; j--)
                {
                    if ((k & 1) == 1)
                    {
                        k = (k >> 1) ^ ulPolynomial;
                    }
                    else
                    {
                        k >>= 1;
                    }
                }
                crc32Table[i] = k;
            }
        }
}
