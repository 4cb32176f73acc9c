/*
 * Applies saved volume settings at scene start. For each of the seven PlayerPrefs keys that
 * exists, the value is copied into the AudioMixer parameter of the same name, so the mixer must
 * expose parameters under those names. A missing key leaves that parameter at its current value.
 */
using UnityEngine;
using UnityEngine.Audio;

public class PlayerPrefsSettingsLoaderScript : MonoBehaviour
{
    [SerializeField] private AudioMixer mixer;
    
    private void LoadSettingsFromPlayerPrefs()
    {  
        // Saved values are passed through unchanged, so they must already be in the units the
        // mixer parameter expects, and the success result of SetFloat is ignored.
        if (PlayerPrefs.HasKey("MasterVolume"))
        {
            mixer.SetFloat("MasterVolume", PlayerPrefs.GetFloat("MasterVolume"));
        }
        
        if (PlayerPrefs.HasKey("AlliesVolume"))
        {
            mixer.SetFloat("AlliesVolume", PlayerPrefs.GetFloat("AlliesVolume"));
        }

        if (PlayerPrefs.HasKey("EnemiesVolume"))
        {
            mixer.SetFloat("EnemiesVolume", PlayerPrefs.GetFloat("EnemiesVolume"));
        }
        
         if (PlayerPrefs.HasKey("UIVolume"))
        {
            mixer.SetFloat("UIVolume", PlayerPrefs.GetFloat("UIVolume"));
        }
        
        if (PlayerPrefs.HasKey("PlayerVolume"))
        {
            mixer.SetFloat("PlayerVolume", PlayerPrefs.GetFloat("PlayerVolume"));
        }
        
         if (PlayerPrefs.HasKey("AmbienceVolume"))
        {
            mixer.SetFloat("AmbienceVolume", PlayerPrefs.GetFloat("AmbienceVolume"));
        }
        
        if (PlayerPrefs.HasKey("MiscVolume"))
        {
            mixer.SetFloat("MiscVolume", PlayerPrefs.GetFloat("MiscVolume"));
        }
    }
    
    void Start()
    {
        LoadSettingsFromPlayerPrefs();
    }
}
