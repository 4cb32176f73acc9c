/*
 * Switches all listed hangar trigger objects on or off together. Disabling them also raises
 * EnteredHangar afterward, while enabling raises no event.
 */
using UnityEngine;
using UnityEngine.Events;

public class HangarManager : MonoBehaviour
{
    public GameObject[] hangarTriggerAreas;
    public UnityEvent EnteredHangar;

    public void DisableHangars()
    {
        foreach (GameObject trigger in hangarTriggerAreas)
        {
            trigger.SetActive(false);
        }
        EnteredHangar.Invoke();
    }

    public void EnableHangars()
    {
        foreach (GameObject trigger in hangarTriggerAreas)
        {
            trigger.SetActive(true);
        }
    }
}
