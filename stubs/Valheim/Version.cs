// Stand-in for the game's Version: the format versions of saved data; Item is the item format.
public static partial class Version
{
    public enum Item
    {
        First = 1,
        Current = First
    }
}
