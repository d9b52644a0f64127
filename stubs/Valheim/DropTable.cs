// Stand-in for the game's DropTable: weighted item drops (how many, which, what stack) and dropping them as item objects.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class DropTable
{
    [Serializable]
    public partial struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    /// <summary>Chance (0..1) that anything drops at all.</summary>
    public float m_dropChance = 1f;
    /// <summary>Each entry drops at most once.</summary>
    public bool m_oneOfEach;

    /// <summary>The drops with their stacks; the same table always rolls the same way.</summary>
    List<KeyValuePair<GameObject, int>> GetDropListItems()
    {
        var result = new List<KeyValuePair<GameObject, int>>();
        if (m_drops == null || m_drops.Count == 0) return result;
        var random = new System.Random(m_drops.Count * 7919 + m_dropMin * 31 + m_dropMax);
        if (random.NextDouble() > m_dropChance) return result;
        var pool = new List<DropData>(m_drops);
        int count = random.Next(Math.Min(m_dropMin, m_dropMax), Math.Max(m_dropMin, m_dropMax) + 1);
        for (int i = 0; i < count && pool.Count > 0; i++)
        {
            float total = 0f;
            foreach (DropData d in pool) total += Mathf.Max(0f, d.m_weight);
            int index = 0;
            if (total > 0f)
            {
                float pick = (float)random.NextDouble() * total;
                for (index = 0; index < pool.Count - 1; index++)
                {
                    pick -= Mathf.Max(0f, pool[index].m_weight);
                    if (pick < 0f) break;
                }
            }
            else index = random.Next(pool.Count);
            DropData drop = pool[index];
            if (m_oneOfEach) pool.RemoveAt(index);
            if (!drop.m_item) continue;
            int min = Math.Max(1, drop.m_stackMin), max = Math.Max(min, drop.m_stackMax);
            result.Add(new KeyValuePair<GameObject, int>(drop.m_item, random.Next(min, max + 1)));
        }
        return result;
    }

    /// <summary>Rolls the table and puts the drops on the ground around position.</summary>
    internal void DropItems(Vector3 position)
    {
        int slot = 0;
        foreach (var pair in GetDropListItems()) SpawnItem(pair.Key, pair.Value, position, slot++);
    }

    /// <summary>Gives user amount of the item; when it does not all fit, amount is spawned at spill.</summary>
    internal static void GiveItem(Humanoid user, ItemDrop drop, int amount, Vector3 spill)
    {
        ItemDrop.ItemData data = drop.m_itemData.Clone();
        data.m_stack = amount;
        data.m_dropPrefab = drop.gameObject;
        if (!user.GetInventory().AddItem(data)) SpawnItem(drop.gameObject, amount, spill, 0);
    }

    /// <summary>
    /// Instantiates an item prefab as one stack (or one object per unit when it has no ItemDrop),
    /// set out in a small ring so drops don't overlap.
    /// </summary>
    internal static void SpawnItem(GameObject prefab, int amount, Vector3 position, int slot)
    {
        if (!prefab || amount <= 0) return;
        float angle = slot * 137.5f * Mathf.PI / 180f;
        Vector3 pos = position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * (slot == 0 ? 0f : 0.5f);
        GameObject go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop && drop.m_itemData != null)
        {
            drop.SetStack(amount);
            return;
        }
        for (int i = 1; i < amount; i++) UnityEngine.Object.Instantiate(prefab, pos + Vector3.up * 0.2f * i, Quaternion.identity);
    }
}
