/*
 * Fills one player panel: starts loading the photo, then sets the score and a name shortened to 10
 * characters.
 */
using UnityEngine;

public class ChallengePlayerStats : MonoBehaviour
{
	public tk2dSpriteFromTexture _playerIcon;
	public tk2dTextMesh _playerName;
	public tk2dTextMesh _playerScore;

	public void SetData(string playerName, string playerLastName, string score, string photoURL)
	{
		// Requested before the null checks, so the photo loads even when the text meshes are
		// unassigned.
		CDServer.instance.LoadProfilePic(photoURL, _playerIcon, null, 100, 100);

		// Without both text meshes nothing more is set; a null score keeps the old score text.
		if(_playerName == null || _playerScore == null)
			return;

		if(score != null)
		{
			_playerScore.text = score;
			_playerScore.Commit();
		}

		if(playerName == null)
			return;

		if(!string.IsNullOrEmpty(playerLastName))
		{
			// For "Maria" and "Lopez" the length is 11, so the panel shows "Maria L".
			if(playerName.Length + playerLastName.Length +1 <= 10 )
			{
				_playerName.text = playerName + " " + playerLastName;
			}
			else
			{
				_playerName.text = playerName + " " + playerLastName[0];
			}
		}
		else
		{
			_playerName.text = playerName;
		}

		_playerName.Commit();
	}
}
