// Stand-in for the game's DropOnDestroyed: items an object drops when it is destroyed.
using UnityEngine;

public partial class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();

    /// <summary>Called by the object's destruction (WearNTear, Destructible and the like).</summary>
    public void OnDestroyed()
    {
        if (m_dropWhenDestroyed != null) m_dropWhenDestroyed.DropItems(transform.position + Vector3.up * 0.5f);
    }
}
