/*
 * Popup that shows supplied text, committing the mesh, and hides itself on back.
 */
using UnityEngine;

public class FCPopupWindow : FCWindowBase
{
    public tk2dTextMesh _popupText;

    public void ShowWindowWithText(string text)
    {
        _popupText.text = text;
        _popupText.Commit();
    }

    public void ButtonBackClicked()
    {
        MainUi.instance.HideWindow(this);
    }
}
