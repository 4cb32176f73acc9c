/*
 * Serializable data classes edited in the inspector: one holds three integer resource amounts, and
 * the other describes a building option's type, text, thumbnail and costs.
 */
using UnityEngine;

[System.Serializable]
public class BuildingResourceAmounts
{
    public int steel;
    public int spareParts;
    public int metalIngots;
}

[System.Serializable]
public class BuildingOptionInformation
{
    public BuildingTypes buildingType;
    public BuildingClassTypes buildingClassType;
    public string buildingDesc;
    public string buildingName;

    [TextArea(1, 9)]
    public string buildingStatsText;

    public Texture thumbnail;
    public double[] costs;
}
