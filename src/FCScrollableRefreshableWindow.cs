/*
 * Base for scrolling list windows with pull-to-refresh. OnDataLoaded rebuilds the content: a
 * DragToRefresh header on top, then whatever the subclass adds in LoadCustomData. It then computes
 * two scroll values. _refreshPercent is where the list rests with the header scrolled away; the
 * smaller _valueToRefresh is the point past which releasing starts a reload. BeforeShow builds the
 * list, shows the loading state and asks the subclass for data through GetData. Resize fits the
 * background, collider, mask and scroll lengths to a new height.
 */
using UnityEngine;
using Holoville.HOTween;

public class FCScrollableRefreshableWindow : FCWindowBase
{
	public DragToRefresh _dragToRefreshPrefab;
	public tk2dUIScrollableArea _scrollArea;
	public Transform _contentParent;
	public string _msgBeforeRefresh;
	
	DragToRefresh _dragToRefresh;
	
	protected float _dragHeight;
	protected float _refreshPercent;
	protected float _valueToRefresh;
	
	float _targetScrollValue;
	bool _changeScrollValue;
	
	bool _loadingData;
	
	protected int _numItems;
	
	public void scrollAreaOnPress()
	{
		_holdingDownScroll = true;
		// Kills any running scroll tween so it does not fight the user's drag.
		HOTween.Kill(_scrollArea);
	}

	public void scrollAreaOnRelease()
	{
		_holdingDownScroll = false;
		float val = _scrollArea.Value;

		if(!_loadingData)
		{
            // Releasing with the header pulled past the smaller threshold starts a reload and
            // tweens to zero so the header stays visible; between the two thresholds the list just
            // springs back. While already loading, no new reload starts.
            if(val < _valueToRefresh)
            {
                //yes refresh
                _loadingData = true;
                _dragToRefresh.SetLoading(true, null);
                GetData(true);

                if(val != 0.0f)
                {
                    MoveScrollbarToZero();
                }
            }
            else if(val < _refreshPercent)
            {
				MoveScrollbarToOrigin();
            }
        }

		else
		{
			if(val < _refreshPercent)
			{
				MoveScrollbarToOrigin();
			}
		}
	}
	
	void MoveScrollbarToZero()
	{
		// Tweens are skipped while the list is held; release calls these again.
		if(_holdingDownScroll) return;
			
		HOTween.To(_scrollArea, 0.2f, new TweenParms().Prop("Value", 0.0f).Ease(EaseType.EaseInOutCubic));
	}
	
	void MoveScrollbarToOrigin()
	{
		if(_holdingDownScroll) return;
			
		HOTween.To(_scrollArea, 0.2f, new TweenParms().Prop("Value", _refreshPercent).Ease(EaseType.EaseInOutCubic));
	}

	const float DRAG_HEIGHT_BUFFER = 20.0f;
	
	void Update()
	{
		if(_changeScrollValue)
		{
			_scrollArea.SetScrollPercentWithoutEvent(_scrollArea.Value * 0.5f + _targetScrollValue * 0.5f);
			_scrollBar.UpdatePercent();
			
			if(_scrollArea.Value == _targetScrollValue)
			{
				_changeScrollValue = false;
			}
		}
	}

	public override void BeforeShow()
	{
		// OnDataLoaded has to run first because it creates _dragToRefresh, which the next line
		// uses; while _numItems is zero it always takes the rebuild path.
		OnDataLoaded();
		_dragToRefresh.SetLoading(true, _msgBeforeRefresh);
		_loadingData = true;
		RegisterGetDataCallbacks();
		GetData(true);
	}
	
	void OnDisable()
	{
		// Pairs with RegisterGetDataCallbacks in BeforeShow.
		UnRegisterGetDataCallbacks();
	}

