// Stand-in for the game's Location: the root component of a placed point of interest (dungeon entrance, ruin, altar).
using UnityEngine;

public partial class Location : MonoBehaviour
{
    /// <summary>Radius of the location's outdoor area.</summary>
    public float m_exteriorRadius = 20f;
}
