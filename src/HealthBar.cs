/*
 * Shows a health fraction on a UI Image's fill amount every frame and can tint its material's base
 * and emission colors between two endpoint colors by that fraction. UpdateHelth clamps the
 * fraction, shakes the bar when health drops and derives an integer health from MaxHealth.
 * UpdateMaxHealth recomputes that integer for a new maximum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is where the health for the main building is stored
///
/// If you want decay or increase in health this is a star
///
/// </summary>
public class HealthBar : MonoBehaviour
{
    private Vector3 originalPos;

    /// <summary>
    /// Health as a fraction from 0 to 1. It drives the fill amount and both color interpolations.
    /// </summary>
    [Range(0f, 1f)]
    public float HealthAmmount = 1;

    [Range(0f,100f)]
    public float shakeAmt = 1;
    [Range(0.01f, 1f)]
    public float shakeTime = 0.25f;

    public int MaxHealth = 100;
    public int CurrentHelath = 100;

    public Image healthBar;
    public Color Color0;
    public Color Color1;
    public bool UseColorLearp;

    public Color Emission0;
    public Color Emission1;
    public bool UseEmissionLearp;

    public float EmissionAmmount =1;

    private IEnumerator coroutine;
    /// <summary>
    /// While this is true, Update recolors the material. ResetLerp(true) sets it to false, which
    /// freezes the current colors.
    /// </summary>
    private bool lerpRest = true;
    public bool DoLerpRest;

    // Start is called before the first frame update
    void Start()
    {
        healthBar.fillAmount = HealthAmmount;
        UpdateHelth(HealthAmmount);
        UpdateMaxHealth(MaxHealth);
        
        // Enables the emission keyword so that the _EmissionColor written in Update takes effect.
        if (UseEmissionLearp)
        {
            healthBar.material.EnableKeyword("_EMISSION");
        }

        // Captured after UpdateHelth. That call cannot start a shake here, because it receives the
        // current fraction and only a decrease shakes.
        originalPos = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        healthBar.fillAmount = HealthAmmount;

        if (lerpRest&& UseEmissionLearp)
        {
            healthBar.material.SetColor("_EmissionColor", Color.Lerp(Emission0,  Emission1, HealthAmmount) * EmissionAmmount);
        }

        if (lerpRest&& UseColorLearp)
        {
            healthBar.material.SetColor("_BaseColor", Color.Lerp(Color0, Color1, HealthAmmount) * EmissionAmmount);
        }

       
        
    }

    public  void ResetLerp(bool reset)
    {
        lerpRest = !reset;
    }
    void Shake()
    {
        this.StartCoroutine(ShakeHealthBar());
    }

    IEnumerator ShakeHealthBar()
    {
        float timeShaking = 0;
        while( timeShaking < shakeTime)
        {
            var shakePos = UnityEngine.Random.insideUnitSphere * shakeAmt;
            shakePos.z = 0;
            // The offset grows with elapsed time. With shakeTime 0.25 and 0.125 s elapsed, percent
            // is 0.5 and the offset is at most half of shakeAmt. Zeroing z keeps the bar in its
            // plane, and after the loop the bar snaps back to originalPos.
            float percent = timeShaking / shakeTime;
            shakePos *= percent;
            
            
            transform.localPosition = originalPos + shakePos;
            timeShaking += Time.deltaTime;
            yield return new WaitForEndOfFrame();
         
        }
        transform.localPosition = originalPos;
        yield return null;
    }

    //updates the health to the bar
    public void UpdateHelth(float health)
    {
        var value = Math.Clamp(health, 0, 1);
        // Shakes only when the new value is below the old one and the object is active, since
        // coroutines cannot start on an inactive GameObject.
        if (HealthAmmount> value && this.gameObject.activeInHierarchy)
        {
            Shake();
        }
        HealthAmmount = value;
        // The cast truncates: with MaxHealth 100 and a fraction of 0.755, Lerp gives 75.5 and
        // CurrentHelath becomes 75.
        CurrentHelath = (int)Mathf.Lerp(0, MaxHealth,HealthAmmount);
        
    }

    //updates the max health
    public void UpdateMaxHealth(int MaxHealth)
    {
        this.MaxHealth = MaxHealth;
        CurrentHelath = (int)Mathf.Lerp(0, MaxHealth,HealthAmmount);
    }
}