    protected virtual void OnDataLoaded()
    {
        // A non-zero item count equal to the subclass's count means the rows are current, so only
        // the loading state ends and the list springs back.
        if(_numItems > 0 && _numItems == GetCustomDataNumItems())
        {
            _loadingData = false;
            _dragToRefresh.SetLoading(false, null);
            if(_scrollArea.Value < _refreshPercent)
            {
                MoveScrollbarToOrigin();
            }
            return;
        }

        // Removes every child, including the previous header.
        for(int i = _contentParent.childCount - 1; i >= 0; i --)
        {
            Destroy(_contentParent.GetChild(i).gameObject);
        }

		_loadingData = false;
		
		float contentSize = 0.0f;

		_dragToRefresh = Instantiate(_dragToRefreshPrefab) as DragToRefresh;
		_dragToRefresh.transform.parent = _contentParent;
		// contentSize is still zero, so the header sits at the top of the content.
		_dragToRefresh.transform.localPosition = new Vector3(0.0f, -contentSize, 0.0f);
		_dragToRefresh.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// Header height plus a 20-unit buffer.
		_dragHeight = _dragToRefresh._bg.dimensions.y + DRAG_HEIGHT_BUFFER;
		contentSize += _dragHeight;
		_dragToRefresh.Setup();
		_dragToRefresh.SetLoading(false, null);
		
		contentSize = LoadCustomData(contentSize);
		
		// A list shorter than the view is padded to one view plus the header height so the header
		// can still scroll out of sight; the scrollbar is hidden.
		if(_scrollArea.VisibleAreaLength > contentSize)
		{
			contentSize = _scrollArea.VisibleAreaLength + _dragHeight;
			_scrollBar.Hide();
		}
		else
		{
			_scrollBar.Show();
		}
		
		_scrollArea.ContentLength = contentSize;
		_scrollBar.UpdateSize();
		
		// E.g. a header 80 tall gives _dragHeight 100; with content 1000 and visible 500,
		// _refreshPercent = 100/500 = 0.2 and _valueToRefresh = (100 - 40)/500 = 0.12.
		_refreshPercent = _dragHeight / (contentSize - _scrollArea.VisibleAreaLength);
		_valueToRefresh = (_dragHeight - DRAG_HEIGHT_BUFFER - DRAG_HEIGHT_BUFFER) / (contentSize - _scrollArea.VisibleAreaLength);
		
		_scrollBar.LockInRefreshPercent(_refreshPercent);
		
		// Comes to rest at _refreshPercent, with the header hidden above.
		MoveScrollbarToOrigin();
	}

    protected virtual int GetCustomDataNumItems()
    {
        return 0;
    }
	
	protected virtual void Awake()
	{
		_scrollArea.backgroundUIItem.OnRelease += scrollAreaOnRelease;
		_scrollArea.backgroundUIItem.OnDown += scrollAreaOnPress;
	}

	protected virtual void GetData(bool forceRefresh)
	{
	}

	protected virtual void RegisterGetDataCallbacks()
	{
	}

	protected virtual void UnRegisterGetDataCallbacks()
	{
	}

	protected virtual float LoadCustomData(float contentSize)
	{
		return contentSize;
	}

    public FCScrollBar _scrollBar;
    bool _holdingDownScroll = false;

    public tk2dSlicedSprite _bg;
    public BoxCollider _listCollider;
    public GameObject _bottomMask;

    float TOP_BUFFER;
    float BOTTOM_BUFFER = 20.0f;

    public void Resize(float newSize)
    {
        // TOP_BUFFER is taken from the scroll area's vertical offset on every call.
        TOP_BUFFER = -_scrollArea.transform.localPosition.y;
        if(_bg.dimensions.y != newSize)
        {
            float width = _bg.dimensions.x;
            _bg.dimensions = new Vector2(width, newSize);

            // E.g. newSize 600 with the scroll area at y -60: TOP_BUFFER 60, list height 600 - 60
            // - 20 = 520, centered 260 below the top; width 400, x -80 and z -100 are fixed.
            Vector3 newListSize = new Vector3(400.0f, newSize - TOP_BUFFER - BOTTOM_BUFFER, 1.0f);
            Vector3 newListCenter = new Vector3(-80.0f, -0.5f * newListSize.y, -100.0f);
            Bounds newListBounds = new Bounds(newListCenter, newListSize);

            _listCollider.center = newListCenter;
            _listCollider.size = newListSize;

            _bottomMask.transform.localPosition = new Vector3(0.0f, -newSize + BOTTOM_BUFFER + TOP_BUFFER, 0.0f);

            //resize scroll
            float visibleLength = newSize - TOP_BUFFER - BOTTOM_BUFFER;
            _scrollArea.VisibleAreaLength = visibleLength;
            float contentLength = _scrollArea.ContentLength;

            // Same padding as OnDataLoaded; _refreshPercent and _valueToRefresh keep their old
            // values here.
            if(_scrollArea.VisibleAreaLength > contentLength)
            {
                contentLength = _scrollArea.VisibleAreaLength + _dragHeight;
                _scrollBar.Hide();
            }
            else
            {
                _scrollBar.Show();
            }

            _scrollArea.ContentLength = contentLength;
            _scrollBar.UpdateSize();
        }
    }
}
