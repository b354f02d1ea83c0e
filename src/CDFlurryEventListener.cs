/// <summary>
/// An empty class that holds no fields, methods or state.
/// </summary>
public class CDFlurryEventListener
{
}
