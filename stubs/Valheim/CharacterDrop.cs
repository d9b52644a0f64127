// Stand-in for the game's CharacterDrop: what a creature drops when it dies. GenerateDropList rolls each drop (chance, amount, times the level) and OnDeath puts the result on the ground.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public partial class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        /// <summary>Chance 0..1 that this drop happens.</summary>
        public float m_chance = 1f;
        /// <summary>The amount is multiplied by the creature's level.</summary>
        public bool m_levelMultiplier = true;
    }

    public List<Drop> m_drops = new List<Drop>();

    private Character m_character;

    private void Awake()
    {
        m_character = GetComponent<Character>();
    }

    /// <summary>The drops to make, each prefab with its amount. The roll is seeded by the
    /// creature's name and level, so it comes out the same on every run.</summary>
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var result = new List<KeyValuePair<GameObject, int>>();
        int level = m_character ? m_character.GetLevel() : 1;
        var random = new System.Random(Utils.GetPrefabName(gameObject).GetStableHashCode() ^ level);
        foreach (Drop drop in m_drops)
        {
            if (drop == null || !drop.m_prefab) continue;
            if (random.NextDouble() >= drop.m_chance) continue;
            int min = Mathf.Max(0, drop.m_amountMin), max = Mathf.Max(min, drop.m_amountMax);
            int amount = random.Next(min, max + 1);
            if (drop.m_levelMultiplier) amount *= level;
            if (amount > 0) result.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        return result;
    }

    public void OnDeath()
    {
        DropItems(GenerateDropList(), transform.position + Vector3.up * 0.5f, 0.5f);
    }

    /// <summary>Puts the drops on the ground around centerPos, split into full stacks.</summary>
    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea)
    {
        int slot = 0;
        foreach (var pair in drops)
        {
            GameObject prefab = pair.Key;
            if (!prefab) continue;
            ItemDrop template = prefab.GetComponent<ItemDrop>();
            int max = template ? Mathf.Max(1, template.m_itemData.m_shared.m_maxStackSize) : 1;
            int left = pair.Value;
            while (left > 0)
            {
                float angle = slot++ * 2.4f;
                Vector3 pos = centerPos + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * dropArea;
                GameObject go = Instantiate(prefab, pos, Quaternion.identity);
                ItemDrop drop = go.GetComponent<ItemDrop>();
                int amount = Mathf.Min(left, max);
                if (drop) drop.SetStack(amount);
                left -= drop ? amount : 1;
            }
        }
    }
}
