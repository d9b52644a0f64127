// Stand-in for the game's BaseAI: the brain of a creature. Each frame the owner runs UpdateAI, which steers its Character through SetMoveDir and SetLookDir; a ridden or dead creature does nothing.
using UnityEngine;

public partial class BaseAI : MonoBehaviour
{
    /// <summary>How far it notices players.</summary>
    public float m_viewRange = 20f;

    protected Character m_character;
    protected ZNetView m_nview;
    protected Character m_targetCreature;

    protected virtual void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    protected virtual void Update()
    {
        if (!m_character || (m_nview && (!m_nview.IsValid() || !m_nview.IsOwner()))) return;
        // The AI steers anew each frame; one that does not run this frame leaves the body still.
        if (!m_character.m_rider) StopMoving();
        UpdateAI(Time.deltaTime);
    }

    /// <summary>False when the AI must not act this frame (dead or ridden); subclasses act after it.</summary>
    protected virtual bool UpdateAI(float dt)
    {
        if (!m_character || m_character.IsDead()) return false;
        if (m_character.m_rider)
        {
            m_targetCreature = null;
            return false;
        }
        return true;
    }

    public Character GetTargetCreature() => m_targetCreature ? m_targetCreature : null;

    /// <summary>Being hit makes it turn on the attacker.</summary>
    public virtual void OnDamaged(Character attacker)
    {
        if (attacker && attacker != m_character && !(m_character.IsTamed() && attacker is Player)) m_targetCreature = attacker;
    }

    protected void MoveTowards(Vector3 dir, bool run)
    {
        dir.y = 0f;
        m_character.SetMoveDir(dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.zero);
        m_character.SetRun(run);
        m_character.SetWalk(!run);
    }

    protected void StopMoving()
    {
        m_character.SetMoveDir(Vector3.zero);
        m_character.SetRun(false);
    }

    protected void LookAt(Vector3 point)
    {
        m_character.SetLookDir(point - m_character.EyePoint());
    }
}
