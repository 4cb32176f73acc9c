/*
 * Holds shared building and turret settings, in edit mode as well. GetSingleton returns the
 * registered instance or makes one on a new persistent object. Awake keeps the first instance.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIDataHolder : MonoBehaviour
{
    public BuildingSettings [] buildings;
    public TurretEditorSettings[] TurretSettings;

    private static UIDataHolder _singleton;
    public static UIDataHolder GetSingleton()
    {
        var stackTrace = new System.Diagnostics.StackTrace();
        // Frame 1 is the direct caller, so only a method named Awake triggers the warning.
        if (stackTrace.GetFrame(1).GetMethod().Name == "Awake")
        {
            Debug.LogWarning("Do not call GetSingleton in Awake!");
        }

        if (_singleton != null)
        {
            return _singleton;
        }
        else
        {
            UIDataHolder result = new GameObject().AddComponent<UIDataHolder>();
            _singleton = result;
            DontDestroyOnLoad(result.gameObject);
            return result;
        }
    }

    private void Awake()
    {
        if(_singleton != null)
        {
            // Only this component is removed and its GameObject stays.
            Destroy(this);
            return;
        }

        _singleton = this;
    }


}
