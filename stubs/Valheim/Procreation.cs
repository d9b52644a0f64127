// Stand-in for the game's Procreation: a pregnant creature (s_pregnant in its ZDO holds when it became so) gives birth to a tame m_offspring beside it once m_pregnancyDuration seconds of world time have passed.
using System;
using UnityEngine;

public partial class Procreation : MonoBehaviour
{
    public float m_pregnancyDuration = 60f;
    public GameObject m_offspring;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    private void Update()
    {
        if (!IsPregnant() || !m_nview.IsOwner()) return;
        if (ZNet.NowTicks - m_nview.GetZDO().GetLong(ZDOVars.s_pregnant) < (long)(m_pregnancyDuration * TimeSpan.TicksPerSecond)) return;
        m_nview.GetZDO().Set(ZDOVars.s_pregnant, 0L);
        if (!m_offspring) return;
        GameObject child = Instantiate(m_offspring, transform.position - transform.forward, transform.rotation);
        if (child.GetComponent<Character>() is Character c) c.SetTamed(true);
    }

    public bool IsPregnant() => m_nview && m_nview.IsValid() && m_nview.GetZDO().GetLong(ZDOVars.s_pregnant) != 0L;

    private void MakePregnant()
    {
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_pregnant, ZNet.NowTicks);
    }
}
