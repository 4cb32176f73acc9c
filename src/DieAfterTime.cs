/*
 * Destroys its GameObject after a delay in seconds. The countdown starts in Awake with the
 * inspector delay when the flag is set, or later through DieAfterDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DieAfterTime : MonoBehaviour
{
    public bool startTimnerOnAwake;
    public float delay;
    void Awake()
    {
        if (startTimnerOnAwake)
        {
            StartCoroutine(DieDelayed());
        }
    }

    IEnumerator DieDelayed()
    {
        yield return new WaitForSeconds(delay);
        Destroy(gameObject);
    }
    public void DieAfterDelay(float delay)
    {
        // Overwrites the stored delay so the coroutine waits for the new value.
        this.delay = delay;
        StartCoroutine(DieDelayed());
    }
}
