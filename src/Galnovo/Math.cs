namespace Galnovo
{
    /// <summary>
    /// Hides System.Math inside namespace Galnovo, so it carries every member used there.
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// Equal strings give equal hashes; null gives 0.
        /// </summary>
        public static int GenerateHashCode(string value)
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }
    }
}
