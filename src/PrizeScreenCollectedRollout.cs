using UnityEngine;

public static class PrizeScreenCollectedRollout
{
	public static void ShowPrizeScreenCollectedRollout(int prizeSetId, int prizeId)
	{
		PrizeSet prizeSet = PrizeCollectionManager.instance._prizeSets.Find(set => set._prizeId == prizeSetId);

		CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.PRIZECOLLECTED);
		// Names the set and which of its prizes was collected, in that prize's colour, e.g.
		// "Gnomes 2/4".
		CSpritePopups.SpawnTextPopupShootingUp(CDGameScene.instance._extraCoinMessageSpawnPos.position,
			prizeSet._name + " " + (prizeId + 1) + "/" + PrizeCollectionManager.NUM_PRIZES_IN_SET, prizeSet._colors[prizeId]);
	}
}
