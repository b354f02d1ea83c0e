using UnityEngine;

public class CDFriendScore : MonoBehaviour
{
	public tk2dSpriteFromTexture _icon;
	public tk2dTextMesh _score;

	public void SetScoreValue(int score)
	{
		// A score of -1 means the friend has not played this round yet.
		_score.text = score < 0 ? "?" : score.ToString("N0");
		_score.Commit();
	}
}
