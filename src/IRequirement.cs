/// <summary>
/// Lets a caller test whether a condition currently passes and get its name.
/// </summary>
public interface IRequirement {
    bool PassesRequirement();
    string GetName();
}
