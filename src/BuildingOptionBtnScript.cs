/*
 * Button for one building option: pressing it first stores its information as the edit-mode
 * selection, then asks the canvas script to refresh description and cost, so the refresh can read
 * the new selection.
 */
using UnityEngine;

public class BuildingOptionBtnScript : MonoBehaviour
{
    public BuildingOptionInformation buildingOptionInformation;

    private GameEditModeCanvasUIScript canvasUIScript;

    public void onSelectOption()
    {
        EditModeStateMgmtScript.GetSingleton().setSelectedBuildingInfo(buildingOptionInformation);
        canvasUIScript.updateDescriptionTextAndCost();
    }


    private void Start()
    {
        GameObject currentGO = gameObject;

        // Climbs at most six parents to reach the canvas script's object; if the root comes
        // sooner, the root is used.
        for (int i = 0; i < 6; i++)
        {
            if (currentGO.transform.parent != null)
            {
                currentGO = currentGO.transform.parent.gameObject;
            }
            else
            {
                Debug.LogWarning("Reached top of hierarchy before 6 levels.");
                Debug.LogWarning(currentGO.transform);
                break; // If a parent is null, break the loop and keep the current GameObject.
            }
        }
        canvasUIScript = currentGO.GetComponent<GameEditModeCanvasUIScript>();
    }
}
