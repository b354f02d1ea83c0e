/*
 * Builds a ring of tick sprites and runs a color wave around it. Setup spawns _numTicks copies of
 * the prefab, evenly spaced on a circle of _radius. Update reads the _ticks array that Setup
 * fills, so Setup has to run first. Each frame Update advances _animPos and samples _animCurve
 * with a per-tick phase offset, blending each tick between _color1 and _color2.
 */
using UnityEngine;

public class FCLoadingIndicatorCircle : MonoBehaviour
{
    public GameObject _tickPrefab;
    public tk2dSprite[] _ticks;

    public AnimationCurve _animCurve;
    private float _animPos = 0.0f;

    public Vector3 _tickScale = new Vector3(1.0f, 1.0f, 1.0f);
    public int _numTicks = 10;
    public float _radius = 40.0f;
    public Color _color1 = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    public Color _color2 = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    public float _speed = 0.3f;

    public void Setup()
    {
        _ticks = new tk2dSprite[_numTicks];

        // With the default 10 ticks, each step is 36 degrees.
        float angleStep = 360.0f / _numTicks;

        for(int i = 0; i < _numTicks; i++)
        {
            GameObject go = GameObject.Instantiate(_tickPrefab) as GameObject;
            tk2dSprite sprite = go.GetComponentInChildren<tk2dSprite>();
            _ticks[i] = sprite;
            sprite.color = _color1;
            sprite.scale = _tickScale;
            HelperMethods.ChangeLayer(go.gameObject, gameObject.layer);

            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            // Rotating first makes transform.right point along angleStep * i, so scaling it by
            // _radius puts the tick on the circle; e.g. tick 3 of 10 lands at 108 degrees, 40
            // units out.
            go.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angleStep * i);
            go.transform.localPosition = go.transform.right * _radius;

            // Rotating by the angle minus 90 degrees turns each tick's local up axis to point
            // outward from the center.
            go.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -90.0f + angleStep * i);
        }
    }

    void Update()
    {
        // _animPos keeps growing; at the default speed of 0.3 it advances one curve unit about
        // every 3.3 seconds.
        _animPos += Time.deltaTime * _speed;

        // Each tick samples the curve 1/_numTicks further along, so with 10 ticks tick i is 0.1 *
        // i ahead and one curve unit spans the whole ring.
        float animIntralStep = 1.0f / _numTicks;

        for(int i = 0; i < _ticks.Length; i++)
        {
            _ticks[i].color = Color.Lerp(_color1, _color2, _animCurve.Evaluate(_animPos + animIntralStep * i));
        }
    }
}
