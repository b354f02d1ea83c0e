/// <summary>
/// Reversibly scrambles strings with XOR. The static constructor XORs three passwords byte by byte
/// into one key, whose length is that of the first password. Encrypt XORs the string's bytes with
/// that key, repeated as needed, and returns Base64; Decrypt undoes the Base64 and applies the same
/// XOR. Because XOR is its own inverse (byte 0x41 with key byte 0x20 gives 0x61, and 0x61 with 0x20
/// gives 0x41), decrypting an encrypted string returns the original. Decrypt returns null for null
/// input and for Base64 it can't decode, logging the latter case.
/// </summary>
public static class SimpleEncryption
{
	public const int numPrimes = 95;
	private static string password1 = "PASSWORD1_PLACEHOLDER";
	private static string password2 = "PASSWORD2_PLACEHOLDER";
	private static string password3 = "PASSWORD3_PLACEHOLDER";
	private static byte[] binaryPassword;
	private static int passwordLength;

	public static int[] primes = new int[]
	{
		467,271,257,293,499,193,223,53,461,17,149,373,137,251,41,409,19,263,103,233,163,439,433,11,443,463,47,5,29,31,431,101,307,179,383,73,83,127,67,71,43,241,487,13,277,23,347,139,181,479,311,199,283,79,331,197,349,61,59,3,113,211,239,131,227,151,379,167,313,229,389,421,281,89,401,269,367,491,157,2,317,7,457,37,359,337,109,353,449,191,97,173,419,107,397
	};

	static SimpleEncryption()
	{
		binaryPassword = HelperMethods.GetBytes( password1 );
		byte[] bytes2 = HelperMethods.GetBytes( password2 );
		byte[] bytes3 = HelperMethods.GetBytes( password3 );

		for( int i = 0; i < binaryPassword.Length; i++ )
		{
			binaryPassword[i] = (byte)( binaryPassword[i] ^ bytes2[i % bytes2.Length] );
			binaryPassword[i] = (byte)( binaryPassword[i] ^ bytes3[i % bytes3.Length] );
		}

		passwordLength = binaryPassword.Length;
	}

	public static string Encrypt( string input )
	{
		byte[] b = HelperMethods.GetBytes( input );
		for( int i = 0; i < b.Length; i++ )
			b[i] = (byte)( b[i] ^ binaryPassword[i % passwordLength] );

		return HelperMethods.ToBase64( b );
	}

	public static string Decrypt( string input )
	{
		if( input == null )
			return null;

		byte[] b = HelperMethods.Base64DecodeIntoBytes( input );

		if( b == null )
		{
			ConsoleLog.instance.AddMessageException( "Decrypt failed because base64 decode failed. " + input );
			return null;
		}
		
		for( int i = 0; i < b.Length; i++ )
			b[i] = (byte)( b[i] ^ binaryPassword[i % passwordLength] );

		return HelperMethods.GetString( b );
	}
}
