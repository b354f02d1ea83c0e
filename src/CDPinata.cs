/*
 * Runs a hanging pinata that drops in when activated, swings on a pivot, pays out coins on each
 * tap and splits into two falling halves after enough taps, then slides back up when its time runs
 * out or it breaks. The static activatePinata and DeactivatePinata act on the instance stored in
 * Awake, so they depend on that Awake having run. Touches on either collider arrive through
 * ITouchable3d. Update counts down the lifetime, drives the swing and spin, and starts the exit.
 * runInPinata and runOutPinata move the handle and share _movingDir and _hangingPosition.
 */
using UnityEngine;
using System.Collections;

public class CDPinata : MonoBehaviour, IPausable, ITouchable3d{
    public Collider _collider1;
    public Collider _collider2;
    public GameObject _pinataHandle;
    public GameObject _pinataObject;
    /// <summary>
    /// Maps drop-in progress (0..1) to the fraction of _hangingDepth the handle has descended.
    /// </summary>
    public AnimationCurve _runInCurve;
    public Transform _pivot;
    public float _hangingDepth;
    public float _coinVelocity = 16;
    /// <summary>
    /// Progress per second for both drop and rise; with 1 the handle takes one second to travel
    /// between 0 and 1.
    /// </summary>
    public float _fallTime = 1;

    private UpgradePinata _upgrade;
    /// <summary>
    /// Counted per visit; runInPinata resets it, and reaching the upgrade's _tapsToBreak breaks the
    /// pinata.
    /// </summary>
    private int _tapsTaken;
    private bool _isBroken;
    /// <summary>
    /// 1 while dropping in or hanging, -1 while rising out, 0 when idle.
    /// </summary>
    private int _movingDir;
    /// <summary>
    /// Seconds left before the pinata leaves; each activation adds the upgrade's lifetime to it.
    /// </summary>
    private float _lifeTime;
    private float _velRotY;
    private float _velRotZ;
    private Vector3 _startPos1;
    private Vector3 _startPos2;
    /// <summary>
    /// Handle progress from 0 (top, hidden) to 1 (fully down).
    /// </summary>
    private float _hangingPosition;
    private bool _isActive;
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one the static methods and the collider
    /// code use.
    /// </summary>
    private static CDPinata _currentPinata;

	/// <summary>
	/// Both colliders register this object, so one tap can report twice; this flag lets only the
	/// first report count until Update clears it.
	/// </summary>
	private bool _gotTouchDuringFrame;

	/// <summary>
	/// Disabling the behaviour stops Update, so the swing, spin and lifetime countdown freeze;
	/// coroutines keep running because disabling a behaviour does not stop them.
	/// </summary>
	void IPausable.Pause(){
		enabled = false;
	}
	
	void IPausable.UnPause(){
		enabled = true;
	}

