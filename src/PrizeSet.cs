using UnityEngine;

[System.Serializable]
public class PrizeSet : MonoBehaviour 
{
    /// <summary>
    /// Ties to the prize data in the prize collection manager.
    /// </summary>
    public int _prizeId; //tied to the prize data in prize collection manager
    public UpgradeType _upgrade; // tied to the upgrade that was created for this prize
    public string _name;
    /// <summary>
    /// Prefab used to create the display copies of this prize.
    /// </summary>
    public Prize _prefab; // prefab to instantiate this prize
    public Color[] _colors = new Color[4];
}
