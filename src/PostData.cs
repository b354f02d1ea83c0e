/*
 * Builds a hashed request payload for the game server as a Unity WWWForm. Identifier properties
 * are stored Base64-encoded, and log and json are stored encrypted with SimpleEncryption; their
 * getters decode or decrypt on every read. The constructor fills in the device id, the saved guid,
 * snId and the game version from DataPersister. GetHashMessage joins the stored encoded forms, and
 * HashMessageAndGetForm sets the hash and adds each non-null field, so all fields must be set
 * before that call.
 */
using UnityEngine;


public class PostData : ValidatingMessage
{
    public string isError { get; set; }
    public string gameVersion { get; set; }
    private string _guid;
    private string _deviceId;
    private string _giftGuid;
    private string _log;
    private string _json;
    private string _snId;

    /// <summary>
    /// The setter stores the Base64 of the value, and the getter decodes it; a field that was never
    /// set reads as null. deviceId, giftGuid and snId follow the same pattern.
    /// </summary>
    public string guid
    {
        get
        {
            if( _guid == null )
                return null;
            return HelperMethods.Base64Decode( _guid );
        }
        set
        {
            _guid = HelperMethods.Base64Encode( value );
        }
    }

    public string deviceId
    {
        get
        {
            if( _deviceId == null )
                return null;
            return HelperMethods.Base64Decode( _deviceId );
        }
        set
        {
            _deviceId = HelperMethods.Base64Encode( value );
        }
    }

    public string giftGuid
    {
        get
        {
            if( _giftGuid == null )
                return null;
            return HelperMethods.Base64Decode( _giftGuid );
        }
        set
        {
            _giftGuid = HelperMethods.Base64Encode( value );
        }
    }

    /// <summary>
    /// Stored encrypted, so both the hash and the form carry the ciphertext. The getter decrypts on
    /// every read, and json works the same way.
    /// </summary>
    public string log
    {
        get
        {
            if( _log == null )
                return null;

            return SimpleEncryption.Decrypt( _log );
        }
        set
        {
            _log = SimpleEncryption.Encrypt( value );
        }
    }

    public string forcePromo { get; set; }

    public string json
    {
        get
        {
            if( _json == null )
                return null;

            return SimpleEncryption.Decrypt( _json );
        }
        set
        {
            _json = SimpleEncryption.Encrypt( value );
        }
    }

    public string snId
    {
        get
        {
            if( _snId == null )
                return null;

            return HelperMethods.Base64Decode( _snId );
        }
        set
        {
            _snId = HelperMethods.Base64Encode( value );
        }
    }

    public int snType { get; set; }

    public string env { get; set; }

    /// <summary>
    /// DataPersister.instance must already exist when a PostData is created, because its members
    /// are read directly. guid and snId are set only when non-empty; otherwise their backing fields
    /// stay null and are left out of the form.
    /// </summary>
    public PostData()
    {
        deviceId = HelperMethods.DeviceId;

        if( DataPersister.instance._data != null && !string.IsNullOrEmpty( DataPersister.instance._data.guid ) )
            guid = DataPersister.instance._data.guid;

        if( !string.IsNullOrEmpty( DataPersister.instance._TangoUserId ) )
            snId = DataPersister.instance._TangoUserId;

        gameVersion = DataPersister.GAME_VERSION.ToString();
    }


    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();
    /// <summary>
    /// Hashes the encoded backing fields, not the decoded values, matching what the form sends. A
    /// null field appends nothing and leaves an empty slot between commas. Shares the static sb
    /// with no other type.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;//Clear contents from last used

        sb.Append( _guid );
        sb.Append( "," );

        sb.Append( _deviceId );
        sb.Append( "," );

        sb.Append( _giftGuid );
        sb.Append( "," );

        sb.Append( isError );
        sb.Append( "," );

        sb.Append( gameVersion );
        sb.Append( "," );

        sb.Append( _log );
        sb.Append( "," );

        sb.Append( forcePromo );
        sb.Append( "," );

        sb.Append( _json );
        sb.Append( "," );

        sb.Append( _snId );
        sb.Append( "," );

        sb.Append( snType );

        sb.Append( env );

        return sb.ToString();
    }

    /// <summary>
    /// SetHash runs first, so the hash covers the fields as they are at this moment; a field
    /// changed after this call is not covered. Null fields are left out of the form.
    /// </summary>
    public WWWForm HashMessageAndGetForm()
    {
        WWWForm form = new WWWForm();

        SetHash();
        form.AddField( "hash", hash );

        if( _guid != null )
            form.AddField( "_guid", _guid );
        if( _deviceId != null )
            form.AddField( "_deviceId", _deviceId );
        if( _giftGuid != null )
            form.AddField( "_giftGuid", _giftGuid );
        if( isError != null )
            form.AddField( "isError", isError );
        if( gameVersion != null )
            form.AddField( "gameVersion", gameVersion );
        if( _log != null )
            form.AddField( "_log", _log );
        if( forcePromo != null )
            form.AddField( "forcePromo", forcePromo );
        if( _json != null )
            form.AddField( "_json", _json );
        if( _snId != null )
        {
            form.AddField( "_snId", _snId );
            // snType is posted only together with _snId.
            form.AddField( "snType", snType );
        }
        if( env != null )
            form.AddField( "env", env );

        return form;
    }

    /// <summary>
    /// Debug text that lists each non-null encoded field twice, once as stored and once decoded. It
    /// uses a local builder, so the shared sb is untouched.
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        if( _guid != null )
        {
            sb.AppendFormat( "guid64({0}) ", _guid );
            sb.AppendFormat( "guid({0}) ", guid );
        }
        if( _deviceId != null )
        {
            sb.AppendFormat( "deviceId64({0}) ", _deviceId );
            sb.AppendFormat( "deviceId({0}) ", deviceId );
        }
        if( _giftGuid != null )
        {
            sb.AppendFormat( "giftGuid64({0}) ", _giftGuid );
            sb.AppendFormat( "giftGuid({0}) ", giftGuid );
        }
        if( isError != null )
            sb.AppendFormat( "isError({0}) ", isError );
        if( gameVersion != null )
            sb.AppendFormat( "gameVersion({0}) ", gameVersion );
        if( _log != null )
        {
            sb.AppendFormat( "log64({0}) ", _log );
            sb.AppendFormat( "log({0}) ", log );
        }
        if( forcePromo != null )
            sb.AppendFormat( "forcePromo({0}) ", forcePromo );
        if( _json != null )
        {
            sb.AppendFormat( "json64({0}) ", _json );
            sb.AppendFormat( "json({0}) ", json );
        }
        if( _snId != null )
        {
            sb.AppendFormat( "snId64({0}) ", _snId );
            sb.AppendFormat( "snId({0}) ", snId );
            sb.AppendFormat( "snType({0}) ", snType );
        }
        if( env != null )
            sb.AppendFormat( "env({0}) ", env );

        return sb.ToString();
    }
}
