/*
 * A prompt window that publishes itself as the static instance on Awake, sets _destroyAfterHide,
 * and clears that instance when its back button hides it.
 */
using UnityEngine;

public class FCPromptInstallTango : FCWindowBase
{
  public static FCPromptInstallTango instance {get; private set;}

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

  private void ButtonInstallClicked()
  {

  }
}
