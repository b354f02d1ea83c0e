/*
 * Flashes a message on a button: the overlay dims and brightens, the text fades in, and FadeOut
 * then fades both away. _showing stays true from Show until Complete, the OnComplete at the end of
 * this tween chain.
 */
using UnityEngine;
using Holoville.HOTween;

public class ButtonFeedback : MonoBehaviour {

    public tk2dBaseSprite _overlay;
    public tk2dTextMesh _textMesh;
    private Color buttonFadeInColor = Color.white;
    private Color textFadeInColor = Color.gray;
    private string _newText;
    private bool _showing;

    public void Show(string newText)
    {
        // While a message is running, further calls are ignored and their text is dropped.
        if (_showing)
        {
            return;
        }
        _showing = true;
        _textMesh.text = newText;
        _textMesh.Commit();

        float delayTime = 0.2f;

        // Timeline: the overlay dims to gray over 0.2 s and brightens again from 0.4 s. The text
        // fades to gray from 0.5 s, then FadeOut holds for 1.6 s and fades both out.
        HOTween.To(_overlay, delayTime, new TweenParms().Prop("color", Color.gray).Ease(EaseType.Linear));
        HOTween.To(_overlay, 0.2f, new TweenParms().Prop("color", buttonFadeInColor).Ease(EaseType.Linear).Delay(delayTime + 0.2f));
        HOTween.To(_textMesh, 0.2f, new TweenParms().Prop("color", textFadeInColor).Ease(EaseType.Linear).Delay(delayTime + 0.1f + 0.2f).OnUpdate(_textMesh.Commit).OnComplete(FadeOut));
    }
    public void FadeOut()
    {
        Color fadeOut =  buttonFadeInColor;
        // The text fades toward transparent white, not toward its gray fade-in color.
        Color fadeOutText =  buttonFadeInColor;
        fadeOut.a = 0.0f;
        fadeOutText.a = 0.0f;

        HOTween.To(_overlay, 0.2f, new TweenParms().Prop("color", fadeOut).Ease(EaseType.Linear).Delay(1.6f));
        // Committing on each update pushes the tweened color into the text mesh, matching how Show
        // commits new text.
        HOTween.To(_textMesh, 0.2f, new TweenParms().Prop("color", fadeOutText).Ease(EaseType.Linear).OnUpdate(_textMesh.Commit).Delay(1.6f).OnComplete(Complete));
    }

    public void Complete()
    {
        _showing = false;
    }



}
