namespace ElviTro.MassiveVegetation {
    using UnityEngine;

    /// <summary>
    /// One part of the atlas: its sprite, whether it is used, and the size it is given in the world.
    /// </summary>
    [System.Serializable]
    public class SpriteInfo
    {
        [SerializeField] public Sprite Sprite;
        [SerializeField] public bool Enabled = true;
        [SerializeField] public Vector2 DefaultWorldSize;
        [SerializeField] public float AllowedWorldSizeVariation;
        [SerializeField] public bool AllowSpriteFlip;
        [System.NonSerialized] public float XCenter01;
        [System.NonSerialized] public float YCenter01;

        //####################################################################
        public float Aspect
        {
            get
            {
                if (Sprite == null)
                {
                    return 1f;
                }
                return Sprite.rect.height / Sprite.rect.width;
            }
        }

        //####################################################################
        public Vector2 UVTopLeft
        {
            get
            {
                Rect r = Sprite.textureRect;
                return new Vector2(r.xMin / Sprite.texture.width, r.yMax / Sprite.texture.height);
            }
        }

        //####################################################################
        public Vector2 UVBottomRight
        {
            get
            {
                Rect r = Sprite.textureRect;
                return new Vector2(r.xMax / Sprite.texture.width, r.yMin / Sprite.texture.height);
            }
        }

        //####################################################################
        public void CalcPivotCenter()
        {
            // SetAtlasInformationToShader calls this before its own null check.
            if (Sprite == null)
            {
                return;
            }
            XCenter01 = Sprite.pivot.x / Sprite.rect.width;
            YCenter01 = Sprite.pivot.y / Sprite.rect.height;
        }
    }
}
