/*
 * Manages per-prefab item spawn presets that set quality, crafter and stat overrides on spawned
 * items. The overrides are kept as JSON in each item's custom data, and Harmony patches make such
 * items stack only with items whose metadata matches. Further patches keep each item's altered
 * SharedData through loading, network reads and cloning. Teleport bookmarks are kept per world in
 * a JSON file. Plugin is the Unity component that builds the feature objects, loads settings,
 * applies each patch class, runs queued actions and per-frame ticks in Update, and undoes its
 * changes on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Splatform;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
namespace ValheimAdminMenu {
/// <summary>
/// Preset lookup and creation over Settings.Data.spawnPresets, item configuration, and the per-item
/// SharedData swap that carries the knockback and backstab overrides.
/// </summary>
internal static class SpawnPresets {
 /// <summary>
 /// Bit i of ItemEdits.damageMask selects DamageFields[i] in MergeDamage, so this order must stay
 /// in step with the mask bits; e.g. mask 5 (bits 0 and 2) takes slash and pierce from the override
 /// and keeps the other eight fields from the vanilla values.
 /// </summary>
 internal static readonly string[] DamageFields=new[]{"m_slash","m_blunt","m_pierce","m_fire","m_frost","m_lightning","m_poison","m_spirit","m_chop","m_pickaxe"};
 /// <summary>
 /// Custom data key of an item's ItemEdits JSON.
 /// </summary>
 internal const string EditsKey="valheaven.item.v1";
 /// <summary>
 /// Returns the first preset whose prefab equals id, giving it fresh ItemEdits when its edits are
 /// null or invalid. With no match, a new preset is appended to a new array in settings, but
 /// nothing is saved here.
 /// </summary>
 internal static SpawnPreset Get(string id){var s=Plugin.Instance.Settings.Data;var p=s.spawnPresets.FirstOrDefault(x=>x!=null&&x.prefab==id);if(p!=null){if(p.edits==null||!p.edits.Valid())p.edits=new ItemEdits();return p;}
p=new SpawnPreset{prefab=id};s.spawnPresets=s.spawnPresets.Concat(new[]{p}).ToArray();return p;}
 /// <summary>
 /// With damageOverride off the vanilla damage comes back unchanged, and with mask 0 the override
 /// replaces every field. Otherwise the struct is boxed so reflection can set the chosen fields on
 /// the box, which is then unboxed; e.g. mask 8 (bit 3) copies only m_fire.
 /// </summary>
 internal static HitData.DamageTypes MergeDamage(HitData.DamageTypes vanilla,ItemEdits e){if(!e.damageOverride)return vanilla;if(e.damageMask==0)return e.damage;object dst=vanilla,src=e.damage;for(int i=0;i<DamageFields.Length;i++)if((e.damageMask&(1<<i))!=0){var f=typeof(HitData.DamageTypes).GetField(DamageFields[i]);f.SetValue(dst,f.GetValue(src));}return(HitData.DamageTypes)dst;}
 /// <summary>
 /// Returns null when the preset is disabled or no edit would change anything, a negative number
 /// counting as unset, so callers then write no custom data. Otherwise a JSON round trip yields a
 /// separate object, so later edits to the preset do not reach queued drops or items already made.
 /// </summary>
 internal static ItemEdits Snapshot(SpawnPreset p){var e=p.edits;if(!p.enabled||!e.damageOverride&&e.weight<0&&e.armor<0&&e.block<0&&e.maxDurability<0&&(!e.extraStats||e.knockback<0&&e.backstab<0))return null;return JsonUtility.FromJson<ItemEdits>(JsonUtility.ToJson(e));}
 /// <summary>
 /// Validates before touching the item, and needs a local player unless noCrafter is set. Quality
 /// is clamped to 1–99999. The item gets its own dictionary before the edits key changes, so
 /// whatever dictionary it held before stays as it was. ApplyShared must follow the key write
 /// because it reads the edits back from the item. Durability is set from GetMaxDurability last,
 /// once everything else is in place.
 /// </summary>
 internal static void Configure(ItemDrop.ItemData item,int quality,string crafter,bool noCrafter,ItemEdits edits){if(edits!=null&&!edits.Valid())throw new ArgumentException("Invalid item stat overrides.");item.m_quality=Mathf.Clamp(quality,1,99999);item.m_crafterName=noCrafter?"":(string.IsNullOrWhiteSpace(crafter)?Player.m_localPlayer.GetPlayerName():Rules.Text(crafter,30));item.m_crafterID=noCrafter?0:Player.m_localPlayer.GetPlayerID();item.m_customData=new Dictionary<string,string>(item.m_customData??new Dictionary<string,string>());if(edits!=null)item.m_customData[EditsKey]=JsonUtility.ToJson(edits);else item.m_customData.Remove(EditsKey);ApplyShared(item);item.m_cheated=false;item.m_pickedUp=true;item.m_worldLevel=Game.m_worldLevel;item.m_durability=item.GetMaxDurability();}
 /// <summary>
 /// Pairs the item's own SharedData with the modified copy it was given, so the copy can be
 /// recognized and undone.
 /// </summary>
 private sealed class SharedState{internal ItemDrop.ItemData.SharedData Original,Copy;}
 /// <summary>
 /// Weak keys: an entry lives only as long as its item, so discarded items need no removal here.
 /// </summary>
 private static readonly ConditionalWeakTable<ItemDrop.ItemData,SharedState> shared=new ConditionalWeakTable<ItemDrop.ItemData,SharedState>();
 /// <summary>
 /// First undoes an earlier swap, but only while the item still holds that copy, then reads the
 /// edits from the item's custom data. Only extraStats with knockback or backstab at zero or above
 /// gets a shallow MemberwiseClone, called through reflection. The override therefore lands on this
 /// item's own copy, never on the SharedData object it started with. A second call undoes and
 /// redoes the swap, ending in the same state.
 /// </summary>
 internal static void ApplyShared(ItemDrop.ItemData item){if(item?.m_shared==null)return;SharedState s;if(shared.TryGetValue(item,out s)&&item.m_shared==s.Copy)item.m_shared=s.Original;shared.Remove(item);var e=ItemEditor.Read(item);if(e==null||!e.extraStats||e.knockback<0&&e.backstab<0)return;var original=item.m_shared;var copy=(ItemDrop.ItemData.SharedData)typeof(object).GetMethod("MemberwiseClone",BindingFlags.Instance|BindingFlags.NonPublic).Invoke(original,null);if(e.knockback>=0)copy.m_attackForce=e.knockback;if(e.backstab>=0)copy.m_backstabBonus=e.backstab;item.m_shared=copy;shared.Add(item,new SharedState{Original=original,Copy=copy});}
 /// <summary>
 /// Where the source was swapped, the clone is pointed at the source's original SharedData.
 /// ApplyShared then builds the clone's own copy from its own custom data, so the two items never
 /// share one modified copy.
 /// </summary>
 internal static void RestoreClone(ItemDrop.ItemData source,ItemDrop.ItemData clone){SharedState s;if(shared.TryGetValue(source,out s))clone.m_shared=s.Original;ApplyShared(clone);}
 /// <summary>
 /// Equal only when quality, variant, crafter ID and crafter name match and both custom data maps
 /// hold the same pairs. A null map and an empty one both count 0 and compare equal, so items with
 /// different preset edits never match.
 /// </summary>
 internal static bool SameMetadata(ItemDrop.ItemData a,ItemDrop.ItemData b){if(a==null||b==null||a.m_quality!=b.m_quality||a.m_variant!=b.m_variant||a.m_crafterID!=b.m_crafterID||a.m_crafterName!=b.m_crafterName)return false;var x=a.m_customData;var y=b.m_customData;return (x?.Count??0)==(y?.Count??0)&&(x==null||x.All(k=>y!=null&&y.TryGetValue(k.Key,out var v)&&v==k.Value));}
 /// <summary>
 /// Adds fresh configured clones in stacks of at most the prefab's max stack size, which is taken
 /// as at least 1. What stays in item.m_stack after AddItem is taken as not added. The loop stops
 /// on a refusal or when nothing went in; e.g. if AddItem returns false after taking 20 of a 50
 /// stack, 20 is counted and the count placed so far is returned.
 /// </summary>
 internal static int Add(Inventory inv,GameObject prefab,int amount,int quality,string crafter,bool noCrafter,ItemEdits edits){int left=amount;while(left>0){var item=prefab.GetComponent<ItemDrop>().m_itemData.Clone();item.m_dropPrefab=prefab;Configure(item,quality,crafter,noCrafter,edits);item.m_stack=Math.Min(left,Math.Max(1,item.m_shared.m_maxStackSize));int wanted=item.m_stack;bool ok=inv.AddItem(item);int added=ok?wanted:wanted-item.m_stack;left-=added;if(!ok||added<=0)break;}return amount-left;}
 /// <summary>
 /// Spawns one ground instance per stack, 0.15 above the position; e.g. 120 with max 50 gives
 /// stacks of 50, 50 and 20. Each instance is configured and its stack set before ItemDrop's
 /// private Save is called through reflection, so Save stores the final values.
 /// </summary>
 internal static void Drop(GameObject prefab,Vector3 position,int amount,int quality,string crafter,bool noCrafter,ItemEdits edits){int max=Math.Max(1,prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize);int left=amount;while(left>0){var instance=UnityEngine.Object.Instantiate(prefab,position+Vector3.up*.15f,Quaternion.identity).GetComponent<ItemDrop>();Configure(instance.m_itemData,quality,crafter,noCrafter,edits);instance.m_itemData.m_stack=Math.Min(left,max);Reflection.Method(typeof(ItemDrop),"Save").Invoke(instance,null);left-=Math.Min(left,max);}}
 internal static void Save()=>Plugin.Instance.Settings.Save(false);
 /// <summary>
 /// Null entries are dropped too, and unlike Get this saves at once.
 /// </summary>
 internal static void Remove(string id){var s=Plugin.Instance.Settings.Data;s.spawnPresets=s.spawnPresets.Where(x=>x!=null&&x.prefab!=id).ToArray();Save();}
 internal static void Clear(){Plugin.Instance.Settings.Data.spawnPresets=Array.Empty<SpawnPreset>();Save();}
}
/// <summary>
/// Adds the metadata test to the game's type check, so stacking and every other IsSameType caller
/// treat items with different quality, crafter or custom data as different.
/// </summary>
[HarmonyPatch(typeof(ItemDrop.ItemData),nameof(ItemDrop.ItemData.IsSameType))]
internal static class PresetStackEqualityPatch {static void Postfix(ItemDrop.ItemData __instance,ItemDrop.ItemData other,ref bool __result){if(__result)__result=SpawnPresets.SameMetadata(__instance,other);}}
[HarmonyPatch]
internal static class PresetStackContextPatch {
 /// <summary>
 /// Per thread, and set only for the length of an add call, so at other times the stack postfixes
 /// see null and leave the game's result alone.
 /// </summary>
 [ThreadStatic] internal static ItemDrop.ItemData Incoming;
 /// <summary>
 /// Covers every public or private instance overload of those two names that has an ItemData
 /// parameter.
 /// </summary>
 static IEnumerable<MethodBase> TargetMethods()=>typeof(Inventory).GetMethods(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance).Where(m=>(m.Name=="AddItem"||m.Name=="CanAddItem")&&m.GetParameters().Any(p=>p.ParameterType==typeof(ItemDrop.ItemData)));
 /// <summary>
 /// The previous value goes into __state and the first ItemData argument becomes current; the
 /// finalizer puts the old value back even when the call throws, so a nested add restores the outer
 /// item.
 /// </summary>
 static void Prefix(object[] __args,out ItemDrop.ItemData __state){__state=Incoming;Incoming=__args.OfType<ItemDrop.ItemData>().FirstOrDefault();}
 static Exception Finalizer(Exception __exception,ItemDrop.ItemData __state){Incoming=__state;return __exception;}
}
/// <summary>
/// Only while an add is in progress, replaces the game's choice with the first item that
/// IsSameType, now metadata aware, accepts and that still has room.
/// </summary>
[HarmonyPatch(typeof(Inventory),"FindFreeStackItem")]
internal static class PresetFindStackPatch {static void Postfix(Inventory __instance,ref ItemDrop.ItemData __result){var source=PresetStackContextPatch.Incoming;if(source==null)return;__result=__instance.GetAllItems().FirstOrDefault(i=>i.IsSameType(source)&&i.m_stack<i.m_shared.m_maxStackSize);}}
/// <summary>
/// Sums free room only over stacks IsSameType accepts; e.g. matching stacks at 30/50 and 45/50 give
/// 20 + 5 = 25.
/// </summary>
[HarmonyPatch(typeof(Inventory),"FindFreeStackSpace")]
internal static class PresetStackSpacePatch {static void Postfix(Inventory __instance,ref int __result){var source=PresetStackContextPatch.Incoming;if(source==null)return;__result=__instance.GetAllItems().Where(i=>i.IsSameType(source)).Sum(i=>Math.Max(0,i.m_shared.m_maxStackSize-i.m_stack));}}
/// <summary>
/// An item read from a save package gets its override copy back from its custom data.
/// </summary>
[HarmonyPatch(typeof(ItemDrop.ItemData),"Load",new[]{typeof(ZPackage),typeof(ItemDrop.ItemData),typeof(Version.Item)})]
internal static class PresetLoadSharedPatch {static void Postfix(ItemDrop.ItemData itemData)=>SpawnPresets.ApplyShared(itemData);}
/// <summary>
/// The same for an item rebuilt from its network object data.
/// </summary>
[HarmonyPatch(typeof(ItemDrop),"LoadFromZDO")]
internal static class PresetNetworkSharedPatch {static void Postfix(ItemDrop.ItemData itemData)=>SpawnPresets.ApplyShared(itemData);}
[HarmonyPatch(typeof(ItemDrop.ItemData),nameof(ItemDrop.ItemData.Clone))]
internal static class PresetCloneSharedPatch {static void Postfix(ItemDrop.ItemData __instance,ItemDrop.ItemData __result)=>SpawnPresets.RestoreClone(__instance,__result);}
/// <summary>
/// Changes the game's ground auto-stack test from name inequality to IsSameType.
/// </summary>
[HarmonyPatch(typeof(ItemDrop),"AutoStackItems")]
internal static class PresetGroundStackPatch {
 /// <summary>
 /// True when the items must not stack, the same sense as the string inequality it replaces.
 /// </summary>
 static bool Different(ItemDrop.ItemData a,ItemDrop.ItemData b)=>!a.IsSameType(b);
 /// <summary>
 /// Finds a string op_Inequality whose operands were loaded by m_name field reads one and five
 /// instructions back; i&lt;8 keeps these backward reads in range. It blanks offsets 1, 2, 5 and 6,
 /// the two name reads and the instruction before each, so what the earlier loads left on the stack
 /// is passed to Different instead of two names.
 /// </summary>
 static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions){var code=instructions.ToList();int changed=0;for(int i=0;i<code.Count;i++){var method=code[i].operand as MethodInfo;if(method?.DeclaringType!=typeof(string)||method.Name!="op_Inequality"||i<8)continue;var a=code[i-1].operand as FieldInfo;var b=code[i-5].operand as FieldInfo;if(a?.Name!="m_name"||b?.Name!="m_name")continue;foreach(var off in new[]{1,2,5,6}){code[i-off].opcode=OpCodes.Nop;code[i-off].operand=null;}code[i].operand=AccessTools.Method(typeof(PresetGroundStackPatch),nameof(Different));changed++;}
 // Exactly one match is accepted. Any other count throws, so ApplyPatches logs this class as
 // failed while the other classes are still applied.
 if(changed!=1)throw new InvalidOperationException("Ground item stack compatibility check changed; refusing unsafe stacking patch.");return code;}
}
/// <summary>
/// Plain public fields for JsonUtility: one bucket per world name, each holding named positions.
/// </summary>
[Serializable] internal sealed class BookmarkStore {public int version=1;public List<BookmarkWorld> worlds=new List<BookmarkWorld>();}
[Serializable] internal sealed class BookmarkWorld {public string world="";public List<BookmarkEntry> entries=new List<BookmarkEntry>();}
[Serializable] internal sealed class BookmarkEntry {public float x,y,z;public string name="";}
/// <summary>
/// The store is read lazily once, and every change rewrites the whole file.
/// </summary>
internal static class TeleportBookmarks {
 private static BookmarkStore store;
 private static string PathName=>Path.Combine(AppPaths.Root,"Valheaven.bookmarks.json");
 /// <summary>
 /// The trimmed world name from ZNet, or "default" when there is no ZNet, the name is blank or the
 /// call throws, so bookmarks made outside a world share that bucket.
 /// </summary>
 internal static string CurrentWorld(){try{if(ZNet.instance!=null){string n=ZNet.instance.GetWorldName();if(!string.IsNullOrWhiteSpace(n))return n.Trim();}}catch{}return"default";}
 /// <summary>
 /// A missing file starts an empty store. An unreadable one throws and is read again on the next
 /// call, so no save replaces a file that could not be read.
 /// </summary>
 private static void Ensure(){if(store!=null)return;store=new BookmarkStore();try{if(File.Exists(PathName))JsonUtility.FromJsonOverwrite(File.ReadAllText(PathName),store);}catch(Exception e){store=null;throw new IOException("Bookmarks "+PathName+" could not be read: "+e.Message);}if(store.worlds==null)store.worlds=new List<BookmarkWorld>();}
 /// <summary>
 /// Writes a temporary file first, then File.Replace swaps it in and keeps the previous file as
 /// .bak, while the first save only moves it. A write that fails midway leaves the previous file
 /// untouched.
 /// </summary>
 private static void Save(){Ensure();var dir=Path.GetDirectoryName(PathName);if(!string.IsNullOrEmpty(dir))Directory.CreateDirectory(dir);string tmp=PathName+".tmp";File.WriteAllText(tmp,JsonUtility.ToJson(store,true));if(File.Exists(PathName))File.Replace(tmp,PathName,PathName+".bak");else File.Move(tmp,PathName);}
 /// <summary>
 /// World names match ignoring case. A missing bucket is created in memory and reaches the file
 /// only with the next save.
 /// </summary>
 private static BookmarkWorld WorldBucket(){Ensure();string world=CurrentWorld();var bucket=store.worlds.FirstOrDefault(w=>w!=null&&string.Equals(w.world,world,StringComparison.OrdinalIgnoreCase));if(bucket==null){bucket=new BookmarkWorld{world=world,entries=new List<BookmarkEntry>()};store.worlds.Add(bucket);}if(bucket.entries==null)bucket.entries=new List<BookmarkEntry>();return bucket;}
 /// <summary>
 /// Hides null and unnamed entries.
 /// </summary>
 internal static IEnumerable<BookmarkEntry> List()=>WorldBucket().entries.Where(e=>e!=null&&!string.IsNullOrWhiteSpace(e.name));
 /// <summary>
 /// Names match ignoring case after Rules.Text with 48, so saving under an existing name moves that
 /// bookmark and takes the new spelling.
 /// </summary>
 internal static void Add(string name,Vector3 pos){if(string.IsNullOrWhiteSpace(name))throw new ArgumentException("Enter a bookmark name.");if(!Rules.ValidPosition(pos))throw new ArgumentException("Position is out of range.");name=Rules.Text(name,48);var bucket=WorldBucket();var entry=bucket.entries.FirstOrDefault(e=>e!=null&&string.Equals(e.name,name,StringComparison.OrdinalIgnoreCase));if(entry==null){entry=new BookmarkEntry{name=name};bucket.entries.Add(entry);}entry.name=name;entry.x=pos.x;entry.y=pos.y;entry.z=pos.z;Save();Plugin.Instance.Report("Saved bookmark \""+name+"\" for world "+CurrentWorld()+".");}
 /// <summary>
 /// Only the current world's bucket is searched; nothing removed throws and skips the save.
 /// </summary>
 internal static void Remove(string name){if(WorldBucket().entries.RemoveAll(e=>e!=null&&string.Equals(e.name,name,StringComparison.OrdinalIgnoreCase))<=0)throw new ArgumentException("Bookmark not found.");Save();Plugin.Instance.Report("Removed bookmark \""+name+"\".");}
 /// <summary>
 /// Looks only in the current world's visible entries.
 /// </summary>
 internal static void Teleport(string name){var e=List().FirstOrDefault(x=>string.Equals(x.name,name,StringComparison.OrdinalIgnoreCase));if(e==null)throw new ArgumentException("Choose a bookmark.");Plugin.Instance.Features.Teleport(new Vector3(e.x,e.y,e.z));}
}
    /// <summary>
    /// The mod's start: the component the loader adds. It owns the feature objects, applies the
    /// Harmony patch classes one by one, drives the per-frame work and restores the game on
    /// destroy.
    /// </summary>
    public sealed class Plugin : MonoBehaviour
    {
        /// <summary>
        /// Also given to UnpatchAll, so teardown removes only patches made under this ID.
        /// </summary>
        private const string HarmonyId = "ValheimAdminMenu";

        /// <summary>
        /// Set in Awake, and cleared in OnDestroy only while it still points to that component.
        /// </summary>
        internal static Plugin Instance { get; private set; }

        /// <summary>
        /// True while the open menu holds the game's input, so features that steer stand still.
        /// </summary>
        internal static bool Capturing => Instance && Instance.Open && Instance.Settings.Data.blockGameInputs;

        internal Settings Settings { get; private set; }
        internal PlayerFeatures Features { get; private set; }
        internal PhaseFeatures Phase { get; private set; }
        internal ExpansionFeatures Expansion { get; private set; }
        internal Overlay Overlay { get; private set; }
        internal WorldTools World { get; private set; }
        internal MenuView Menu { get; private set; }

        /// <summary>
        /// The key that opens and closes the menu.
        /// </summary>
        internal KeyCode Hotkey { get; set; } = KeyCode.Insert;

        /// <summary>
        /// Non-finite values fall back to 1 and others are clamped to 0.7–1.6; e.g. 2 becomes 1.6.
        /// </summary>
        internal float UiScale
        {
            get { return uiScale; }
            set { uiScale = Rules.Finite(value) ? Mathf.Clamp(value, 0.7f, 1.6f) : 1f; }
        }

        /// <summary>
        /// Changed only through SetOpen.
        /// </summary>
        internal bool Open { get; private set; }

        /// <summary>
        /// Patch classes applied in Awake, and the names of those that failed.
        /// </summary>
        internal int PatchedClasses { get; private set; }
        internal readonly List<string> FailedPatchClasses = new List<string>();

        private float uiScale = 1f;
        private Harmony harmony;
        /// <summary>
        /// Filled by Enqueue, then copied and emptied at the start of each Update.
        /// </summary>
        private readonly List<Action> queue = new List<Action>();

        private void Awake()
        {
            Instance = this;
            Settings = new Settings();
            Features = new PlayerFeatures(this);
            Phase = new PhaseFeatures();
            Expansion = new ExpansionFeatures(this);
            Overlay = new Overlay(this);
            World = new WorldTools(this);
            Menu = new MenuView(this);
            // After the objects the saved menu key, window position and switches go into.
            Settings.Load();
            if (Settings.Data.rememberPlayer) Settings.ApplyCharacterToggles();
            ApplyPatches();
            // Unhooked again in OnDestroy.
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnSceneChanged;
        }

        /// <summary>
        /// The world went: effects and the overlay's finds go with it, the saved VFX choices are
        /// preselected again.
        /// </summary>
        private void OnSceneChanged(UnityEngine.SceneManagement.Scene old, UnityEngine.SceneManagement.Scene now)
        {
            VfxSuite.ResetSession();
            VfxSuite.LoadPrefs(Settings.Data.vfxWeapon, Settings.Data.vfxFeet, Settings.Data.vfxSelected);
            Overlay.Clear();
            Menu.ResetScene();
        }

        /// <summary>
        /// Class by class, so one class whose target changed (PresetGroundStackPatch refuses on
        /// purpose) leaves the others working.
        /// </summary>
        private void ApplyPatches()
        {
            harmony = new Harmony(HarmonyId);
            // Sorted by full name with ordinal comparison, so classes are applied in the same
            // order on every run.
            var types = typeof(Plugin).Assembly.GetTypes().Where(IsPatchClass).OrderBy(t => t.FullName, StringComparer.Ordinal);
            foreach (Type type in types)
            {
                try
                {
                    // A class counts as patched only when its whole processor succeeds.
                    harmony.CreateClassProcessor(type).Patch();
                    PatchedClasses++;
                    AppLog.Info("Patched " + type.Name);
                }
                catch (Exception e)
                {
                    FailedPatchClasses.Add(type.Name);
                    AppLog.Error("Patch " + type.Name + " failed: " + e.GetBaseException().Message);
                }
            }
            AppLog.Info("Applied " + PatchedClasses + " patch classes, " + FailedPatchClasses.Count + " failed.");
        }

        /// <summary>
        /// A type counts when it, or a method it declares itself, carries HarmonyPatch;
        /// DeclaredOnly leaves inherited methods out.
        /// </summary>
        private static bool IsPatchClass(Type type)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static |
                BindingFlags.Instance | BindingFlags.DeclaredOnly;
            return type.IsDefined(typeof(HarmonyPatch), false) ||
                type.GetMethods(all).Any(m => m.IsDefined(typeof(HarmonyPatch), false));
        }

        private void Update()
        {
            // Queued actions run before any tick this frame.
            RunQueued();
            Player player = Player.m_localPlayer;
            // A key pressed while a bind is being captured belongs to the bind, not to the menu or a hotkey.
            bool binding = Menu.BindingKey;
            Menu.PollKeybind();
            if (!binding)
            {
                if (Input.GetKeyDown(Hotkey) && !Menu.EditingText) SetOpen(!Open);
                else if (Open && Input.GetKeyDown(KeyCode.Escape) && !Menu.DismissOverlay()) SetOpen(false);
            }
            if (Open) Menu.Tick();
            if (!binding) HotkeyRegistry.Poll(this);
            Features.Tick(player);
            Phase.Tick(player);
            Phase.TickFarm(player);
            Settings.Tick(player);
            Expansion.Tick();
            Overlay.Tick();
            ViewControls.Tick();
            WaterControls.Tick();
            PlantEverything.Tick();
            VfxSuite.Tick(player);
            Release250.TickPastePreview();
            if (Phase.KeepRested) FeatureSuite.MaintainRested(player);
            Phase.TickLoot(player);
            Phase.TickCamera(player);
        }

        private void OnGUI()
        {
            Overlay.Draw();
        }

        /// <summary>
        /// Each step runs even when an earlier one fails, so everything the mod changed is put
        /// back.
        /// </summary>
        private void OnDestroy()
        {
            Teardown("features", () => Features?.Restore());
            Teardown("phase", () => Phase?.Restore());
            Teardown("expansion", () => Expansion?.Reset());
            Teardown("overlay", () => Overlay?.Clear());
            Teardown("fullbright", ViewControls.Clear);
            Teardown("walk on water", WaterControls.Clear);
            Teardown("plant everything", PlantEverything.Clear);
            Teardown("vfx", VfxSuite.ResetSession);
            Teardown("camera", () => Phase?.RestoreCamera());
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= OnSceneChanged;
            Teardown("paste preview", () => Release250.CancelPastePreview());
            Teardown("inventory capacity", InventoryCapacity.Reset);
            Teardown("menu", () => Menu?.Dispose());
            Teardown("patches", () => harmony?.UnpatchAll(HarmonyId));
            // Actions still queued are dropped without running.
            queue.Clear();
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Logs a failing step and returns, so the next step still runs.
        /// </summary>
        private static void Teardown(string what, Action step)
        {
            try { step(); }
            catch (Exception e) { AppLog.Error("Restoring " + what + " failed: " + e.GetBaseException().Message); }
        }

        /// <summary>
        /// Repeating the current state does nothing. Opening shows the menu before Open turns true.
        /// Closing clears Open first, then hides the menu, gives input back and saves when autoSave
        /// is on.
        /// </summary>
        internal void SetOpen(bool open)
        {
            if (open == Open) return;
            if (open)
            {
                Menu.Show();
                Open = true;
                return;
            }
            Open = false;
            Menu.Hide();
            Menu.RestoreInput();
            if (Settings.Data.autoSave) Settings.Save(false);
        }

        /// <summary>
        /// Logs the message; the menu shows it on its status line.
        /// </summary>
        internal void Report(string message)
        {
            AppLog.Info(message ?? "");
            Menu?.Status(message);
        }

        internal Player RequirePlayer()
        {
            Player player = Player.m_localPlayer;
            if (!player) throw new InvalidOperationException("No local player.");
            return player;
        }

        internal void RequireWorld()
        {
            if (!ZNet.instance || !ZNetScene.instance) throw new InvalidOperationException("No world is loaded.");
        }

        /// <summary>
        /// Runs the action at the start of a later Update, on the main thread; a failure is
        /// reported.
        /// </summary>
        internal void Enqueue(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            queue.Add(action);
        }

        /// <summary>
        /// Runs a copy after clearing the list, so actions that enqueue more run next frame instead
        /// of in this loop. A failing action is reported without stopping the rest.
        /// </summary>
        private void RunQueued()
        {
            if (queue.Count == 0) return;
            Action[] pending = queue.ToArray();
            queue.Clear();
            foreach (Action action in pending)
            {
                try { action(); }
                catch (Exception e) { Report(e.GetBaseException().Message); }
            }
        }

        /// <summary>
        /// Writes the hidden sets of every kind into a new espFilters array (Overlay rereads only
        /// a new array), rescans at once and saves.
        /// </summary>
        internal void OnEspFiltersChanged()
        {
            Settings.Data.espFilters = ((Overlay.Kind[])Enum.GetValues(typeof(Overlay.Kind)))
                .SelectMany(kind => Overlay.HiddenIn(kind).Select(id => new EspFilter { category = (int)kind, prefab = id })).ToArray();
            Overlay.Clear();
            Settings.Save(false);
        }

        /// <summary>
        /// Gives amount of the item with its preset by Phase.ItemSpawnMode: 0 the inventory, 1 the
        /// nearest chest, 2 the ground, 3 queued for the next kill (every kill while persistent).
        /// </summary>
        internal void SpawnItemNearPlayer(string id, int amount)
        {
            // Checked in order: the player, then the item prefab (null when ObjectDB is absent),
            // then the amount clamped to 1–9999.
            Player player = RequirePlayer();
            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(id) : null;
            if (!WorldTools.IsInventoryItem(prefab)) throw new ArgumentException("Select an inventory item.");
            amount = Mathf.Clamp(amount, 1, 9999);
            // Creates the preset if it is missing; edits stays null when the preset changes
            // nothing.
            SpawnPreset p = SpawnPresets.Get(id);
            ItemEdits edits = SpawnPresets.Snapshot(p);
            switch (Phase.ItemSpawnMode)
            {
                case 0:
                    World.Give(id, amount, p.quality, p.crafter, p.noCrafter, edits);
                    return;
                case 1:
                    // The accessible container nearest by squared distance within
                    // ChestInventory.Radius.
                    Container chest = ChestInventory.NearbyAccessible(player, ChestInventory.Radius)
                        .OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).FirstOrDefault();
                    if (!chest) throw new InvalidOperationException("No chest you can use within " + ChestInventory.Radius + " m.");
                    // May add fewer than amount, and the report shows both numbers.
                    int added = SpawnPresets.Add(chest.GetInventory(), prefab, amount, p.quality, p.crafter, p.noCrafter, edits);
                    Report("Added " + added + "/" + amount + " " + id + " to " + chest.GetHoverName() + ".");
                    return;
                case 2:
                    // Dropped 1.5 ahead of the player.
                    SpawnPresets.Drop(prefab, player.transform.position + player.transform.forward * 1.5f, amount, p.quality, p.crafter, p.noCrafter, edits);
                    Report("Dropped " + amount + " " + id + ".");
                    return;
                // Every mode other than 0, 1 and 2 queues the drop.
                default:
                    Phase.OnKillDrops.Add(new OnKillDrop { Prefab = id, Amount = amount, Quality = p.quality, Crafter = p.crafter, NoCrafter = p.noCrafter, Edits = edits });
                    Report("Queued " + amount + " " + id + (Phase.PersistentOnKillDrops ? " for every kill." : " for the next kill."));
                    return;
            }
        }

        internal void SpawnEntityNearPlayer(string id, int count, int level)
        {
            World.Spawn(id, count, level);
        }

        /// <summary>
        /// The game marks a character that turned a cheat on with the unique key "cheated".
        /// </summary>
        internal void ClearCharacterCheatFlag()
        {
            Player player = RequirePlayer();
            player.RemoveUniqueKeyValue("cheated");
            Report(L.Tf("toast.cheat_flag_cleared", player.GetPlayerName()));
        }
    }
}
