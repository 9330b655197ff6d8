/*
 * Replaces or adds one entry in the scene's lightmap array. A key inside the current range
 * overwrites that slot. A key at or past the end appends the entry, so key 10 with 3 lightmaps
 * lands at index 3. An obj that is not a LightmapData is stored as null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnovo
{
    [System.Serializable]
    public static class ResizeArray
    {
        public static void Add(int key, object obj)
        {
            LightmapData[] lightmaps = LightmapSettings.lightmaps;
            List<object> lightmapData = new List<object>();

            for (int i = 0; i < lightmaps.Length; i++)
            {
                lightmapData.Add(lightmaps[i]);
            }

            if (key >= lightmapData.Count)
            { lightmapData.Add(obj); }
            else
            {
                lightmapData[key] = obj;
            }

            // Assign back to the original array
            var newLightMapdAssignedBack = new LightmapData[lightmapData.Count];

            for (int i = 0; i < lightmapData.Count; i++)

            {
                LightmapData data = lightmapData[i] as LightmapData;
                newLightMapdAssignedBack[i] = data;
            }

            // The rebuilt array has to be assigned back to LightmapSettings.lightmaps for Unity to
            // use it.
            LightmapSettings.lightmaps = newLightMapdAssignedBack;
        }
    }
}
