/*
 * Builds and runs the edit-mode build menu: category tabs, a scroll list of building buttons for
 * the selected category, a side-bar resource readout refreshed every frame, and a
 * description-and-cost bar. Start gets the edit-mode state singleton, creates the tabs, fills the
 * list, adds icon and amount children to both layouts, hides the info bar and then selects the
 * Combat tab. Selecting a tab stores its category and click callback and rebuilds the list. A
 * building button passes its information to the stored callback only when the ECS resource bank
 * can pay its costs.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using Resources;

using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(TabSettings))]
public class GameEditModeCanvasUIScript : MonoBehaviour
{
    [Header("References")] 
    public GameObject scrollViewContainer;
    public GameObject infoBarDescText;
    public GameObject costContentsLayout;
    public GameObject resourceInfoContentsLayout;
    public GameObject tabsLayout;
    public StructurePlacementHelper structurePlacer;
    public BuildingStatsWindowUpdate buildingStatsWindow;

    [Header("Prefabs")] 
    public GameObject buildingOptionImgBtnPrefab;
    public GameObject tabBtnPrefab;
    public GameObject resourceAmtTextPrefab;
    public GameObject resourceIconPrefab;

    [Header("Icons and Sprites")] 
    public Sprite antimatterSprite;
    public Sprite steelSprite;
    public Sprite plasmaSprite;

    /// <summary>
    /// Category whose options the scroll list shows. It holds the enum's default value until a tab
    /// is selected, and its numeric value indexes editModeMgmt.buildingOptions.
    /// </summary>
    private BuildingClassTypes currentSelectedBuildingClassType;
    private EditModeStateMgmtScript editModeMgmt; 
    /// <summary>
    /// Callback of the selected tab. Building buttons read it when clicked, not when created, so a
    /// click goes to whichever tab is current at that moment. While it is null, affordable clicks
    /// do nothing.
    /// </summary>
    private UnityEvent<BuildingOptionInformation> buildingButtonsCallback;
    /// <summary>
    /// Tab scripts keyed by category. createTabs fills it, and SetSelectedTab uses it to press a
    /// tab from code.
    /// </summary>
    private Dictionary<BuildingClassTypes, BuildingClassTypesTabBtnScript> tabs;

    /// <summary>
    /// Reads every public instance field of type double on the resource bank object through
    /// reflection and ignores fields of other types. Nothing happens when no bank exists.
    /// </summary>
    public void updateResourceBankDisplay()
    {
        if (ResourceBridge.HasResourceBank())
        {
            FieldInfo[] resourceBankFieldInfoArr = 
                ResourceBridge.GetResourceBank().GetType().GetFields( 
                     BindingFlags.Public | 
                     BindingFlags.Instance);

            // Values are matched to display slots only by position, so the first double field
            // found feeds the first amount text.
            var resourceAmtArr = new List<double>();
            foreach (var field in resourceBankFieldInfoArr)
            {
                if (field.FieldType == typeof(double))
                {
                    var fieldValue = field.GetValue( ResourceBridge.GetResourceBank() );
                    resourceAmtArr.Add((double)fieldValue);
                }
            }

            //update resources in the side bar
            int i = 0;
            // Amount texts sit at odd child indexes because createResourceDisplayTxt adds an icon
            // and then a text for each resource. With children icon, text, icon, text, the texts
            // at 1 and 3 get the first and second values. A missing value or text component is
            // caught and logged, and the later slots still update.
            for (int amtChildIdx = 1; amtChildIdx < resourceInfoContentsLayout.transform.childCount; amtChildIdx+=2)
            {
                try
                {
                    resourceInfoContentsLayout.transform.GetChild(amtChildIdx).GetComponent<TextMeshProUGUI>().text =
                        resourceAmtArr[i].ToString("0.0");
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Error setting resource bank display value: " + e);
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Does nothing but log when no building is selected. Otherwise it shows the bar again, undoing
    /// an earlier hide, before filling it.
    /// </summary>
    public void updateDescriptionTextAndCost()
    {
        if (editModeMgmt.selectedBuildingInfo == null)
        {
            Debug.LogWarning("no building selected");
            return;
        }
        infoBarDescText.SetActive(true);
        costContentsLayout.SetActive(true);
        //update description text
        infoBarDescText.GetComponent<TextMeshProUGUI>().text =
            editModeMgmt.selectedBuildingInfo.buildingName + ": " + editModeMgmt.selectedBuildingInfo.buildingDesc;
        
        //assuming the child at idx 0 is the icon for the cost
        int iconChildIdx = 1;
        // Walks the cost texts at odd indexes while iconChildIdx counts 1, 2, 3. With children
        // icon, text, icon, text, the text at 1 shows costs[1] and the text at 3 shows costs[2].
        // When costs is too short for a slot, the exception is caught and logged, and that slot
        // keeps its old text.
        for (int amtChildIdx = 1; amtChildIdx < costContentsLayout.transform.childCount; amtChildIdx+=2)
        {
            //BO Selected
            try //BO SELECTED
            {
                costContentsLayout.transform.GetChild(amtChildIdx).GetComponent<TextMeshProUGUI>().text =
                    editModeMgmt.selectedBuildingInfo.costs[iconChildIdx].ToString("0.0");
            }
            catch
            {
                Debug.LogWarning("Error cost display value.");
            }
            iconChildIdx++;
        }
    }

    public void hideDescriptionTextAndCost()
    {
        infoBarDescText.SetActive(false);
        costContentsLayout.SetActive(false);
    }
    
    // Initialize buildingoptions in scrollview on selected building class
    private void addBuildingOptionToList(BuildingOptionInformation buildingOptionInformation)
    {
        // Creates one option button. Parenting with worldPositionStays false keeps the prefab's
        // local layout under the scroll container.
        var buildingOption =
            Instantiate(buildingOptionImgBtnPrefab, Vector3.zero, Quaternion.identity); //instantiate the gameobject with the prefab

		//set the images and all the required values
        buildingOption.GetComponent<RawImage>().texture = buildingOptionInformation.thumbnail;

        buildingOption.GetComponent<BuildingOptionBtnScript>().buildingOptionInformation =
            buildingOptionInformation;
        buildingOption.transform.SetParent(scrollViewContainer.transform, false);

        // Each click looks up the ECS resource bank singleton again and ignores the click when
        // there is none. When CheckCost reports the bank cannot cover the costs, an AudioSource on
        // this canvas object plays if one exists, and the tab callback is skipped.
        buildingOption.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Check if the player has enough resources to build the selected building
            var resourceBankSingleton = ECSUtils.TryFindSingleton<ResourceBank>(out ResourceBank resourceBank);
            if (!resourceBankSingleton)
            {
                return;
            }
            
            var hasResources =
                ResourceManagerUtils.CheckCost(ref resourceBank, ref buildingOptionInformation.costs);

            if (!hasResources)
            {
                //btn press SFX
                AudioSource audioSource;
                if (TryGetComponent<AudioSource>(out audioSource))
                {
                    audioSource.Play();
                }
                
                return;
            }

            buildingButtonsCallback?.Invoke(buildingOptionInformation);
        });
        buildingOption.SetActive(true);
        
        // Hover handling is added to each option: entering fills and opens the shared stats window
        // with this option's details, and leaving closes it.
        UIElementInteractions uiElementInteractions = buildingOption.AddComponent<UIElementInteractions>();
        
        uiElementInteractions.OnEnter.AddListener(() =>
        {
            UpdateAndShowStats(buildingOptionInformation);
        });
        uiElementInteractions.OnExit.AddListener(DisableStatsWindow);
    }
    
    /// <summary>
    /// Copies the thumbnail, name, stats text and description into the window before enabling it,
    /// so it opens showing this option.
    /// </summary>
    public void UpdateAndShowStats(BuildingOptionInformation info)
    {
        buildingStatsWindow.UpdateInfo(info.thumbnail, info.buildingName, info.buildingStatsText, info.buildingDesc);
        buildingStatsWindow.EnableWindow();
    }
    public void DisableStatsWindow()
    {
        buildingStatsWindow.DisableWindow();
    }

    //initialize a text for each resource to show in the info bar
    private void createResourceDisplayTxt()
    {
        // Enum.GetValues returns values in ascending numeric order, so resources appear in that
        // order in both layouts, and VOID gets no slot. Each other type adds an icon and an amount
        // text to the side bar and another pair to the cost row. This gives the icon-then-text
        // order that the odd-index loops rely on.
        foreach(ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
        {
            if (resourceType != ResourceType.VOID)
            {
                //create resource text directly into the container / parent
                var resourceIcon =
                    Instantiate(resourceIconPrefab, Vector3.zero, Quaternion.identity);
                var resourceIconComponent = resourceIcon.GetComponent<Image>();
                // Resources1 uses the antimatter sprite, Resources0 the steel sprite, and every
                // other type the plasma sprite.
                resourceIconComponent.sprite = resourceType switch
                {
                    ResourceType.Resources1 => antimatterSprite,
                    ResourceType.Resources0 => steelSprite,
                    _ => plasmaSprite
                };
                
                var resourceAmountText =
                    Instantiate(resourceAmtTextPrefab, Vector3.zero, Quaternion.identity);
                
                resourceIcon.transform.SetParent(resourceInfoContentsLayout.transform, false);
                resourceAmountText.transform.SetParent(resourceInfoContentsLayout.transform, false);
                
                resourceIcon.SetActive(true);
                resourceAmountText.SetActive(true);
                
                //icons
                var resourceIconObj = Instantiate(resourceIconPrefab, Vector3.zero, Quaternion.identity);
                var resourceIcon1Component = resourceIconObj.GetComponent<Image>();
                resourceIcon1Component.sprite = resourceType switch
                {
                    ResourceType.Resources1 => antimatterSprite,
                    ResourceType.Resources0 => steelSprite,
                    _ => plasmaSprite
                };
                
                //contents (amounts)
                var resourceAmountTextObj =
                    Instantiate(resourceAmtTextPrefab, Vector3.zero, Quaternion.identity);

                //tranforms
                resourceIconObj.transform.SetParent(costContentsLayout.transform, false);
                resourceAmountTextObj.transform.SetParent(costContentsLayout.transform, false);
                
                resourceIconObj.SetActive(true);
                resourceAmountTextObj.SetActive(true);
            }
        }
    }

    //initialize a button for each tab to display building options
    private void createTabs()
    {
        // Dictionary.Add throws if two tab items share a class type, so each category may appear
        // only once in TabSettings.
        tabs = new Dictionary<BuildingClassTypes, BuildingClassTypesTabBtnScript>();
        List<TabItem> tabItems = GetComponent<TabSettings>().tabItems;
        foreach (var tabItem in tabItems)
        {
            var tabBtn = Instantiate(tabBtnPrefab, Vector3.zero, Quaternion.identity);
            var tabBtnScript = tabBtn.GetComponent<BuildingClassTypesTabBtnScript>();
            
            tabBtnScript.BtnBuildingClassType = tabItem.classType;
            tabBtnScript.BuildingButtonsCallback = tabItem.interactionCallback;
            tabBtnScript.thumbnail = tabItem.thumbnail;
            tabBtnScript.canvasUIScript = this;
            
            tabBtn.GetComponent<RawImage>().texture = tabItem.thumbnail;
            
            tabs.Add(tabItem.classType, tabBtnScript);
        }

        // Tabs are parented under the tabs layout and activated only after all of them exist.
        foreach (var tab in tabs)
        {
            tab.Value.transform.SetParent(tabsLayout.transform, false);
            tab.Value.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Selects a tab from code by running that tab's own press handler. A category with no tab is
    /// ignored.
    /// </summary>
    public void SetSelectedTab(BuildingClassTypes buildingClass)
    {
        if (!tabs.TryGetValue(buildingClass, out var tab))
        {
            return;
        }
        tab.onPressBuildingClassTypesBtn();
    }
    
    /// <summary>
    /// Destroy removes the old children at the end of the frame, so they are still children during
    /// the frame in which the new options are added.
    /// </summary>
    private void updateBuildingOptionsInScrollview()
    {
        //remove existing child objects
        foreach(Transform child in scrollViewContainer.transform)
        {
            Destroy(child.gameObject);
        }
        
        //add new child objects
        foreach(var buildingOption in editModeMgmt.buildingOptions[(int)currentSelectedBuildingClassType])
        {
            if (buildingOption != null) 
            {
                addBuildingOptionToList(buildingOption);
            }
        }
    }

    public void updateCurrentSelectedBuildingClassType(BuildingClassTypesTabBtnScript newSelectedBuildingClassType)
    {
        // The category and callback must be stored before the rebuild, which reads
        // currentSelectedBuildingClassType.
        currentSelectedBuildingClassType = newSelectedBuildingClassType.BtnBuildingClassType;
        buildingButtonsCallback = newSelectedBuildingClassType.BuildingButtonsCallback;
        updateBuildingOptionsInScrollview();
    }

    /// <summary>
    /// Polls the bank every frame so the amounts follow spending and income without any events.
    /// </summary>
    private void Update()
    {
        //keep resource bank display up to date
        updateResourceBankDisplay();
    }

    // Start is called before the first frame update
    void Start()
    {
        if (structurePlacer == null)
        {
            Debug.LogWarning("No structure placer selected please add the strcture placement helper to the scene and a ref to this script");
        }
        
        //lets find the singleton
        editModeMgmt = EditModeStateMgmtScript.GetSingleton(); //could change this to a ecs singleton if relocation is needed
        
        // editModeMgmt must be set first because filling the list reads its buildingOptions. That
        // first fill uses the enum's default category, and the Combat selection at the end
        // replaces it.
        createTabs();
        updateBuildingOptionsInScrollview();
        // Creates the cost-row children that updateDescriptionTextAndCost fills. The row is hidden
        // right after, until a building is selected.
        createResourceDisplayTxt();
        
        hideDescriptionTextAndCost();
        
        //set the default to be combat
        SetSelectedTab(BuildingClassTypes.Combat);
    }
}
