/*
 * Gives messages a hash for detecting altered content. A subclass overrides GetHashMessage to list
 * its fields, SetHash stores the hash of that text, and ValidateMessage recomputes the hash,
 * compares it and logs a mismatch. The text is hashed as UTF-16 bytes through SimpleHash.
 * UserTrackingData is a plain data holder that sits alongside it.
 */
using UnityEngine;
using JsonFx.Json;
using System.Text;

public class UserTrackingData
{
    public string snid;
    public string guid;
    public string gender;
    public string first_name;
    public string locale;
    public string location;
    public System.DateTime birthday;
    public string email;
    public string device;
    public string os;
    public string osVersion;
    public string screenRes;
}

public class ValidatingMessage
{
    public string hash { get; set; }

    /// <summary>
    /// The base version returns an empty string, so a subclass that doesn't override it always gets
    /// the same hash.
    /// </summary>
    public virtual string GetHashMessage()
    {
        return string.Empty;
    }

    public static string GetHash( string msg )
    {
        byte[] bytes = System.Text.Encoding.Unicode.GetBytes( msg );
        return SimpleHash.Hash( bytes );
    }

    public string GetHash()
    {
        string msg = GetHashMessage();
        byte[] bytes = System.Text.Encoding.Unicode.GetBytes( msg );
        return SimpleHash.Hash( bytes );
    }

    public void SetHash()
    {
        hash = GetHash();
    }

    public bool ValidateMessage()
    {
        string s = GetHash();

        if( hash == s )
        {
            return true;
        }
        else
        {
            ConsoleLog.instance.AddMessage( "ValidateMessage failed: " + this.GetType().Name + ", " + s + " vs " + hash, false );
            return false;
        }
    }
}
