/*
 * Draws a vertical scroll bar for a tk2d scrollable area by sizing a background and a thumb
 * sprite, then moving the thumb as the area scrolls. The track spans the larger of the container
 * height and the visible length. Thumb travel covers only the scroll range past a locked-in
 * refresh percent.
 */
using UnityEngine;

public class FCScrollBar : MonoBehaviour
{
  private const float THUMB_BUFFER = 2.0f;
  public tk2dSlicedSprite _thumb;
  public tk2dSlicedSprite _bg;
  public tk2dUIScrollableArea _scrollableArea;
  private FCScrollableRefreshableWindow _parent;
  private float _scrollBarLength;
  private float _thumbLength;
  private float _containerHeight;
  private float _refreshPercent;
  private bool _visible = true;

  public void OnEnable()
  {
    // Subscribing here and unsubscribing in OnDisable keeps a single handler across repeated
    // enables.
    this._scrollableArea.OnScroll += this.ScrollBarMove;
  }

  public void OnDisable()
  {
    this._scrollableArea.OnScroll -= this.ScrollBarMove;
  }

  public void setHeight(float newHeight)
  {
    this._containerHeight = newHeight;
    this.UpdateSize();
  }

  public void UpdateSize()
  {
    float contentLength = this._scrollableArea.ContentLength;
    float height = Mathf.Max(this._containerHeight, this._scrollableArea.VisibleAreaLength);
    this._scrollBarLength = height;
    // The thumb scales by visible/content ratio, less 4 for padding; height 100 and content 400
    // give 100*0.25-4 = 21.
    this._thumbLength = (float) ((double) height * ((double) height / (double) contentLength) - 4.0);
    this._bg.dimensions = new Vector3(this._bg.dimensions.x, height);
    this._thumb.dimensions = new Vector2(this._bg.dimensions.x - 4f, this._thumbLength);
  }

  public void Hide()
  {
    this._visible = false;
    this._thumb.gameObject.SetActive(false);
    this._bg.gameObject.SetActive(false);
  }

  public void Show()
  {
    this._visible = true;
    this._thumb.gameObject.SetActive(true);
    this._bg.gameObject.SetActive(true);
  }

  public void LockInRefreshPercent(float refreshPercent)
  {
    this._refreshPercent = refreshPercent;
  }

  private void ScrollBarMove(tk2dUIScrollableArea scrollableArea)
  {
    if (!this._visible)
      return;
    float scrollShare;
    // A refresh percent of exactly 1 would divide by zero below, so the thumb stays at the top.
    if (this._refreshPercent == 1f)
    {
      scrollShare = 0.0f;
    }
    else
    {
      scrollShare = Mathf.Clamp01(this._scrollableArea.Value - this._refreshPercent);
      // Rescales the remaining range to 0..1; refresh 0.2 and value 0.6 give 0.4/0.8 = 0.5, and
      // values below refresh give 0.
      scrollShare *= (float) (1.0 / (1.0 - (double) this._refreshPercent));
    }
    // The thumb moves down from the background's y across the track length minus the thumb and 4
    // units of padding.
    this._thumb.transform.localPosition = new Vector3(0.0f, this._bg.transform.localPosition.y - scrollShare * (this._scrollBarLength - this._thumbLength - 4f) - THUMB_BUFFER, -3f);
  }

  public void UpdatePercent()
  {
    // Repeats the ScrollBarMove mapping without the visibility check.
    float scrolledPastRefresh = Mathf.Clamp01(this._scrollableArea.Value - this._refreshPercent);
    float scrollShare = this._refreshPercent == 1f ? 0.0f : scrolledPastRefresh * (float) (1.0 / (1.0 - (double) this._refreshPercent));
    this._thumb.transform.localPosition = new Vector3(0.0f, this._bg.transform.localPosition.y - scrollShare * (this._scrollBarLength - this._thumbLength - 4f) - THUMB_BUFFER, -3f);
  }
}
