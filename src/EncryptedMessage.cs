/*
 * Packs a ValidatingMessage subclass for transport and unpacks it again. GetEncryptedMessage
 * stamps the hash, serializes the whole object to JSON with JsonFx and encrypts the text.
 * DecryptMessage decrypts, then parses the JSON into the requested type, and logs and returns null
 * if either step fails.
 */
using UnityEngine;

public class EncryptedMessage : ValidatingMessage
{


	public EncryptedMessage()
	{

	}

	public string GetEncryptedMessage()
	{
		// The hash is set before serializing so that it travels inside the JSON.
		SetHash();
		string s = JsonFx.Json.JsonWriter.Serialize(this);
		return SimpleEncryption.Encrypt( s );
	}

	public static string StaticGetDecryptedMessage( string msg )
	{
		return SimpleEncryption.Decrypt( msg );
	}

	public static T DecryptMessage<T>( string msg ) where T : class
	{
		string dm = SimpleEncryption.Decrypt( msg );

		//if they set this string to empty, its usually so thier message will fail the hash.
		if( !string.IsNullOrEmpty( dm ) )
		{
			T t = HelperMethods.ParseJson<T>( dm );

			if( t == null )
			{
				ConsoleLog.instance.AddMessage( "ValidatingMessage Decrypt: decrypt success but json parse failed" );
				return null;
			}

			return t;
		}

		ConsoleLog.instance.AddMessage( "ValidatingMessage Decrypt: decrypt failed. " + msg );
		return null;
	}
}
