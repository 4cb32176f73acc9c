/*
 * Builds a lookup table of building and turret options for edit mode, indexed by building class
 * and then building type. Awake registers the shared singleton, sizes the jagged table from the
 * highest value of each enum, and fills it from UIDataHolder's settings, turning each entry's cost
 * list into an array indexed by ResourceType. Other code reaches the instance through GetSingleton
 * and stores the player's current choice in selectedBuildingInfo.
 */
using System;
using System.Linq;
using Resources;
using UnityEngine;


public class EditModeStateMgmtScript : MonoBehaviour
{
    static EditModeStateMgmtScript _singleton;

    public BuildingOptionInformation selectedBuildingInfo;

    public BuildingOptionInformation[][] buildingOptions { get; private set; }
    public GameObject[] resourceAmtDisplays { get; private set; }


    public void setSelectedBuildingInfo(BuildingOptionInformation newSelectedBuildingInfo)
    {
        selectedBuildingInfo = newSelectedBuildingInfo;
    }

    public static EditModeStateMgmtScript GetSingleton()
    {
        // Frame 1 is the caller. Unity does not fix Awake order across objects, so a call from
        // another Awake can run before the scene instance registers itself and create a second
        // object.
        var frame = new System.Diagnostics.StackTrace().GetFrame(1);

        if (frame.GetMethod().Name == "Awake")
            Debug.LogWarning("Do not call GetSingleton in Awake!");

        if (_singleton != null)
            return _singleton;

        // AddComponent runs the new component's Awake at once, which also builds the option table.
        var go = new GameObject();
        _singleton = go.AddComponent<EditModeStateMgmtScript>();
        DontDestroyOnLoad(_singleton.gameObject);

        return _singleton;
    }

    private void getBuildingTypes()
    {
        if (!ResourceBridge.HasResourceBank())
        {
            Debug.LogWarning("Could not find resource bank to populate building types!");
            return;
        }



        var buildingSettings = UIDataHolder.GetSingleton().buildings;
        if (buildingSettings != null && buildingSettings.Length > 0)
        {
            foreach (var settings in buildingSettings)
            {
                BuildingOptionInformation info = settings.buildingOptionInfo;
                // The length is the largest ResourceType value plus one, so a resource whose value
                // is 3 writes to slot 3 of a 4-slot array, and any resource missing from the list
                // stays 0.
                info.costs = new double[(int)Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>().Max() + 1];
                
                foreach (var cost in settings.costs)
                {
                    // If a type is listed twice, the later amount wins.
                    info.costs[(int)cost.type] = cost.ammount;
                }
                
                buildingOptions[(int)info.buildingClassType][(int)info.buildingType] = info;
            }
        }
        
        var turretSettings = UIDataHolder.GetSingleton().TurretSettings;
        if (turretSettings != null && turretSettings.Length > 0)
        {
            foreach (var settings in turretSettings)
            {
                BuildingOptionInformation info = settings.buildingOptionInfo;
                info.costs = new double[(int)Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>().Max() + 1];
                
                foreach (var cost in settings.turretSettings.costs)
                {
                    info.costs[(int)cost.type] = cost.ammount;
                }
                
                // Turrets are stored after buildings, so a turret with the same class and type
                // pair replaces the building entry.
                buildingOptions[(int)info.buildingClassType][(int)info.buildingType] = info;
            }
        }
        
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    private void Awake()
    {
        if (_singleton != null)
        {
            Destroy(this);
        }
        else
        {
            _singleton = this;
        }

        buildingOptions = new BuildingOptionInformation[(int)Enum.GetValues(typeof(BuildingClassTypes)).Cast<BuildingClassTypes>().Max() + 1][];

        for (int i = 0; i < buildingOptions.Length; i++)
        {
            buildingOptions[i] = new BuildingOptionInformation[(int)Enum.GetValues(typeof(BuildingTypes)).Cast<BuildingTypes>().Max() + 1];
        }
        
        getBuildingTypes();
    }
}
