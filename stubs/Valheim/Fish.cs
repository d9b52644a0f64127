// Stand-in for the game's Fish: a fish swimming in the water; only its presence on a prefab matters here.
using UnityEngine;

public partial class Fish : MonoBehaviour
{
}
