/*
 * Plays the configured hit sound when a collision's squared relative speed exceeds the static
 * cutoff. The volume is that squared speed times _soundVolume, capped at 1.
 */
using UnityEngine;

public class CDCoinHitSoundResponder : MonoBehaviour
{
    public AudioPlayer.SoundType _coinHitSound;

    public static float _soundCutBelowVelocity = 3f;
    public static float _soundVolume = 1f;

    private void OnCollisionEnter( Collision collision ) {
        float velocity = collision.relativeVelocity.sqrMagnitude;
        if( velocity > _soundCutBelowVelocity ) {
            AudioPlayer.instance.PlayRandomSound( Mathf.Min( velocity * _soundVolume, 1f ), _coinHitSound, 0f, 0f );
        }
    }

}
