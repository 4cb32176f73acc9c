/*
 * Shares one object per System.Type across the program through a static dictionary.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

public static class BakingDataCache
{
    public static Dictionary<System.Type, object> Cache = new Dictionary<System.Type, object>();
}
