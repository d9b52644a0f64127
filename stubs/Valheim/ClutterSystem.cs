// Stand-in for the game's ClutterSystem: the grass layer, which has nothing to rebuild here as nothing is drawn.
using UnityEngine;

public partial class ClutterSystem : MonoBehaviour
{
    public static ClutterSystem instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ResetGrass(Vector3 center, float radius)
    {
    }
}
