// Stand-in for the game's TerrainOp: a one-shot terrain change (level, raise, smooth, paint) that applies itself to the tiles under it on Awake and is gone.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class TerrainOp : MonoBehaviour
{
    [Serializable]
    public partial class Settings
    {
        public bool m_square;
        public bool m_level;
        public float m_levelRadius = 2f;
        public float m_levelOffset;
        public bool m_raise;
        public float m_raiseRadius = 2f;
        public float m_raiseDelta;
        public float m_raisePower;
        public bool m_smooth;
        public float m_smoothRadius = 2f;
        public float m_smoothPower = 3f;
        public bool m_paintCleared = true;
        public TerrainModifier.PaintType m_paintType = TerrainModifier.PaintType.Dirt;
        public float m_paintRadius = 2f;
        public float m_paintStrength = 1f;
        public bool m_paintHeightCheck;

        /// <summary>The widest radius any enabled part reaches.</summary>
        public float GetRadius()
        {
            float r = 0f;
            if (m_level) r = Mathf.Max(r, m_levelRadius);
            if (m_raise) r = Mathf.Max(r, m_raiseRadius);
            if (m_smooth) r = Mathf.Max(r, m_smoothRadius);
            if (m_paintCleared) r = Mathf.Max(r, m_paintRadius);
            return r;
        }
    }

    public Settings m_settings = new Settings();

    private void Awake()
    {
        if (ZNetView.m_forceDisableInit) return;
        var maps = new List<Heightmap>();
        Heightmap.FindHeightmap(transform.position, m_settings.GetRadius(), maps);
        foreach (Heightmap map in maps)
        {
            TerrainComp comp = map.GetAndCreateTerrainCompiler();
            if (comp) comp.ApplyOperation(this);
        }
        ZNetScene.Remove(gameObject);
    }
}
