// The game's way to the touch input: ends the touches in progress when the game takes over, e.g.
// before the out-of-coins window opens.
public class InputManagerBridge
{
	public static InputManagerBridge _instance;

	public static void Init()
	{
		_instance = new InputManagerBridge();
	}

	public void EndTouchesManually()
	{
		TouchManager3d.instance.EndTouches();
	}
}
