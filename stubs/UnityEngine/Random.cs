// Stand-in for UnityEngine.Random: the type the mod's `using Random = UnityEngine.Random;` names.
namespace UnityEngine
{
    public static class Random
    {
    }
}
