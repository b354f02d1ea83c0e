/*
 * Shows a short text popup in the center of the UI and hides it after lifeTime seconds. A static
 * time gate drops any request that arrives too soon after the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FCNotification : FCWindowBase
{
    public tk2dTextMesh _caption;

    void Awake()
    {
        _destroyAfterHide = true;
    }

    /// <summary>
    /// Time.time before which further requests are ignored; static, so the gate covers all popups.
    /// </summary>
    static float timeAfterAnotherPopupIsAllowed = 0;

    static public void ShowNotification(string caption, float lifeTime = 3f, float timeBlock = 0.1f)
    {
        // Dropped calls are not queued; with the default 0.1 s block, a second call within 0.1 s
        // shows nothing.
        if(timeAfterAnotherPopupIsAllowed > Time.time) return;
        timeAfterAnotherPopupIsAllowed = Time.time + timeBlock;

        FCNotification notif = CCSceneManager.loadUIPrefab("UI/Prompts/PopupNotification").GetComponent<FCNotification>();
        notif._caption.text = caption;
        notif._caption.Commit();

        MainUi.instance.ShowWindow(notif, 0, MainUi.WindowAnchor.CENTER);
        CCSceneManager.StartGlobalCoroutine(notif.TimerCor(lifeTime));
    }

    void ButtonBackClicked()
    {
        MainUi.instance.HideWindow(this, false);
    }

    IEnumerator TimerCor(float lifeTime)
    {
        yield return new WaitForSeconds(lifeTime);
        ButtonBackClicked();
    }
}
