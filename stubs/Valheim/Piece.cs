// Stand-in for the game's Piece: a buildable object's build data (name, category, cost, placement rules) and its creator.
using System;
using UnityEngine;

public partial class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc = 0,
        Crafting = 1,
        Building = 2,
        Furniture = 3,
        Farming = 4,
        Defense = 5,
        Storage = 6,
        Lighting = 7,
        Transport = 8,
        Max = 9,
        All = 100
    }

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        /// <summary>Needed only when upgrading an item at an upgrader station.</summary>
        public bool m_upgraderResource;

        /// <summary>The amount for crafting (quality 1) or for upgrading to qualityLevel.</summary>
        public int GetAmount(int qualityLevel)
        {
            return qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
        }
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_enabled = true;
    public PieceCategory m_category = PieceCategory.Misc;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public string m_dlc = "";
    public bool m_groundOnly;
    public bool m_groundPiece;
    public bool m_cultivatedGroundOnly;
    public Heightmap.Biome m_onlyInBiome = Heightmap.Biome.None;
    public float m_spaceRequirement;
    public bool m_noClipping;
    public bool m_canBeRemoved = true;
    public bool m_notOnWood;
    public bool m_vegetationGroundOnly;
    /// <summary>The build tool's repair entry: using it repairs the piece under the crosshair instead of placing.</summary>
    public bool m_repairPiece;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void SetCreator(long uid)
    {
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }

    public long GetCreator() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L) : 0L;

    /// <summary>Drops the recoverable build materials at the piece, as item objects on the ground.</summary>
    public void DropResources()
    {
        if (m_resources == null) return;
        int slot = 0;
        foreach (Requirement req in m_resources)
        {
            if (req == null || !req.m_resItem || !req.m_recover || req.m_amount <= 0) continue;
            DropTable.SpawnItem(req.m_resItem.gameObject, req.m_amount, transform.position + Vector3.up * 0.5f, slot++);
        }
    }
}
