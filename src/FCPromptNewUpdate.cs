/*
 * An update prompt whose update button first hides the window and clears the instance through the
 * back path, then opens HelperMethods.GetAppStoreLink.
 */
using UnityEngine;

public class FCPromptNewUpdate : FCWindowBase
{
  public static FCPromptNewUpdate instance {get; private set;}

  private void Awake ()
  {
    instance = this; 
    _destroyAfterHide = true;
  }

  private void ButtonBackClicked()
  {
    MainUi.instance.HideWindow(this);
    instance = null;
  }

  private void ButtonUpdateClicked()
  {
    ButtonBackClicked();
    Application.OpenURL(HelperMethods.GetAppStoreLink());
  }
}
