/*
 * Offers a popup to send a free gift to each friend in Tango.instance after a prize or a level-up
 * coin reward. ShowSendGoodiesPrompt shows the popup only if the short time block has passed, the
 * network is reachable, save data is loaded, no popup is already open and the per-type daily limit
 * allows it. It then pauses the game, loads the prefab and sets the caption and icon. Sending
 * stamps and saves the send time, then gifts friends one at a time with a half-second gap. OnClose
 * undoes the pause and frees the single-instance check.
 */
using UnityEngine;
using System.Collections;

public class FCPromptShareGoodies : FCWindowBase 
{
  public tk2dTextMesh _caption;
  public tk2dSprite _icon;
  static FCPromptShareGoodies _instance;
  private string _type;
  /// <summary>
  /// Time.time before which new popups are refused; it is static, so it holds across instances.
  /// </summary>
  private static float timeAfterAnotherPopupIsAllowed = 0;

  public static void ShowSendGoodiesPrompt(string type, float timeBlock = 0.1f)
  {
    // don't allow external popup to open (it will crash)
    if (timeAfterAnotherPopupIsAllowed > Time.time)
      return;
    if (Application.internetReachability == NetworkReachability.NotReachable) return;
    if (DataPersister.instance == null || DataPersister.instance._data == null) return;
    if (_instance != null) return;

    // Types other than prize and coins skip the daily check.
    switch (type)
    {
      case "prize":
      {
        var timeSpan = System.DateTime.UtcNow - DataPersister.instance._data.lastGoodieSentPrize;
        // TimeSpan.Days counts whole days, so 23 hours 59 minutes since the last send gives 0 and
        // returns; a gift is offered only after at least 24 hours.
        if (timeSpan.Days <= 0) return;
      } break;
      case "coins":
      {
        var timeSpan = System.DateTime.UtcNow - DataPersister.instance._data.lastGoodieSentCoins;
        if (timeSpan.Days <= 0) return;
      } break;
    }

    // Blocks further calls for timeBlock seconds, which defaults to 0.1.
    timeAfterAnotherPopupIsAllowed = Time.time + timeBlock;
    PauseManager.m_instance.Pause();
    _instance = CCSceneManager.loadUIPrefab("UI/Prompts/PopupSendGoodies").GetComponent<FCPromptShareGoodies>();
    _instance.SetupPrompt(type);
    MainUi.instance.ShowWindow(_instance);
  }

  /// <summary>
  /// For an unknown type the caption and icon stay as the prefab has them.
  /// </summary>
  private void SetupPrompt(string type)
  {
    _type = type;

    switch (_type)
    {
      case "prize" :
      {
        _caption.text = "You just collected a prize! Send a free mystery gift to your friends?";
        _caption.Commit ();
        _icon.SetSprite("present_UI");
        _icon.transform.localScale = Vector3.one * 0.5f;
        break;
      }
      case "coins" :
      {
        _caption.text = "You just got 10 coins and a gem for leveling up! Share the goodies with your friends?";
        _caption.Commit ();
        _icon.SetSprite("coinsRemaining_UI");
        _icon.transform.localScale = Vector3.one * 1.5f;
        break;
      }
    }
  }

  private void Awake ()
  {
    _destroyAfterHide = true;  
  }

  private void ButtonBackClicked()
  {
    MainUi.instance.HideWindow(this);
  }

  private void ButtonSendClicked()
  {
    StartCoroutine(ButtonSendClickedCor());
  }

  private IEnumerator ButtonSendClickedCor()
  {
    string msg = "You just received a gift from a friend!";

    // The send time is stamped and saved before any gift goes out, so the daily limit applies even
    // if sending stops partway.
    switch (_type)
    {
      case "prize":
      {
        DataPersister.instance._data.lastGoodieSentPrize = System.DateTime.UtcNow;

      } break;
      case "coins":
      {
        DataPersister.instance._data.lastGoodieSentCoins = System.DateTime.UtcNow;

      } break;
    }
    DataPersister.instance.SaveData(forceUploadSave: true);
      
    Tango.instance.Authenticate(true);
    // If the friend list is null, no gifts are sent and the window hides at once.
    if (Tango.instance._friends != null)
    {
      foreach(var friend in Tango.instance._friends)
      {
        Tango.instance.SendFreeGift(friend.id, msg, _type);
        // tracking
        CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.channel) { sub1 = TrackingEventSub1.tango, sub2 = TrackingEventSub2.gift, sub3 = _type, sub6 = "send", 
          cnt = 1f, target_snId = friend.id });
        // Waits half a second between friends, so 6 friends take about 3 seconds before the window
        // hides.
        yield return new WaitForSeconds(0.5f);
      }
    }
    MainUi.instance.HideWindow(this);
  }

  /// <summary>
  /// Pairs with the Pause in ShowSendGoodiesPrompt; clearing _instance here lets the next popup
  /// pass the single-instance check.
  /// </summary>
  public override void OnClose ()
  {
    _instance = null;
    PauseManager.m_instance.UnPause();
  }
}
