// Stand-in for the game's EffectArea: a marker of an area's kind (heat, fire, a player base) carried by effects; only its presence matters here.
using UnityEngine;

public partial class EffectArea : MonoBehaviour
{
}
