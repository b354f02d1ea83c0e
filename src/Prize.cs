/*
 * A Coin that belongs to a prize set and carries an index into that set's colors. It adds itself
 * to the prize inventory when collected and gives no experience. It can be switched off for
 * pooling, held without physics for display, or re-enabled on the board.
 */
using UnityEngine;

public class Prize : Coin 
{
    public PrizeSet _set;
    public int _id;
    
    public override void OnCollect()
    {
        base.OnCollect();
        PrizeCollectionManager.instance.AddPrizeToInventory(this);
    }

    public void SetData( PrizeSet prizeSet, int id)
    {
        _set = prizeSet;
        _id = id;
        SetColor( _set._colors[_id] );
    }

    public void SetColor(Color c)
    {
        renderer.material.SetColor("_Tint", c);
    }

    public void Disable()
    {
        // This is the pooled state, which PrizeCollectionManager gives every queued prize.
        _go.SetActive(false);
        this.enabled = false;
        _caught = true;
        _rb.useGravity = false;
        _rb.Sleep();
    }

    public void DisablePhysics()
    {
        _rb.Sleep();
        _rb.useGravity = false;
        _rb.isKinematic = true;
        _inOverlay = true;
    }

    public void Enable()
    {
        // Enable resets velocities and the caught and collected flags, so a pooled prize comes
        // back with no leftover motion.
        _rb.isKinematic = false;
        _rb.angularVelocity = Vector3.zero;
        _rb.velocity = Vector3.zero;
        _rb.useGravity = true;
        _inOverlay = false;
        _go.SetActive(true);
        this.enabled = true;
        _caught = false;
        _collected = false;
        _rb.WakeUp();
    }

    public override float getExtraValues()
    {
        // For example, prize set id 3 with index 2 gives 3 + 200 + 0.5 = 203.5.
        return _set._prizeId + (_id * 100) + 0.5f;
    }

	public override float getExp()
	{
		return 0; //gives no XP
	}
}
