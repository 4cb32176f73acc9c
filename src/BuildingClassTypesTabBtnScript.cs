/*
 * Handles a building-category tab press: it tells the shared canvas script which tab is now
 * current, hides the description and cost text, and clears the edit-mode singleton's selected
 * building so no earlier option stays chosen.
 */
using UnityEngine;
using UnityEngine.Events;

public class BuildingClassTypesTabBtnScript : MonoBehaviour
{
    public BuildingClassTypes BtnBuildingClassType;
    public GameEditModeCanvasUIScript canvasUIScript;

    public Texture thumbnail;

    public UnityEvent<BuildingOptionInformation> BuildingButtonsCallback;

    public void onPressBuildingClassTypesBtn()
    {
        canvasUIScript.updateCurrentSelectedBuildingClassType(this);
        canvasUIScript.hideDescriptionTextAndCost();
        EditModeStateMgmtScript editModeStateMgmtSingleton = EditModeStateMgmtScript.GetSingleton();
        editModeStateMgmtSingleton.selectedBuildingInfo = null;
    }

    void Awake()
    {
    }
}
