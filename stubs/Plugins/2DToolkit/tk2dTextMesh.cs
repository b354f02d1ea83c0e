// Replacement for 2D Toolkit's text mesh: holds text, colors and anchor; Commit builds nothing.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField] string _text = "";
	[SerializeField] Color _color = Color.white;
	[SerializeField] Color _color2 = Color.white;
	[SerializeField] TextAnchor _anchor = TextAnchor.LowerLeft;

	public string text
	{
		get { return _text; }
		set { _text = value; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Color color2
	{
		get { return _color2; }
		set { _color2 = value; }
	}

	public TextAnchor anchor
	{
		get { return _anchor; }
		set { _anchor = value; }
	}

	public void Commit()
	{
	}
}
