/// <summary>
/// A hashing contract that reduces a byte array to one unsigned 32-bit value.
/// </summary>
public interface IHashAlgorithm {
    uint Hash(byte[] data);
}
