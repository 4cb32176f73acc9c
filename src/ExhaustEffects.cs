/*
 * Drives the renderer's "_thrust" shader value from the plane's engine strength, easing toward it
 * each frame, at RiseSpeed going up and FallSpeed going down.
 */
using Spaceshooter;
using UnityEngine;

public class ExhaustEffects : MonoBehaviour
{
    [SerializeField] private SpacePlaneController plane;
    [SerializeField] private Renderer material;
    [SerializeField] private float FallSpeed = 1f, RiseSpeed = 5f, minThrust = 0.2f;
    private float _currentTrhust;

    private void Awake()
    {
        if (plane == null) plane = FindAnyObjectByType<SpacePlaneController>();
        if (material == null) material = GetComponent<Renderer>();
    }

    void Update()
    {
        // With EngineStrength 0.5 and minThrust 0.2 the target is 0.7; sums above 1 are capped at
        // 1.
        float targetThrust = Mathf.Clamp01(plane.EngineStrength + minThrust);
        _currentTrhust = Mathf.Lerp(_currentTrhust,
            Mathf.Clamp01(plane.EngineStrength + minThrust),
            (targetThrust < _currentTrhust ? FallSpeed : RiseSpeed) * Time.deltaTime);
        material.material.SetFloat("_thrust", _currentTrhust);
    }
}