    void ITouchable3d.TouchStart(RaycastHit hit) {
		if(_gotTouchDuringFrame) return;
		_gotTouchDuringFrame = true;
        if (!_isBroken) {
            // Keeps only the direction of the swing and sets its speed to 1 degree per frame, e.g.
            // -0.3 becomes -1; a still pinata swings positive.
            if (Mathf.Abs(_velRotZ) > 0) {
                _velRotZ =  _velRotZ / Mathf.Abs(_velRotZ);
            } else {
                _velRotZ = 1;
            }
			// differentiates from the idle motion
			_velRotY = 0.75f;
			
            _tapsTaken += 1;
			if (_tapsTaken >= _upgrade._tapsToBreak) {
                AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.pinata_explode, 0, 0);
                
                Coin coin;
                // Each coin slot i reads _coinChance4slots[i], so that array needs at least
                // _coinsOnBreak entries; a roll at or below the chance gives a random bonus coin
                // instead of a normal one.
                for (int i = 0; i < _upgrade._coinsOnBreak; ++i) {
                    if (Random.value <= _upgrade._coinChance4slots[i])
                    {
                        coin = CoinDataManager.instance.SpawnBonusCoinRandom(CoinType.Normal);
                    }
                    else
                    {
					    coin = CoinDataManager.instance.Create(CoinType.Normal, true);
                    }
					// Coins are spaced 0.01 apart on x; the coroutine runs on the game scene so it
					// continues after this pinata is deactivated, which would stop its own
					// coroutines.
					CDGameScene.instance.StartCoroutine(coroutineSpawnFromPinata(coin, i*0.01f));
				}
                
				if (Random.value <= _upgrade._prizeChance) {
					coin = PrizeCollectionManager.instance.SpawnPrizeItem();
					// An offset of -0.01 puts the prize just left of the first coin.
					CDGameScene.instance.StartCoroutine(coroutineSpawnFromPinata(coin, -0.01f));
				}

				// With _isBroken set, the next Update sees the pinata as finished and starts
				// runOutPinata.
				_isBroken = true;
				_currentPinata._collider1.rigidbody.useGravity = true;
				_currentPinata._collider2.rigidbody.useGravity = true;

				// The halves fly apart along the pivot's forward axis at 5 and upward at 15, then
				// fall under gravity.
				_currentPinata._collider1.rigidbody.velocity = -_currentPinata._collider2.transform.forward*5 + _currentPinata._collider2.transform.up*15;
				_currentPinata._collider2.rigidbody.velocity = _currentPinata._collider2.transform.forward*5 + _currentPinata._collider2.transform.up*15;
				_currentPinata._collider1.rigidbody.angularVelocity = Random.insideUnitSphere*5;
				_currentPinata._collider2.rigidbody.angularVelocity = Random.insideUnitSphere*5;
				// Moving the halves to the scene root frees them from the swinging pivot;
				// activatePinata parents them back.
				_currentPinata._collider1.transform.parent = transform.root;
				_currentPinata._collider2.transform.parent = transform.root;
				ParticleEffectManager.EffectAt(_pinataObject.transform.position, ParticleEffectManager.EffectType.CONFETTI);
			} else {
                AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.pinata_hit, 0, 0);
                Coin coin;
                // A hit that does not break pays _coinsPerTap normal coins.
                for (int i = 0; i < _upgrade._coinsPerTap; ++i) {
					 coin = CoinDataManager.instance.Create(CoinType.Normal, true);
						CDGameScene.instance.StartCoroutine(coroutineSpawnFromPinata(coin, i*0.01f));
					}
			}

		}
    }
	void ITouchable3d.TouchContinue(RaycastHit hit) {
    }
	void ITouchable3d.TouchEnd(RaycastHit hit, bool stillTouching) {
    }
	void ITouchable3d.TouchMoveInside(RaycastHit hit) {
	}

	public static void activatePinata() {
		// Does nothing until an instance has run Awake.
		if(null != _currentPinata) {
			// A broken pinata starts its drop again from the top.
			if(_currentPinata._isBroken) {
				_currentPinata._hangingPosition = 0;
				_currentPinata._movingDir = 0;
				_currentPinata._isBroken = false;
			}
            _currentPinata._isActive = true;
            _currentPinata.gameObject.SetActive(true);
			_currentPinata._pinataObject.SetActive(true);
			// Undoes the break: the halves go back under the pinata at their Awake positions with
			// motion and gravity cleared.
			_currentPinata._collider1.transform.parent = _currentPinata._pinataObject.transform;
			_currentPinata._collider2.transform.parent = _currentPinata._pinataObject.transform;

			_currentPinata._collider1.transform.localPosition = _currentPinata._startPos1;
			_currentPinata._collider2.transform.localPosition = _currentPinata._startPos2;
			_currentPinata._collider1.transform.localEulerAngles = Vector3.zero;
			_currentPinata._collider2.transform.localEulerAngles =  Vector3.zero;
			_currentPinata._collider1.rigidbody.velocity = Vector3.zero;
			_currentPinata._collider2.rigidbody.velocity = Vector3.zero;
			_currentPinata._collider1.rigidbody.angularVelocity = Vector3.zero;
			_currentPinata._collider2.rigidbody.angularVelocity = Vector3.zero;
			_currentPinata._collider1.rigidbody.useGravity = false;
			_currentPinata._collider2.rigidbody.useGravity = false;
			
            // Reads the upgrade on each activation, so upgrade changes take effect at the next
            // visit.
            _currentPinata._upgrade = (UpgradePinata) UpgradeSystem.instance._upgrades[UpgradeType.PinataUpgrade].GetUpgradePower();
			// Adds rather than replaces, so activating while the pinata hangs extends its stay.
			_currentPinata._lifeTime += _currentPinata._upgrade._lifeTime;
			_currentPinata._velRotZ = 0.5f;
			_currentPinata._velRotY = 0.25f;
			
			// Avoids a second drop-in when one is already running; if the pinata is rising out,
			// this start also ends runOutPinata's loop, since _lifeTime is now above 0.
			if (_currentPinata._movingDir != 1) {
				_currentPinata.StartCoroutine(_currentPinata.runInPinata());
			}

		}
	}
	
    private IEnumerator runInPinata() {
        _movingDir = 1;
        _isBroken = false;
		_tapsTaken = 0;
        AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.pinata_down, 0, 0);
		
		// _hangingPosition is capped at 1, so once fully down the loop keeps going until _lifeTime
		// runs out, keeping _movingDir at 1 while hanging.
		while (_hangingPosition <= 1 &&_lifeTime > 0) {
			yield return 0;
			_currentPinata._pinataHandle.transform.localPosition = new Vector3(0, -_hangingDepth * _runInCurve.Evaluate(_hangingPosition), 0);
			// Example: with _fallTime 1 and 0.02 s frames, the drop takes 50 frames.
			_hangingPosition = Mathf.Min(_hangingPosition + Time.deltaTime * _fallTime, 1);
		}
		
	 	_movingDir = 0;
        yield break;
    }
    
    /// <summary>
    /// Exit sequence. The pinata slides up frame by frame until it is back at the top, and is then
    /// hidden; an activation on the way up takes over instead.
    /// </summary>
    private IEnumerator runOutPinata(){
		_movingDir = -1;
		_lifeTime = 0;
        AudioPlayer.instance.PlayRandomSound(1, AudioPlayer.SoundType.pinata_up, 0, 0);
		// _lifeTime was just set to 0, so the steps run until the top unless an activation adds time.
		while (_hangingPosition > 0 && _lifeTime <= 0) {
			// The rise is linear in _hangingPosition and does not use _runInCurve.
			_currentPinata._pinataHandle.transform.localPosition = new Vector3(0, -_hangingDepth * _hangingPosition, 0);
			_hangingPosition -= Time.deltaTime * _fallTime;
			yield return 0;
		}
		// An activation on the way up has started runInPinata, which now moves the pinata.
		if (_isActive) yield break;
		_movingDir = 0;
		_pinataObject.SetActive(false);
        _currentPinata.gameObject.SetActive(false);
		
        yield break;
    }

	public static void DeactivatePinata() {
		// Puts the handle at the top and stops any drop or rise in progress; Awake calls this so
		// the pinata starts hidden.
		_currentPinata._pinataHandle.transform.localPosition = Vector3.zero;
        _currentPinata.gameObject.SetActive(false);
		_currentPinata._pinataObject.SetActive(false);
		_currentPinata._movingDir = 0;
		_currentPinata._lifeTime = 0;
		_currentPinata.StopAllCoroutines();
	}

    void Awake () {
        PauseManager.m_instance.AddObject(this);
        _currentPinata = this;
        // Parenting the handle under the pivot lets the pivot's z rotation swing the whole pinata.
        _pinataHandle.transform.parent = _pivot;
        TouchManager3d.instance.RegisterTouchable(this, _collider1);
        TouchManager3d.instance.RegisterTouchable(this, _collider2);
        _startPos1 = _collider1.gameObject.transform.localPosition;
        _startPos2 = _collider2.gameObject.transform.localPosition;
		DeactivatePinata();
	}
	
	private IEnumerator coroutineSpawnFromPinata(Coin coin, float offset) {
		// Launches mostly straight up at _coinVelocity, e.g. 16 upward with up to ±1.6 sideways.
		coin._rb.velocity = new Vector3(Random.Range(-0.1f, 0.1f), 1, Random.Range(-0.1f, 0.1f)) * _coinVelocity;
		coin._rb.angularVelocity = Random.insideUnitSphere;   
		coin._rb.transform.position = _pinataObject.transform.position + Vector3.right * offset;
		coin.gameObject.SetActive(true);
		coin.SetCollidersEnabled(true);
		
		// scale up from zero
		Vector3 originalScale = coin._startScale;
		float scaleTime = 0.33f;
        // Starts just above zero and grows to the coin's start scale over 0.33 s; the last line
        // sets the exact scale, since the loop stops on a fraction near but not equal to 1.
        float i = 0.0001f;
        while (i < 1) {
			coin.transform.localScale = originalScale * i;
			yield return 0;
			i += Time.deltaTime/scaleTime;
		}
		coin.transform.localScale = originalScale;
	}
    
	void Update () {
		// The countdown pauses while rising out, and _isActive makes sure the exit is started only
		// once.
		if (_movingDir != -1) {
			if (!(_lifeTime > 0 && !_isBroken) && _isActive) {
                _isActive = false;
                StartCoroutine(runOutPinata())  ;
            } else {
				_lifeTime -= Time.deltaTime;
			}
        }
		
		Vector3 euler = _pivot.eulerAngles; 		
		// Maps z into -180..180 so the restoring push points back toward upright.
		if (euler.z > 180)
			euler.z -= 360;
		
		if (euler.z != 0) {
			// Equals -z * 0.1 * deltaTime, a spring toward zero: at z = 20 the speed falls by 2
			// per second, and the 0.99 factor damps it each frame.
			_velRotZ += -euler.z / Mathf.Abs(euler.z) * Time.deltaTime * Mathf.Abs(euler.z) * 0.1f;
			_velRotZ *= 0.99f;
		}
		
		// idle motion
		euler.z += _velRotZ;
        _pivot.eulerAngles = euler;
		
		
		_velRotY *= 0.99f;
		// _velRotY is in turns per second: 0.75 after a tap spins 270 degrees per second, decaying
		// by 1% per frame.
		_pinataObject.transform.localEulerAngles += new Vector3(0, _velRotY * 360, 0) * Time.deltaTime;
		
		
		
		_gotTouchDuringFrame = false;
	}
}
