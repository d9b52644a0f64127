// Stand-in for the game's StringExtensionMethods: a hash of a string that is the same on every run and machine (string.GetHashCode is randomised per process), used for prefab and ZDO keys.
public static partial class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        if (str == null) return 0;
        unchecked
        {
            int hash = 5381;
            foreach (char c in str) hash = hash * 33 + c;
            return hash;
        }
    }
}
