/// <summary>
/// Computes a 32-bit MurmurHash2 of a byte array. Bytes are read four at a time as little-endian
/// words, and each word is mixed with the constant m and a 24-bit shift and folded into h. The one
/// to three trailing bytes are then folded in, followed by a final shift-and-multiply mix. Empty
/// input returns 0 whatever the seed, and the one-argument Hash uses a fixed default seed.
/// </summary>
public class MurmurHash2InlineBitConverter : IHashAlgorithm, ISeededHashAlgorithm
{
	private const uint m = 1540483477U;
	private const int r = 24;

	public uint Hash( byte[] data )
	{
		return this.Hash( data, 3314489979U );
	}

	public uint Hash( byte[] data, uint seed )
	{
		int length = data.Length;
		if( length == 0 )
			return 0U;

		uint h = seed ^ (uint)length;
		int index = 0;
		for( ; length >= 4; length -= 4 )
		{
			uint k = ( ( uint )data[index++] | (uint)data[index++] << 8 | (uint)data[index++] << 16 | (uint)data[index++] << 24 );
			k *= 1540483477U;
			k ^= k >> 24;
			k *= 1540483477U;
			h *= 1540483477U;
			h ^= k;
		}
		
		switch( length )
		{
			case 3:
				h ^= (uint)( (int)data[index++] | (int)data[index++] << 8 );
				h ^= (uint)data[index] << 16;
				h *= 1540483477U;
				break;
			case 2:
				h ^= (uint)( (int)data[index++] | (int)data[index] << 8 );
				h *= 1540483477U;
				break;
			case 1:
				h ^= (uint)data[index];
				h *= 1540483477U;
				break;
		}

		h ^= h >> 13;
		h *= 1540483477U;
		h ^= h >> 15;
		return h;
	}
}
