/*
 * Carries out the farming actions around the local player. Each one scans loaded objects and keeps
 * those that WorldTools.Nearby puts within a radius of the player: the shared world radius,
 * FarmHealRadius or AutoFeedRadius. It then calls the game's own Grow, Heal or MakePregnant on
 * each, counts only the changes that took, and reports that count through app.Report.
 */
using System.Linq;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static partial class Release250
    {
        /// <summary>Grows every loaded plant within the world radius now; decorations stay small.</summary>
        internal static void GrowNearbyPlants()
        {
            Plugin app = Plugin.Instance;
            app.RequireWorld();
            Vector3 center = app.RequirePlayer().transform.position;
            int grown = 0;
            foreach (Plant plant in WorldTools.Loaded<Plant>().Where(p => WorldTools.Nearby(p, center, app.World.Radius)))
                if (WorldTools.Own(plant.gameObject) && Reflection.Method(typeof(Plant), "Grow").Invoke(plant, null) is GameObject) grown++;
            app.Report($"Grew {grown} plants within {app.World.Radius:0} m.");
        }

        internal static void TameNearby() => Plugin.Instance.World.Tame();

        internal static void HealTames()
        {
            Plugin app = Plugin.Instance;
            Vector3 center = app.RequirePlayer().transform.position;
            int healed = 0;
            // Iterates over a copy of the character list, so changes to that list during the loop
            // cannot break the enumeration.
            foreach (Character c in Character.GetAllCharacters().ToArray())
                if (c && c is not Player && c.IsTamed() && !c.IsDead() && WorldTools.Nearby(c, center, FarmHealRadius) && c.GetHealth() < c.GetMaxHealth())
                {
                    // Heals exactly the missing amount, e.g. a tame at 25 of 40 health gets 15.
                    // Tames already at full health are skipped and not counted.
                    c.Heal(c.GetMaxHealth() - c.GetHealth());
                    healed++;
                }
            app.Report($"Healed {healed} tamed creatures within {FarmHealRadius:0} m.");
        }

        /// <summary>
        /// Makes the tame breedable animals this peer owns within the auto-feed radius pregnant;
        /// birth follows the game's own timing.
        /// </summary>
        internal static void SpeedBreeding()
        {
            Plugin app = Plugin.Instance;
            app.RequireWorld();
            Vector3 center = app.RequirePlayer().transform.position;
            int started = 0;
            foreach (Procreation p in WorldTools.Loaded<Procreation>())
            {
                Character c = p.GetComponent<Character>();
                ZNetView view = p.GetComponent<ZNetView>();
                // Skips anything that is not a live tame, is not owned by this peer, is already
                // pregnant, or is outside the radius.
                if (!c || !c.IsTamed() || c.IsDead() || !view || !view.IsOwner() || p.IsPregnant() || !WorldTools.Nearby(p, center, AutoFeedRadius)) continue;
                Reflection.Method(typeof(Procreation), "MakePregnant").Invoke(p, null);
                // Pregnancy is checked again after MakePregnant, so only the attempts that took
                // are counted.
                if (p.IsPregnant()) started++;
            }
            app.Report($"Made {started} of your tame animals within {AutoFeedRadius:0} m pregnant.");
        }
    }
}
