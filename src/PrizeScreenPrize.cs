/*
 * Shows one prize set as a collapsible card on the prize screen. The card holds display copies of
 * the prizes in their slots, the owned counts, the upgrade level bars, and buttons to complete the
 * set or to buy the upgrade with gems. SetPrizeSet must run before the card is enabled, and
 * OnEnable then refreshes the counts and the upgrade data. Expand animates the card height, the
 * arrows and the expandable section, and lays out the sibling cards each frame through the parent
 * PrizeScreen while keeping its scroll value. _expanding keeps expand animations from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrizeScreenPrize : MonoBehaviour 
{
    public const float _openHeight = 228f;
    public const float _closedHeight = 150f;
    public const float _heightDiff = _openHeight - _closedHeight;

    /// <summary>
    /// Length of the expand or collapse animation, in seconds.
    /// </summary>
    public const float _expandTime = 0.25f;

    public float _UpgradeBarHeight = 12f;

    public tk2dSlicedSprite _bg;
    public Transform _buttonExpand;
    private BoxCollider _buttonExpandCollider;
    public tk2dSprite _arrowOpened;
    public tk2dSprite _arrowClosed;
    public Transform _expBox;
    public Transform _prizeModels;

    public GameObject[] _greyBars;
    public GameObject[] _yellowBars;

    public Transform[] _slotPositions;
    public tk2dTextMesh[] _prizeCounts;
    public tk2dTextMesh _prizeName;
    public tk2dTextMesh _prizeDescription;
    public tk2dTextMesh _prizeTitle;

    public tk2dTextMesh _gemCost;
    public CDtk2dButton _buttonComplete;
    public CDtk2dButton _buttonBuy;

    public bool _completeable;
    public bool _expanded;
    public bool _expanding;

    public float _myHeight;
    public float _descriptionTextHeight;

    public PrizeScreen _parent;
    public PrizeSet _prizeSet;

    public Transform _visibleOnExpandHandle;

    private Prize[] _prizeList;
    

    public tk2dTextMesh[] _questionMarks;

    private void Awake()
    {
        // The card starts marked as expanded, so the first Expand call toggles it to collapsed.
        _expanded = true;
        _expanding = false;
        _buttonExpandCollider = _buttonExpand.GetComponent<BoxCollider>();
    }

    public void SetPrizeSet(PrizeSet prizeSet)
    {
        _prizeSet = prizeSet;
        _prizeList = new Prize[PrizeCollectionManager.NUM_PRIZES_IN_SET];

        int layer = LayerMask.NameToLayer("UiPrizes");

        // One display copy of the set's prefab is made for each slot, so _slotPositions,
        // _prizeCounts and _questionMarks must each hold at least NUM_PRIZES_IN_SET entries.
        for (int i = 0; i < PrizeCollectionManager.NUM_PRIZES_IN_SET; i++)
        {
            // An empty holder for each slot is created under _prizeModels, but the prize itself is
            // parented to the slot transform, not to this holder.
            GameObject obj = new GameObject("prize " + i);
            obj.transform.parent = _prizeModels;

            Prize prize = GameObject.Instantiate(_prizeSet._prefab) as Prize;
            prize.isManaged = true;
            // The rigidbody and colliders are destroyed so the copy is only for display and takes
            // no part in physics.
            GameObject.Destroy(prize._rb);
            foreach (Collider col in prize._colliders)
            {
                GameObject.Destroy(col);
            }

            prize.transform.parent = _slotPositions[i];
            prize._go.layer = layer;
            // Each copy sits 50 units toward the camera from its slot and is scaled up three
            // times.
            prize.transform.localPosition = new Vector3(0, 8, -50);
            prize.transform.localScale = new Vector3(3,3,3);



            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = prizeSet._prefab._t.localRotation;
            prize.SetData(prizeSet, i);

            HelperMethods.ChangeLayer(prize._go, LayerMask.NameToLayer("UiPrizes"));

            _prizeList[i] = prize;
        }

        _prizeName.text = prizeSet._name;
        _prizeName.Commit();
    }

    void OnEnable()
    {
        if (_prizeSet == null)
            return;
        RefreshData();    
    }

    private void RefreshData()
    {
        // This order is needed because SetUpgradeData reads _completeable to decide whether the
        // complete button is enabled.
        _completeable = SetPrizeCounts();
        SetUpgradeData();
    }

    void ButtonBuyClicked()
    {
        Upgrade upgrade = UpgradeSystem.instance._upgrades[_prizeSet._upgrade];
        int gemCost = upgrade.GetPremiumCoinCost();

        // The gem bank is passed the negated cost. If it returns true, the upgrade is applied and
        // the card refreshed. Otherwise the gem store opens.
        if(CDCoinBank.gems.balanceCoinCountIfNoOverdraft(-gemCost))
        {
            UpgradeSystem.instance.DoUpgradeForType(_prizeSet._upgrade);
            SetUpgradeData();
        }
        else
        {
            MainUi.instance.ButtonGemStoreClicked();
        }
    }

    void SetUpgradeData()
    {
        Upgrade upgrade = UpgradeSystem.instance._upgrades[_prizeSet._upgrade];
    
        _prizeDescription.text = upgrade.GetDescription();
        _prizeDescription.Commit();
        // The rendered height of the description is stored so Expand can grow the open card to fit
        // it.
        _descriptionTextHeight = _prizeDescription.GetComponent<MeshFilter>().sharedMesh.bounds.size.y;

        int level = upgrade._currentLevel;
        for(int i = 0; i < _yellowBars.Length; i++)
        {
            // Bar i is yellow when the level is greater than i. At level 2 with five bars, bars 0
            // and 1 are yellow and bars 2 to 4 are grey.
            if(level > i)
            {
                _yellowBars[i].SetActive(true);
                _greyBars[i].SetActive(false);
            }
            else
            {
                _yellowBars[i].SetActive(false);
                _greyBars[i].SetActive(true);
            }
        }

        // Completing is offered only when every prize is owned and the upgrade is below its max
        // level. Buying needs only the level check.
        if(_completeable && level < upgrade._maxLevel)
        {
            _buttonComplete.SetEnabled();
        }
        else
        {
            _buttonComplete.SetDisabled();
        }

        _gemCost.text = upgrade.GetPremiumCoinCost().ToString();
        _gemCost.Commit();
        if(level < upgrade._maxLevel)
        {
            _buttonBuy.SetEnabled();
        }
        else
        {
            _buttonBuy.SetDisabled();
        }
    }

    /// <summary>
    /// Returns false when any count is zero or negative. It loops over the returned counts, so that
    /// array must not be longer than the slot arrays.
    /// </summary>
    bool SetPrizeCounts()
    {
        bool completable = true;
        int[] counts = PrizeCollectionManager.instance.GetPrizeCountsByPrizeSetID(_prizeSet._prizeId);
        

        for(int i = 0; i < counts.Length; i++)
        {
            // A missing prize hides its model, shows a question mark and draws its count in white.
            // An owned prize shows the model and draws its count in yellow.
            if(counts[i] <= 0)
            {
                completable = false;
                _prizeList[i].gameObject.SetActive(false);
                _questionMarks[i].gameObject.SetActive(true);
                _prizeCounts[i].color = Color.white;
                _prizeCounts[i].color2 = Color.white;
                _prizeCounts[i].Commit();
            }
            else
            {
                _prizeList[i].gameObject.SetActive(true);
                _questionMarks[i].gameObject.SetActive(false);
                _prizeCounts[i].color = Color.yellow;
                _prizeCounts[i].color2 = Color.yellow;
                _prizeCounts[i].Commit();
            }
            _prizeCounts[i].text = string.Format("x{0}", counts[i]);
            _prizeCounts[i].Commit();
        }

        return completable;

    }

    void ButtonCompleteClicked()
    {
        if(!_completeable)
            return;

        // The set is completed only when the collection manager accepts it. The card then
        // upgrades, refreshes, opens if it was collapsed and plays the sparkle.
        if(PrizeCollectionManager.instance.CompletePrizeSet(_prizeSet._prizeId, _prizeSet._upgrade))
        {
            UpgradeSystem.instance.DoUpgradeForType(_prizeSet._upgrade);
            SetPrizeCounts();
            RefreshData();
            if(!_expanded)
            {
                ButtonExpandClicked();
            }

            StartCoroutine(OnCompleteCor());
            
        }
    }

    IEnumerator OnCompleteCor()
    {
        ParticleSystem sparcle = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/particles/Prize Box Particle"))).GetComponent<ParticleSystem>();
        // The sparkle is centred between slots 1 and 2 and moved 100 units toward the camera, and
        // it takes the prize layer so the UI camera shows it.
        sparcle.transform.position = ((_slotPositions[1].position + _slotPositions[2].position) * 0.5f) - Vector3.forward * 100;
        sparcle.gameObject.layer = _prizeList[0]._go.layer;
        // Waiting for the duration plus the start lifetime lets the last emitted particles fade
        // before the object is destroyed.
        yield return new WaitForSeconds(sparcle.duration + sparcle.startLifetime);
        GameObject.Destroy(sparcle.gameObject);
        yield break;
    }

    void ButtonExpandClicked()
    {
        if(_expanding)
            return;

        StartCoroutine(Expand(false));

    }

    /// <summary>
    /// _expanded is flipped first, so during the animation it holds the target state. When
    /// immediate is true the final values are applied at once, and reposition only affects that
    /// path.
    /// </summary>
    public IEnumerator Expand(bool immediate, bool reposition = true)
    {
        _expanding = true;
        _expanded = !_expanded;

        Color openedColorFrom = _arrowOpened.color;
        Color closedColorFrom = _arrowClosed.color;

        Vector3 buttonExpandPositionFrom = _buttonExpand.localPosition;
        
        Vector3 visibleOnOpenSizeFrom = _expBox.localScale;
        Vector3 expBoxPositionFrom = _expBox.localPosition;

        float bgSizeFrom = _bg.dimensions.y;
        Vector2 bgSize = _bg.dimensions;

        Color openedColor;
        Color closedColor;
        Vector3 visibleOnOpenSize;

        if(_expanded)
        {
            _myHeight = _openHeight;
            // The open height grows with the description. A description 30 units tall gives 228 +
            // 30 - 8 = 250.
            _myHeight += _descriptionTextHeight - 8;
            openedColor = new Color(1,1,1,1);
            closedColor = new Color(1,1,1,0);
            visibleOnOpenSize = new Vector3(1,1,1);
        }
        else
        {
            _myHeight = _closedHeight;
            openedColor= new Color(1,1,1,0);
            closedColor = new Color(1,1,1,1);
            visibleOnOpenSize = new Vector3(1,0,1);
        }

        Vector3 buttonExpandPosition = buttonExpandPositionFrom;
        // The expand button sits 3 units above the bottom edge, so a closed card puts it at -147.
        buttonExpandPosition.y = -_myHeight + 3f;

        Vector3 expBoxPosition = expBoxPositionFrom;
        expBoxPosition.y = _UpgradeBarHeight;

        // The scroll value is captured once and restored after each layout pass, so resizing this
        // card does not move the list.
        float scrollPosition = _parent._scrollArea.Value;

        // The button collider covers the full card height. An open card of 228 gets a size of 228
        // and a centre at 108.
        Vector3 buttonColliderSize = _buttonExpandCollider.size;
        buttonColliderSize.y = _myHeight ;
        _buttonExpandCollider.size = buttonColliderSize;

        buttonColliderSize = _buttonExpandCollider.center;
        buttonColliderSize.y = _myHeight * 0.5f - 6;
        _buttonExpandCollider.center = buttonColliderSize;

        if(!immediate)
        {
            float t = 0;
            float time = 0;
            // The loop runs while time is at most 0.25, so on the last frame t can go past 1. The
            // Lerp calls clamp t themselves.
            while(time <= _expandTime)
            {
                time += Time.deltaTime;
                t = time / _expandTime;
                    
                // The height is rounded to whole units on every frame.
                bgSize.y = Mathf.Round(Mathf.Lerp(bgSizeFrom, _myHeight, t));
                _bg.dimensions = bgSize;

                _buttonExpand.localPosition = Vector3.Lerp(buttonExpandPositionFrom, buttonExpandPosition, t);

                if(_expanded)
                {
                    // The expandable section scales vertically from 0 to 1 when opening and from 1
                    // to 0 when closing.
                    _visibleOnExpandHandle.localScale = new Vector3(1f, t, 1f);
                }
                else
                {
                    _visibleOnExpandHandle.localScale = new Vector3(1f, 1f - t, 1f);
                }

                _arrowClosed.color = Color.Lerp(closedColorFrom, closedColor, t);
                _arrowOpened.color = Color.Lerp(openedColorFrom, openedColor, t);

                _parent.PositionChildren();
                _parent._scrollArea.Value = scrollPosition;

                yield return null;
            }
            // The scale comes from the unclamped t inside the loop, so it is snapped to its exact
            // end value here.
            _visibleOnExpandHandle.localScale = visibleOnOpenSize;

        }
        else
        {
            bgSize.y =_myHeight;
            _bg.dimensions = bgSize;
            _buttonExpand.localPosition = buttonExpandPosition;
            _visibleOnExpandHandle.localScale = visibleOnOpenSize;
            _arrowClosed.color = closedColor;
            _arrowOpened.color = openedColor;

            // When reposition is false, the parent layout and the scroll value are left untouched.
            if(reposition)
            {
                _parent.PositionChildren();
                _parent._scrollArea.Value = scrollPosition;
            }
        }

        _expanding = false;
        yield break;
    }
}
