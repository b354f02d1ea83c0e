/*
 * Fills a store tile from its purchase package data and passes purchases on. Commit must run after
 * _iap is set. It writes the title as count, newline, type plus "s" (so 500 coins reads
 * "500\nCoins") and the discount text. It then chooses the coin or gem sprite and scale; any other
 * type keeps its sprite at scale 1. The buy button hands this package to the store.
 */
using UnityEngine;

public class CoinPackage : MonoBehaviour
{
    public IAPPackageData _iap;
    public tk2dTextMesh _textTitle;
    public tk2dTextMesh _textDiscount;
    public tk2dSprite _icon;

    public void Commit()
    {
        _textTitle.text = _iap._productCount.ToString() + "\n" + _iap._productType.ToString() + "s";
        _textTitle.Commit();

        _textDiscount.text = _iap._discountPercentage.ToString() + "% Free";
        _textDiscount.Commit();

        float scaleFactor = 1f;
        if(_iap._productType == CoinStore.ProductType.Coin)
        {
            _icon.SetSprite("coinsRemaining_UI");
            scaleFactor = 1.2f;
        }
        else if(_iap._productType == CoinStore.ProductType.Gem)
        {
            _icon.SetSprite("gem");
            scaleFactor = 1.8f;
        }

        _icon.scale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
    }

    void BuyButtonClicked()
    {
        CoinStore.instance.BuyCoinPack(this);
    }
}
