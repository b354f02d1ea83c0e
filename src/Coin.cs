/*
 * The base component for every coin. On Awake it registers with the pause manager and records its
 * start scale and rotation. On Start it hands itself to CoinDataManager unless it is already
 * managed. Static helpers give each CoinType's special ability, pool bounds and display name, and
 * SpecialAbility carries out the effect for a type. Collisions between coins play a clink whose
 * volume follows impact speed.
 */
using UnityEngine;

public class Coin : MonoBehaviour, IPausable
{
    public CoinType _type;
    public GameObject _go;
    public Rigidbody _rb;
    public Transform _t;
    public Collider[] _colliders;
    public bool _caught;
    public bool _collected;
    public Vector3 _startScale;
    public Quaternion _startRotation;
    public int _value;
    public bool _isLoadedFromPattern;

    protected bool _inOverlay;
    protected bool _isManaged;

    public static float _soundCutBelowVelocity = 3f;
    public static float _soundVolume = 1f;

    #region Pausable members
    /// <summary>
    /// Pause and unpause toggle the component only while its GameObject is active.
    /// </summary>
    void IPausable.Pause()
    {
		if (this.gameObject.activeSelf)
        	this.enabled = false;
    }

    void IPausable.UnPause()
    {
		if (this.gameObject.activeSelf)
        this.enabled = true;
    }
    #endregion

    public virtual void OnCollect()
    {
        // Passes onCollect as true, so collecting a giant coin does nothing here; its slam comes
        // from ground contact in CDCoinGiantCoin.
        Coin.SpecialAbility(_type, true);
    }

    /// <summary>
    /// These five types have effects in SpecialAbility. Prize gets a popup there but is not
    /// reported as special.
    /// </summary>
    static public bool HasSpecialAbility(CoinType type)
    {
        bool bSpecial = false;
        switch (type)
        {
            case CoinType.CoinShower:
            case CoinType.GiantCoin:
            case CoinType.CoinWalls:
            case CoinType.CoinPresent:
            case CoinType.PinataCoin:
                bSpecial = true;
            break;
        }

        return bSpecial;
    }

