/*
 * Base for UI windows: shared fields plus empty virtual hooks that subclasses override for show,
 * focus and close events. CanClose returns _clickingBGcloses, which is true by default.
 */
using UnityEngine; 

public class FCWindowBase : MonoBehaviour
{
    public Transform _t;
    public GameObject _go;
    public Transform _expandFromPosition;
    public bool _destroyAfterHide;

    public bool _clickingBGcloses = true;

	public virtual void BeforeShow()
	{
	}

    public virtual void AfterShow()
    {
    }

    public virtual void SetBackgroundWindow()
    {
    }

    public virtual void SetForegroundWindow()
    {
    }

    public virtual void OnClose()
    {
    }

    public virtual bool CanClose()
    {
        return _clickingBGcloses;
    }
}
