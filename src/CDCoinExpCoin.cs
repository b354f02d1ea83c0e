/*
 * An experience coin that picks a tier (5, 15 or 30 XP) on Awake by weighted random draw from the
 * ExpBoost upgrade's three chances. SetData then applies the tier's material and value. Materials
 * are loaded lazily, once per tier, into a static cache shared by all instances. The tier can be
 * saved and restored as a float through getExtraValues and setExtraValues.
 */
using UnityEngine;

public class CDCoinExpCoin : Coin
{
    public enum ExpType
    {
        plus_5 = 0,
        plus_15,
        plus_30,
        Count
    }
    public ExpType _expType;

    private float _exp;

    /// <summary>
    /// Shared cache indexed by ExpType and sized by Count. An entry that is still null is loaded
    /// again on the next request.
    /// </summary>
    private static Material[] _materialList;

    private Material getMaterial(ExpType type)
    {
        if (_materialList == null )
            _materialList = new Material[(int)ExpType.Count];

        if( null == _materialList[ (int)type ] ){
            // The `as` cast leaves the entry null if the loaded resource is not a Material.
            _materialList[ (int)type ] = Resources.Load("Prefabs/Coins/ExpCoin_" + type.ToString()) as Material;
        }

        return _materialList[ (int)type ];
    }

    public override void Awake() {
        base.Awake();

        UpgradeExpBoost up = (UpgradeExpBoost)UpgradeSystem.instance._upgrades[UpgradeType.ExpBoost].GetUpgradePower();

        float[] chances = new float[] { up._percentChance5xp, up._percentChance15xp, up._percentChance30xp };
        float total = 0;
        for( int i = 0; i < chances.Length; i++ ) {
            total += chances[i];
        }

        // Weighted pick. For example, weights 50, 30 and 20 give ranges of 0 to 50, 50 to 80 and
        // 80 to 100, the last range taking the random value's inclusive top as well. If every
        // weight is zero, result stays 3 (Count), SetData matches no case, and _exp stays 0.
        float rand = Random.value*total;
        float sum = 0;
        int result = chances.Length;
        for( int i = 0; i < chances.Length; i++ ) {
            sum += chances[i];
            if( sum > rand || ( total > 0 && sum >= total ) ) {
                result = i;
                break;
            }
        }

        SetData( (ExpType)result );
    }

    public void SetData(ExpType expType)
    {
        // A value outside the three tiers, such as Count, matches no case and changes nothing.
        switch (expType)
        {
            case ExpType.plus_5:
                renderer.material = getMaterial(ExpType.plus_5);
                _expType = ExpType.plus_5;
                _exp = 5;
            break;
            case ExpType.plus_15:
                renderer.material = getMaterial(ExpType.plus_15);
                _expType = ExpType.plus_15;
                _exp = 15;
            break;
            case ExpType.plus_30:
                renderer.material = getMaterial(ExpType.plus_30);
                _expType = ExpType.plus_30;
                _exp = 30;
            break;
        }
    }

	public override float getExp () {
		return _exp;
	}

    /// <summary>
    /// Stores the tier as its enum number (0, 1 or 2), which setExtraValues turns back into a tier
    /// through SetData.
    /// </summary>
    public override float getExtraValues() { return (float)_expType; }
    public override void setExtraValues(float values) { SetData((ExpType)(int)values); }
}
