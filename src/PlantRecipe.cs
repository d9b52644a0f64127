using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Marks a cultivator build piece that PlantEverything added: Prefab is what gets planted, and
    /// Decorative plants are placed without growing.
    /// </summary>
    internal sealed class PlantRecipe : MonoBehaviour
    {
        public GameObject Prefab;
        public bool Decorative;
    }
}
