namespace Copper.Utils
{
    public static class StringHasher
    {
        /// <summary>A stable 32-bit hash of the text: s[0]*31^(n-1) + s[1]*31^(n-2) + ... + s[n-1], wrapping (Java's
        /// String.hashCode). The view ids of the code are this hash of the view's name, e.g. "MainHUDView".</summary>
        public static int AdHocHash(string text)
        {
            int hash = 0;
            unchecked
            {
                foreach (char c in text)
                {
                    hash = hash * 31 + c;
                }
            }
            return hash;
        }
    }
}
