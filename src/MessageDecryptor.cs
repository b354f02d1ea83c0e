/*
 * Decrypts a string with SimpleEncryption and parses the result as JSON into T. It logs and
 * returns null when decryption gives null or empty text, or when parsing gives null.
 */
using UnityEngine;

public class MessageDecryptor
{
    public static T DecryptMessage<T>(string msg) where T : class
    {
        string decrypted = SimpleEncryption.Decrypt(msg);

        if (!string.IsNullOrEmpty(decrypted))
        {
			T newResponse = HelperMethods.ParseJson<T>(decrypted);
            if (newResponse == null)
            {
                ConsoleLog.instance.AddMessage("ValidatingMessage Decrypt: decrypt success but json parse failed", false );
				return null;
            }

            return newResponse;
        }
        else
        {
            // The failing input itself is written to the log.
            ConsoleLog.instance.AddMessage("ValidatingMessage Decrypt: decrypt failed. " + msg, false);
        }

        return null;
    }
	
}
