// Stand-in for the game's HoverText: a fixed name shown when an object is aimed at.
using UnityEngine;

public partial class HoverText : MonoBehaviour
{
    public string m_text = "";
}
