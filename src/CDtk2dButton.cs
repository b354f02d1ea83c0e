/*
 * Switches a tk2d button between enabled and disabled looks by swapping the sprite and text
 * colour. Disabling leaves the tk2dUIItem enabled but turns off its BoxCollider, so the button
 * stops registering hits.
 */
using UnityEngine;

public class CDtk2dButton : MonoBehaviour {
	
	public tk2dSlicedSprite _sprite;
	public tk2dTextMesh _text;
	public tk2dUIItem _ui;
	
	public string _enabledButtonName;
	public string _disabledButtonName;
	public Color _enabledTextColor;
	public Color _disabledTextColor;
	public void SetEnabled(){
		_sprite.SetSprite(_enabledButtonName);
		_text.color = _enabledTextColor;
        _ui.enabled = true;
		_ui.GetComponent<BoxCollider>().enabled = true;
		_text.Commit();
	}

	public void SetDisabled(){
		_sprite.SetSprite(_disabledButtonName);
        _text.color = _disabledTextColor;
        _ui.enabled = true;
		_ui.GetComponent<BoxCollider>().enabled = false;
		_text.Commit();
	}
}