    static public void SpecialAbility(CoinType type, bool onCollect = false)
    {
        switch (type)
        {
            case CoinType.Prize:
                CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.AMAZING, 1.2f, 1f, 0.5f);
            break;
            case CoinType.CoinWalls:
                CDGameScene.instance.setWallEnabled(true);
                CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.COINWALL, 1.2f, 1f, 0.5f);
            break;
            case CoinType.CoinShower:
                // A coin shower spawns 7 normal coins; presents spawn 4 coins through
                // SpawnBonusCoinRandom. Both place the coins with setSpawnPosition.
                for (int i = 0; i < 7; i++)
                {
                    Coin tCoin = CoinDataManager.instance.Create(CoinType.Normal, true);
                    CDGameScene.instance.setSpawnPosition(tCoin, 3f, 2);
                }
                CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.AMAZING, 1.2f, 1f, 0.5f);
            break;
            case CoinType.CoinPresent:
                for (int i = 0; i < 4; i++)
                {
                    Coin tCoin = CoinDataManager.instance.SpawnBonusCoinRandom(CoinType.Normal);
                    CDGameScene.instance.setSpawnPosition(tCoin, 3f, 1);
                }
                CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.BONUS_COIN, 1.2f, 1f, 0.5f);
            break;

            case CoinType.PinataCoin:
                CDPinata.activatePinata();
                CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.PINATA, 1.2f, 1f, 0.5f);
            break;
            case CoinType.GiantCoin:
                if (!onCollect)
                {
                    CoinDataManager.instance.SlamUpCoins();
                    CCSceneManager.StartGlobalCoroutine(CDGameScene.instance.shakeCamera(1f, 0.2f));
                    CSpritePopups.SpawnTextPopupFromCenter("BAM!!", CDGameScene.instance._popupColorGiantCoinDrop, 1.2f, 1f, 0.5f);
                    AudioPlayer.instance.PlayRandomSound(1f, AudioPlayer.SoundType.Giant_Coin_Drop, 0f, 0f);
                }
            break;
        }
    }

    /// <summary>
    /// Pool bounds per type are: normal 20 to 50, prize 3 to 6, every other type 5 to 10.
    /// </summary>
    static public int getMinPoolSize(CoinType type)
    {
        if (type == CoinType.Normal)
            return 20;
        else if (type == CoinType.Prize)
            return 3;
        else
            return 5;
    }

    static public int getMaxPoolSize(CoinType type)
    {
        if (type == CoinType.Normal)
            return 50;
        else if (type == CoinType.Prize)
            return 6;
        else
            return 10;
    }

    static public string GetTypeName(CoinType type)
    {
        switch (type)
        {
            case CoinType.Normal:
            return "Coin";
            case CoinType.SilverCoin:
            return "Silver Coin";
            case CoinType.ExpCoin:
            return "Experience";
            case CoinType.CoinShower:
            return "Coin Shower";
            case CoinType.GiantCoin:
            return "Giant Coin";
            case CoinType.CoinWalls:
            return "Walls";
            case CoinType.CoinPresent:
            return "Presents";
            case CoinType.PinataCoin:
            return "Pinata";
            case CoinType.Prize:
            return "Prize";
        }
        // Types not listed return an empty string.
        return string.Empty;
    }

    public bool inOverlay { get { return _inOverlay;} }
    /// <summary>
    /// Setting goes through the virtual SetIsManaged so subclasses can react, as the giant coin
    /// does.
    /// </summary>
    public bool isManaged { get { return _isManaged; } set { SetIsManaged(value); } }

    #region Virtual methods
    protected virtual void SetIsManaged (bool managed) {
        _isManaged = managed;
    }
    #endregion 

    #region MonoBehaviour methods
    public virtual void Awake() {
        // Registered with its rigidbody. UpdatePauseManagerType re-registers without the rigidbody
        // while the body is kinematic and with it otherwise.
        PauseManager.m_instance.AddObject(this,_rb);
        _startScale = _t.localScale;
        _startRotation = _t.localRotation;
        // Cleared here so that Start hands the coin to CoinDataManager, unless isManaged is set
        // between Awake and Start.
        _isManaged = false;
    }

    public void UpdatePauseManagerType() {
        if(_rb.isKinematic) {
            PauseManager.m_instance.RemoveObject (this);
            PauseManager.m_instance.AddObject (this);
        } else {
            PauseManager.m_instance.RemoveObject (this);
            PauseManager.m_instance.AddObject (this,_rb);
        }
    }

    public virtual void Start () {
        if(!_isManaged) {
            CoinDataManager.instance.ManageCoin (this);
        }
    }

    public void SetCollidersEnabled(bool status)
    {
        // Only box colliders follow status; every other collider is always disabled.
        for (int i = 0; i < _colliders.Length; i++)
        {
            if (_colliders[i].GetType() == typeof(BoxCollider))
                _colliders[i].enabled = status;
            else
                _colliders[i].enabled = false;
        }
    }

    /// <summary>
    /// Normal coins give the upgrade's regular-coin XP, and every other type gives its bonus-coin
    /// XP. CDCoinExpCoin overrides this.
    /// </summary>
    public virtual float getExp () {
        UpgradeExpBoost up = (UpgradeExpBoost)UpgradeSystem.instance._upgrades[UpgradeType.ExpBoost].GetUpgradePower();
        if (_type == CoinType.Normal)
            return up._regularCoinXp;
        return up._bonusCoinXp;
    }

    public virtual float getExtraValues() { return 0; }
    public virtual void setExtraValues(float values) { }

    protected void OnCollisionEnter(Collision collision)
    {
        Coin coin = collision.gameObject.GetComponent<Coin>();
        if( ( coin != null) && ( collision != null ) ){
            // Runs only when the other object is a coin. The squared speed is both the threshold
            // value and the volume: a speed of 1.5 gives 2.25, which is below 3 and stays silent.
            float vel = collision.relativeVelocity.sqrMagnitude;
            if( vel > _soundCutBelowVelocity ) {
                AudioPlayer.instance.PlayRandomSound(  Mathf.Min( vel * _soundVolume, 1f ), AudioPlayer.SoundType.Coin_Clink, 0f, 0f );
            }
        }
    }

    private void OnDestroy() {
        PauseManager.m_instance.RemoveObject(this);
        // The exact type check means only objects whose type is exactly Prize are logged.
        if (this.GetType() == typeof(Prize)) {
            ConsoleLog.instance.AddMessage("destroyed prize: " + this.name);
        }
        
    }

    #endregion
}
