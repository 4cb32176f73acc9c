using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The build menu's tabs; GameEditModeCanvasUIScript makes one tab button for each item.
/// </summary>
public class TabSettings : MonoBehaviour
{
    public List<TabItem> tabItems = new List<TabItem>();
}
