/// <summary>
/// Contract for objects that can be paused and later resumed through UnPause.
/// </summary>
public interface IPausable {
    void Pause();
    void UnPause();
}
