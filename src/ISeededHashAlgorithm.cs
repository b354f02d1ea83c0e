/// <summary>
/// Extends IHashAlgorithm with a byte-array hash that also takes a uint seed.
/// </summary>
public interface ISeededHashAlgorithm : IHashAlgorithm {
    uint Hash(byte[] data, uint seed);
}
