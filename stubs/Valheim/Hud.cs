// Stand-in for the game's Hud: the root object of the on-screen status display, which can be hidden.
using UnityEngine;

public partial class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;

    private void Awake()
    {
        instance = this;
        if (!m_rootObject)
        {
            m_rootObject = new GameObject("hudroot");
            m_rootObject.transform.SetParent(transform, false);
        }
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsHudVisible() => instance && instance.m_rootObject && instance.m_rootObject.activeSelf;
}
