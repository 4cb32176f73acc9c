/*
 * Fills a building stats panel and shows or hides it: UpdateInfo copies an icon and three strings
 * into the assigned UI elements, and the enable and disable methods toggle the panel's own
 * GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildingStatsWindowUpdate : MonoBehaviour
{
    public RawImage Icon;
    public TextMeshProUGUI BuildingName;
    public TextMeshProUGUI BuildingStats;
    public TextMeshProUGUI BuildingDescription;

    public void UpdateInfo(Texture icon, string buildingName, string buildingStats, string buildingDescripiton)
    {
        Icon.texture = icon;
        BuildingName.text = buildingName;
        BuildingStats.text = buildingStats;
        BuildingDescription.text = buildingDescripiton;
    }


    public void EnableWindow()
    {
        gameObject.SetActive(true);
    }

    public void DisableWindow()
    {
        gameObject.SetActive(false);
    }
}
