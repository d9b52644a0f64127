// Stand-in for the game's Recipe: which item a crafting station makes, how many, and from what.
using UnityEngine;

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    /// <summary>Null: craftable anywhere.</summary>
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    /// <summary>Any one of the resources is enough.</summary>
    public bool m_requireOnlyOneIngredient;

    /// <summary>The station level needed to make an item of that quality.</summary>
    public int GetRequiredStationLevel(int quality) => Mathf.Max(1, m_minStationLevel) + Mathf.Max(0, quality - 1);
}
