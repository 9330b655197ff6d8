namespace ElviTro.MassiveVegetation {

    /// <summary>
    /// Unity's == null as a call: a destroyed object counts as null.
    /// </summary>
    public static class ObjectExtensions
    {
        //####################################################################
        public static bool IsNull(this UnityEngine.Object pObject)
        {
            return pObject == null;
        }
    }
}
