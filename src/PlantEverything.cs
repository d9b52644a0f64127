/*
 * Adds free planting recipes to the Cultivator's piece table and manages the objects placed
 * through them. Tick builds the recipes, retrying at most every two seconds until it succeeds,
 * from network prefabs, world vegetation and the grown stages of staged plants. Clear takes them
 * out again and restores the table's removal flag, categories and labels as saved when they were
 * built. The Harmony patches send placement and removal of these recipes through Place and Remove,
 * waive their cost and keep placed plants healthy. Placed objects store an owner ID and a
 * decorative flag in their ZDO; an owner of zero means the object was not placed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
namespace ValheimAdminMenu
{
    internal static class PlantEverything
    {
        /// <summary>
        /// The original fields hold the table's state from before Tick changed it, and Clear writes
        /// that state back. nextTry is the earliest real time at which Tick may try its setup
        /// again.
        /// </summary>
        internal const string OwnerKey = "valheaven.planted.owner",DecorativeKey="valheaven.planted.decorative";static PieceTable table;static GameObject root;static bool originalRemoval;static List<Piece.PieceCategory> originalCategories;static List<string> originalLabels;static float nextTry;
        /// <summary>
        /// recipes lists every recipe object added to the table, so Clear removes exactly those.
        /// groups maps each of the four group labels to the category Tick gave it.
        /// </summary>
        static readonly List<GameObject> recipes=new List<GameObject>();static readonly Dictionary<string,Piece.PieceCategory> groups=new Dictionary<string,Piece.PieceCategory>();
        internal static bool Enabled=>Plugin.Instance&&Plugin.Instance.Settings.Data.plantEverything;
        /// <summary>
        /// True only for the local player, and only while an equipped item's drop prefab is named
        /// Cultivator.
        /// </summary>
        internal static bool UsingCultivator(Player player)=>player&&player==Player.m_localPlayer&&player.GetInventory().GetAllItems().Any(i=>i.m_equipped&&i.m_dropPrefab&&Utils.GetPrefabName(i.m_dropPrefab)=="Cultivator");
        internal static void Tick()
        {
            // When the feature is off, the recipes are torn down once if they were built.
            if(!Enabled){if(root)Clear();return;}
            // nextTry is set before the lookups below, so a failed lookup also waits two seconds
            // before the next try.
            if(root&&table||Time.realtimeSinceStartup<nextTry)return;nextTry=Time.realtimeSinceStartup+2f;
            if(!ObjectDB.instance||!ZNetScene.instance)return;GameObject cultivator=ObjectDB.instance.GetItemPrefab("Cultivator");if(!cultivator)return;
            table=cultivator.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;if(!table)return;
            // Copies parented under this inactive root stay inactive in the hierarchy, even after
            // SetActive(true) on each copy.
            root=new GameObject("Valheaven planting recipes");root.SetActive(false);
            originalRemoval=table.m_canRemovePieces;table.m_canRemovePieces=true;
            originalCategories=new List<Piece.PieceCategory>(table.m_categories);originalLabels=new List<string>(table.m_categoryLabels);
            groups.Clear();
            string[] names={"Harvestable plants","Crops","Trees","Decorative plants"};
            foreach(string name in names)
            {
                // Takes the lowest category value from 0 to 8 that the table does not yet use.
                // Each pick is added before the next loop, so the four labels get four different
                // values. First throws if none of 0–8 is free.
                Piece.PieceCategory category=Enumerable.Range(0,9).Select(i=>(Piece.PieceCategory)i).First(c=>!table.m_categories.Contains(c));
                groups[name]=category;table.m_categories.Add(category);table.m_categoryLabels.Add(name);
            }
            Sprite fallback=cultivator.GetComponent<ItemDrop>().m_itemData.GetIcon();
            var candidates=new List<GameObject>(ZNetScene.instance.m_prefabs);
            if(ZoneSystem.instance)candidates.AddRange(ZoneSystem.instance.m_vegetation.Where(v=>v.m_prefab).Select(v=>v.m_prefab));
            // ToArray takes a snapshot, so the grown prefabs added here are not expanded again.
            foreach(var p in candidates.Where(p=>p).ToArray())if(p.GetComponent<Plant>()is Plant staged&&staged.m_grownPrefabs!=null)candidates.AddRange(staged.m_grownPrefabs);
            // Keeps only networked prefabs and the first prefab of each name, sorted by name
            // without regard to case, so the menu order stays the same between builds.
            foreach(GameObject prefab in candidates.Where(p=>p&&p.GetComponent<ZNetView>()).GroupBy(p=>p.name).Select(g=>g.First()).OrderBy(p=>p.name,StringComparer.OrdinalIgnoreCase))
            {
                // Skips names that ZNetScene cannot resolve, because Place later creates the real
                // prefab.
                if(!ZNetScene.instance.GetPrefab(prefab.name))continue;
                var plant=prefab.GetComponent<Plant>();var pickable=prefab.GetComponentInChildren<Pickable>(true);
                bool hasTree=plant&&plant.m_grownPrefabs!=null&&plant.m_grownPrefabs.Any(p=>p&&p.GetComponent<TreeBase>());
                bool isTree=prefab.GetComponent<TreeBase>();
                bool harvestable=pickable&&pickable.m_itemPrefab&&NaturalCatalogRules.HarvestablePlant(pickable.m_itemPrefab.name);
                string group=NaturalCatalogRules.PlantGroup(plant,hasTree,isTree,harvestable,NaturalCatalogRules.DecorativePlant(prefab.name));
                // A null group from PlantGroup means the prefab gets no recipe.
                if(group==null)continue;
                AddRecipe(prefab,group=="Decorative plants",group,fallback);
                // A plant whose grown stage is a tree gets a second recipe in the decorative
                // group. For example, a sapling yields one entry in the group PlantGroup chose and
                // one marked "(decoration)".
                if(hasTree)AddRecipe(prefab,true,"Decorative plants",fallback);
            }
            // Invoked by reflection so the player's list of available pieces picks up the changed
            // table.
            if(Player.m_localPlayer)Reflection.Method(typeof(Player),"UpdateAvailablePiecesList").Invoke(Player.m_localPlayer,null);
        }
        static void AddRecipe(GameObject prefab,bool decorative,string group,Sprite fallback)
        {
            // The flag is set so the copy's ZNetView does not initialise. The finally block
            // restores the old value even if copying throws.
            bool original=ZNetView.m_forceDisableInit;ZNetView.m_forceDisableInit=true;
            try
            {
                GameObject recipe=UnityEngine.Object.Instantiate(prefab,root.transform,false);recipe.name="VHPlant_"+prefab.name+(decorative?"_Decorative":"");
                // Strips every behaviour except Piece, so the copy only serves as a menu entry and
                // placement ghost. DestroyImmediate removes them before Piece is set up.
                foreach(var x in recipe.GetComponentsInChildren<MonoBehaviour>(true))if(!(x is Piece))UnityEngine.Object.DestroyImmediate(x);
                var piece=recipe.GetComponent<Piece>()??recipe.AddComponent<Piece>();piece.enabled=true;piece.m_enabled=true;piece.m_category=groups[group];
                var plant=prefab.GetComponent<Plant>();
                var pickable=prefab.GetComponentInChildren<Pickable>(true);
                var harvest=pickable&&pickable.m_itemPrefab?pickable.m_itemPrefab.GetComponent<ItemDrop>():null;
                // The name comes from the plant's name, then the harvest item's name, then the
                // HoverText text. If all are blank, a friendly form of the prefab name is used.
                string rawName=plant?plant.m_name:harvest?harvest.m_itemData.m_shared.m_name:prefab.GetComponent<HoverText>()?.m_text;
                if(string.IsNullOrWhiteSpace(rawName))rawName=NaturalCatalogRules.FriendlyPrefabName(prefab.name);
                piece.m_name=(Localization.instance!=null?Localization.instance.Localize(rawName):rawName)+(decorative&&plant?" (decoration)":"");
                piece.m_description=decorative?(plant?"Stays small. Does not grow into a tree.":"A decoration for your garden."):(plant?"Grows normally after planting.":"Place this in your garden for free.");
                if(harvest&&harvest.m_itemData.GetIcon())piece.m_icon=harvest.m_itemData.GetIcon();
                piece.m_icon=piece.m_icon?piece.m_icon:fallback;
                // No resources, crafting station or DLC, so placing the recipe costs nothing.
                piece.m_resources=new Piece.Requirement[0];piece.m_craftingStation=null;piece.m_dlc="";
                piece.m_groundOnly=true;piece.m_groundPiece=true;piece.m_cultivatedGroundOnly=false;piece.m_onlyInBiome=Heightmap.Biome.None;
                piece.m_spaceRequirement=0f;piece.m_noClipping=false;piece.m_canBeRemoved=false;piece.m_notOnWood=false;piece.m_vegetationGroundOnly=false;
                // PlantRecipe links the ghost back to the real prefab. Place creates link.Prefab,
                // never the stripped copy.
                var link=recipe.AddComponent<PlantRecipe>();link.Prefab=prefab;link.Decorative=decorative;
                recipe.SetActive(true);recipes.Add(recipe);table.m_pieces.Add(recipe);
            }
            finally{ZNetView.m_forceDisableInit=original;}
        }
        /// <summary>
        /// Resetting nextTry lets Tick rebuild at once. The count reads 0 if Tick returned early
        /// because the feature is off or a lookup failed.
        /// </summary>
        internal static void Refresh(){Clear();nextTry=0f;Tick();Plugin.Instance.Report("Plant list refreshed: "+recipes.Count+" choices.");}
        internal static void Clear()
        {
            if(table)
            {
                // Removes only the recipes added here. Categories and labels are then replaced
                // with the saved copies.
                foreach(var recipe in recipes)table.m_pieces.Remove(recipe);
                table.m_canRemovePieces=originalRemoval;
                if(originalCategories!=null){table.m_categories.Clear();table.m_categories.AddRange(originalCategories);}
                if(originalLabels!=null){table.m_categoryLabels.Clear();table.m_categoryLabels.AddRange(originalLabels);}
            }
            // Destroying root also destroys every recipe copy parented under it.
            recipes.Clear();if(root)UnityEngine.Object.Destroy(root);root=null;table=null;
            if(Player.m_localPlayer)Reflection.Method(typeof(Player),"UpdateAvailablePiecesList").Invoke(Player.m_localPlayer,null);
        }
        internal static bool IsOurTable(PieceTable value)=>Enabled&&table&&table==value;
        /// <summary>
        /// Returns 0 when there is no component, no valid view, or no stored key.
        /// </summary>
        internal static long Owner(Component component){ZNetView view=component?component.GetComponent<ZNetView>():null;return view&&view.IsValid()?view.GetZDO().GetLong(OwnerKey,0L):0L;}
        internal static bool Decorative(Component component){ZNetView view=component?component.GetComponent<ZNetView>():null;return view&&view.IsValid()&&view.GetZDO().GetBool(DecorativeKey);}
        internal static void Place(Player player,PlantRecipe recipe,Vector3 pos,Quaternion rot)
        {
            // The checks run in order. Each failure throws a message, which PlantPlacementPatch
            // reports to the user.
            if(!Enabled||!UsingCultivator(player))throw new InvalidOperationException("Enable Plant Everything and equip the cultivator.");
            if(!PrivateArea.CheckAccess(pos,0f,true,true))throw new InvalidOperationException("Planting is blocked by a ward.");
            if(Vector3.Distance(player.transform.position,pos)>12f)throw new InvalidOperationException("Plant closer to your character.");
            // Casts down 2 m from 1 m above pos on the terrain layer, so pos must lie within about
            // 1 m of the ground. The plant is then snapped to the hit point.
            if(!Physics.Raycast(pos+Vector3.up,Vector3.down,out RaycastHit terrain,2f,LayerMask.GetMask("terrain"),QueryTriggerInteraction.Ignore))throw new InvalidOperationException("Plants require a terrain surface.");
            GameObject created=UnityEngine.Object.Instantiate(recipe.Prefab,terrain.point,rot);
            ZNetView view=created.GetComponent<ZNetView>();if(!view||!view.IsValid()){UnityEngine.Object.Destroy(created);throw new InvalidOperationException("Plant could not be networked.");}
            // These keys drive Owner, Decorative and the growth and health patches.
            var zdo=view.GetZDO();zdo.Set(OwnerKey,player.GetPlayerID());zdo.Set(DecorativeKey,recipe.Decorative);
            if(recipe.Decorative&&created.GetComponent<Plant>())
                zdo.Set(ZDOVars.s_plantTime,DateTime.MaxValue.Ticks);
            if(created.GetComponent<Plant>() is Plant plant)ConfigureGrowth(plant);
        }
        internal static void ConfigureGrowth(Plant plant)
        {
            // Only plants placed here, those with a nonzero owner, have their rules relaxed.
            if(Owner(plant)==0)return;
            plant.m_needCultivatedGround=false;plant.m_destroyIfCantGrow=false;plant.m_growRadius=0f;plant.m_tolerateCold=true;plant.m_tolerateHeat=true;
        }
        internal static bool Remove(Player player)
        {
            // Falls back to the main camera when GameCamera is missing.
            var camera=GameCamera.instance?GameCamera.instance.transform:Camera.main?.transform;
            if(!camera||!Physics.Raycast(camera.position,camera.forward,out RaycastHit hit,12f,LayerMask.GetMask("Default","static_solid","Default_small","piece","terrain"),QueryTriggerInteraction.Ignore))return false;
            ZNetView view=hit.collider.GetComponentInParent<ZNetView>();
            // Only objects whose stored owner matches this player can be removed. Anything else
            // returns false.
            if(!view||!view.IsValid()||view.GetZDO().GetLong(OwnerKey,0L)!=player.GetPlayerID())return false;
            if(Vector3.Distance(player.transform.position,view.transform.position)>12f||!PrivateArea.CheckAccess(view.transform.position,0f,true,true))return false;
            // Ownership must be held before Destroy. If the claim has not taken effect, the
            // removal fails.
            view.ClaimOwnership();if(!view.IsOwner())return false;
            view.Destroy();return true;
        }
    }
    [HarmonyPatch(typeof(PieceTable),"UpdateAvailable")]internal static class PlantRecipeListPatch{static void Prefix(PieceTable __instance,ref bool noPlacementCost){if(PlantEverything.IsOurTable(__instance))noPlacementCost=true;}}
    /// <summary>
    /// Requirements always pass for recipe pieces while the Cultivator is in use, since they carry
    /// no resources.
    /// </summary>
    [HarmonyPatch(typeof(Player),"HaveRequirements",new Type[]{typeof(Piece),typeof(Player.RequirementMode)})]internal static class PlantRequirementsPatch{static void Postfix(Player __instance,Piece piece,ref bool __result){if(PlantEverything.Enabled&&PlantEverything.UsingCultivator(__instance)&&piece&&piece.GetComponent<PlantRecipe>())__result=true;}}
    /// <summary>
    /// Returning false skips the game's placement for recipe pieces. Errors are reported to the
    /// user instead of being thrown.
    /// </summary>
    [HarmonyPatch(typeof(Player),"PlacePiece")]internal static class PlantPlacementPatch{static bool Prefix(Player __instance,Piece piece,Vector3 pos,Quaternion rot){var recipe=piece?piece.GetComponent<PlantRecipe>():null;if(!recipe)return true;try{PlantEverything.Place(__instance,recipe,pos,rot);}catch(Exception error){Plugin.Instance.Report(error.Message);}return false;}}
    /// <summary>
    /// With the feature on and the Cultivator equipped, the game's removal never runs, for any
    /// piece. The result comes only from Remove.
    /// </summary>
    [HarmonyPatch(typeof(Player),"RemovePiece")]internal static class PlantRemovalPatch{static bool Prefix(Player __instance,ref bool __result){if(!PlantEverything.Enabled||!PlantEverything.UsingCultivator(__instance))return true;__result=PlantEverything.Remove(__instance);return false;}}
    /// <summary>
    /// On each health update, an owned plant gets its growth rules reapplied and is set to Healthy,
    /// and the game's own check is skipped.
    /// </summary>
    [HarmonyPatch(typeof(Plant),"UpdateHealth")]internal static class PlantedHealthPatch{static bool Prefix(Plant __instance,ref Plant.Status ___m_status){if(PlantEverything.Owner(__instance)==0)return true;PlantEverything.ConfigureGrowth(__instance);___m_status=Plant.Status.Healthy;return false;}}
    [HarmonyPatch(typeof(Plant),"Grow")]internal static class PlantedGrowPatch
    {
        /// <summary>
        /// The owner is kept in __state for Postfix. Decorative plants skip Grow entirely.
        /// </summary>
        static bool Prefix(Plant __instance,out long __state){__state=PlantEverything.Owner(__instance);return !PlantEverything.Decorative(__instance);}
        /// <summary>
        /// Copies the owner to the grown object, so it keeps counting as placed here. For example,
        /// a sapling with owner 42 grows into a tree whose ZDO also gets 42.
        /// </summary>
        static void Postfix(GameObject __result,long __state){if(__state==0||!__result)return;ZNetView view=__result.GetComponent<ZNetView>();if(view&&view.IsValid())view.GetZDO().Set(PlantEverything.OwnerKey,__state);}
    }
}
