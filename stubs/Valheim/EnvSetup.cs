// Stand-in for the game's EnvSetup: one kind of weather, by name, and whether it wets.
using System;

[Serializable]
public partial class EnvSetup
{
    public string m_name = "";
    public bool m_default = true;
    public bool m_isWet;
    /// <summary>Relative chance of this weather in the normal rotation.</summary>
    public float m_weight = 1f;
}
