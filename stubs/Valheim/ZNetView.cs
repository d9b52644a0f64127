// Stand-in for the game's ZNetView: joins a GameObject to the network through its ZDO, which it creates on Awake.
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    /// <summary>While set, Awake creates no ZDO (templates and local-only copies).</summary>
    public static bool m_forceDisableInit;

    public bool m_syncInitialScale;

    private ZDO m_zdo;
    private bool m_ghost = false;
    private bool m_initDone;

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Creates the ZDO once. A component on the same object that wakes first and asks for the
    /// ZDO gets it early, so the order components were added in does not matter.
    /// </summary>
    void Init()
    {
        if (m_initDone) return;
        m_initDone = true;
        if (m_forceDisableInit || !ZNetScene.instance) return;
        m_zdo = ZNetScene.instance.CreateZDO(this);
        if (m_syncInitialScale) m_zdo.Set(ZDOVars.s_scaleHash, transform.localScale);
    }

    void EnsureInit()
    {
        if (!m_initDone && gameObject.activeInHierarchy) Init();
    }

    /// <summary>The owner's pose is written to the ZDO, as the game does each network tick; another peer's object takes the pose its ZDO holds.</summary>
    private void LateUpdate()
    {
        if (m_ghost || m_zdo == null || !m_zdo.IsValid()) return;
        if (!m_zdo.IsOwner())
        {
            transform.SetPositionAndRotation(m_zdo.GetPosition(), m_zdo.GetRotation());
            return;
        }
        m_zdo.SetPosition(transform.position);
        m_zdo.SetRotation(transform.rotation);
    }

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance) ZNetScene.instance.RemoveInstance(this);
        m_zdo = null;
        m_initDone = true;
    }

    public bool IsValid()
    {
        EnsureInit();
        return m_zdo != null && m_zdo.IsValid();
    }

    public ZDO GetZDO()
    {
        EnsureInit();
        return m_zdo;
    }

    public bool IsOwner() => IsValid() && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (IsValid() && !m_zdo.IsOwner()) m_zdo.SetOwner(ZDO.LocalUID);
    }

    public void Destroy() => ZNetScene.Remove(gameObject);

    public void SetLocalScale(Vector3 scale)
    {
        transform.localScale = scale;
        if (IsValid() && m_zdo.IsOwner()) m_zdo.Set(ZDOVars.s_scaleHash, scale);
    }

    private void SyncScale()
    {
        if (!IsValid()) return;
        transform.localScale = m_zdo.GetVec3(ZDOVars.s_scaleHash, transform.localScale);
    }

    internal void ResetZDO() => m_zdo = null;
}
