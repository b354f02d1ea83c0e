/// <summary>
/// Produces a text hash by running seeded MurmurHash2 twice with two fixed seeds, joining the two
/// decimal results and Base64-encoding that string.
/// </summary>
public static class SimpleHash
{
    static ISeededHashAlgorithm instance;
    private static uint seed1;
    private static uint seed2;

    static SimpleHash()
    {
        seed1 = 1616289077U;
        seed2 = 2007798261U;
        instance = new MurmurHash2InlineBitConverter();
    }

    public static string Hash( byte[] data )
    {
        return 
            HelperMethods.Base64Encode
            ( 
                instance.Hash( data, seed1 ).ToString() + instance.Hash( data, seed2 ).ToString() 
            );
    }
}
