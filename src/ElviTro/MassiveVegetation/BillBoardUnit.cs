namespace ElviTro.MassiveVegetation {
    using UnityEngine;

    /// <summary>
    /// One billboard: its local position, its world size and the atlas part it shows. A negative
    /// width is a flipped sprite.
    /// </summary>
    public class BillBoardUnit
    {
        public Vector3 Position;
        public Vector2 WorldSize;
        public int AtlasPartIdx;

        //####################################################################
        public BillBoardUnit(Vector3 pPosition, Vector2 pWorldSize, int pAtlasPartIdx)
        {
            Position = pPosition;
            WorldSize = pWorldSize;
            AtlasPartIdx = pAtlasPartIdx;
        }

        //####################################################################
        public void RandomizeSize(Vector2 pDefaultWorldSize, float pAllowedVariation, float pAspect, bool pAllowAspectChange, bool pAllowFlip)
        {
            WorldSize.x = pDefaultWorldSize.x * Random.Range(1f - pAllowedVariation, 1f + pAllowedVariation);
            if (pAllowAspectChange)
            {
                WorldSize.y = pDefaultWorldSize.y * Random.Range(1f - pAllowedVariation, 1f + pAllowedVariation);
            }
            else
            {
                WorldSize.y = WorldSize.x * pAspect;
            }
            // The sign of the width reaches the shader through the vertex colour as the flip.
            if (pAllowFlip && Random.Range(0, 2) == 0)
            {
                WorldSize.x = -WorldSize.x;
            }
        }
    }
}
