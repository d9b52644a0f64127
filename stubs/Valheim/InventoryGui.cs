// Stand-in for the game's InventoryGui: the inventory and crafting window. It lists the recipes the player can make here, crafts the chosen one after m_craftDuration (DoCrafting), splits the player's stacks, and shows an opened container.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    /// <summary>Seconds a craft takes after Craft is pressed.</summary>
    public float m_craftDuration = 1f;

    private Recipe m_craftRecipe;
    private readonly List<Recipe> m_availableRecipes = new List<Recipe>();
    private float m_craftTimer = -1f;
    private bool m_visible;
    private Container m_currentContainer;
    /// <summary>Every upgrade rolls from this seed, so the same try gives the same outcome.</summary>
    private const int UpgradeRollSeed = 12345;
    private GameObject m_panel;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (m_craftTimer < 0f) return;
        m_craftTimer += Time.deltaTime;
        if (m_craftTimer < m_craftDuration) return;
        m_craftTimer = -1f;
        if (Player.m_localPlayer) DoCrafting(Player.m_localPlayer);
    }

    public bool IsVisible() => m_visible;

    /// <summary>Opens the window, showing container when one is given.</summary>
    public void Show(Container container)
    {
        m_visible = true;
        m_currentContainer = container;
        UpdateCraftingPanel();
    }

    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_craftTimer = -1f;
        if (m_panel) Destroy(m_panel);
        if (Player.m_localPlayer) Player.m_localPlayer.SetCraftingStation(null);
    }

    public Container GetCurrentContainer() => m_currentContainer ? m_currentContainer : null;

    /// <summary>Rows of the player grid the window shows; there is no window to resize.</summary>
    public void SetInventorySize(int rows)
    {
    }

    /// <summary>Rebuilds the recipe list from the player's available recipes; a chosen recipe no
    /// longer listed is dropped.</summary>
    public void UpdateCraftingPanel(bool focusView = false)
    {
        m_availableRecipes.Clear();
        Player player = Player.m_localPlayer;
        if (player) player.GetAvailableRecipes(m_availableRecipes);
        if (m_craftRecipe != null && !m_availableRecipes.Contains(m_craftRecipe)) m_craftRecipe = null;
        if (m_visible) BuildPanel();
    }

    /// <summary>The open window as uGUI buttons: a recipe each (the chosen one marked), Craft, Split
    /// (half) for each of the player's stacks, Close.</summary>
    private void BuildPanel()
    {
        if (m_panel) Destroy(m_panel);
        m_panel = new GameObject("InventoryGui panel");
        m_panel.AddComponent<Canvas>();
        foreach (Recipe recipe in m_availableRecipes)
            AddButton((recipe == m_craftRecipe ? "> " : "") + "Recipe " + Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name), () => SetRecipe(recipe));
        AddButton("Craft", () => OnCraftPressed());
        Inventory inventory = Player.m_localPlayer ? Player.m_localPlayer.GetInventory() : null;
        if (inventory != null)
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                if (item.m_stack > 1) AddButton("Split " + Localization.instance.Localize(item.m_shared.m_name) + " x" + item.m_stack, () => { if (inventory.SplitStack(item, item.m_stack / 2)) BuildPanel(); });
        AddButton("Close", Hide);
    }

    private void AddButton(string caption, UnityEngine.Events.UnityAction click)
    {
        var button = new GameObject(caption).AddComponent<Button>();
        button.transform.SetParent(m_panel.transform, false);
        button.onClick.AddListener(click);
        var text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        text.transform.SetParent(button.transform, false);
        text.text = caption;
    }

    public void SetRecipe(Recipe recipe)
    {
        m_craftRecipe = recipe;
        if (m_visible) BuildPanel();
    }

    /// <summary>Starts crafting the chosen recipe; false when nothing is chosen or the player lacks
    /// what it needs.</summary>
    public bool OnCraftPressed()
    {
        Player player = Player.m_localPlayer;
        if (!player || m_craftRecipe == null) return false;
        if (!player.HaveRequirements(m_craftRecipe, false, FindUpgradable(player, m_craftRecipe)?.m_quality + 1 ?? 1, 1))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return false;
        }
        m_craftTimer = 0f;
        if (m_craftDuration <= 0f)
        {
            m_craftTimer = -1f;
            DoCrafting(player);
        }
        return true;
    }

    /// <summary>Makes the chosen recipe: at an upgrader station an owned item of that kind is
    /// upgraded one quality (success by the upgrade chance of the upgrader resources, else it may
    /// break by their break chance; with none to upgrade nothing is made); elsewhere a new item
    /// is made from the resources.</summary>
    private void DoCrafting(Player player)
    {
        Recipe recipe = m_craftRecipe;
        if (!player || recipe == null || !recipe.m_item) return;
        Inventory inventory = player.GetInventory();
        ItemDrop.ItemData upgrade = FindUpgradable(player, recipe);
        int quality = upgrade != null ? upgrade.m_quality + 1 : 1;
        if (upgrade == null && player.GetCurrentCraftingStation() is CraftingStation station && station.m_upgrader)
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return;
        }
        if (!player.HaveRequirements(recipe, false, quality, 1)) return;
        if (upgrade != null)
        {
            float chance = 0f, breakChance = 0f;
            foreach (Piece.Requirement req in recipe.m_resources)
            {
                if (req == null || !req.m_upgraderResource || !req.m_resItem) continue;
                chance += req.m_resItem.m_itemData.m_shared.m_upgradeChance;
                breakChance = Mathf.Max(breakChance, req.m_resItem.m_itemData.m_shared.m_breakChance);
            }
            player.ConsumeResources(recipe.m_resources, quality, -1, 1);
            var random = new System.Random(UpgradeRollSeed);
            if (random.NextDouble() < chance)
            {
                upgrade.m_quality = quality;
                upgrade.m_durability = upgrade.GetMaxDurability();
                player.Message(MessageHud.MessageType.Center, "Upgraded " + upgrade.m_shared.m_name + " to quality " + quality);
            }
            else if (random.NextDouble() < breakChance)
            {
                player.UnequipItem(upgrade);
                inventory.RemoveItem(upgrade);
                player.Message(MessageHud.MessageType.Center, "The upgrade failed and " + upgrade.m_shared.m_name + " broke");
            }
            else player.Message(MessageHud.MessageType.Center, "The upgrade failed");
        }
        else
        {
            ItemDrop.ItemData item = recipe.m_item.m_itemData.Clone();
            item.m_dropPrefab = recipe.m_item.gameObject;
            item.m_stack = Mathf.Max(1, recipe.m_amount);
            item.m_quality = 1;
            item.m_durability = item.GetMaxDurability();
            item.m_crafterID = player.GetPlayerID();
            item.m_crafterName = player.GetPlayerName();
            item.m_worldLevel = Game.m_worldLevel;
            item.m_pickedUp = true;
            if (!inventory.CanAddItem(item, item.m_stack))
            {
                player.Message(MessageHud.MessageType.Center, "$inventory_full");
                return;
            }
            player.ConsumeResources(recipe.m_resources, quality, -1, 1);
            inventory.AddItem(item);
            player.Message(MessageHud.MessageType.TopLeft, "Crafted " + item.m_shared.m_name, item.m_stack);
        }
        player.RaiseSkill(Skills.SkillType.Crafting, 1f);
        UpdateCraftingPanel();
    }

    /// <summary>At an upgrader station, an owned item of the recipe's kind below its maximum quality.</summary>
    private static ItemDrop.ItemData FindUpgradable(Player player, Recipe recipe)
    {
        CraftingStation station = player.GetCurrentCraftingStation();
        if (!station || !station.m_upgrader) return null;
        foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            if (item.m_shared.m_name == recipe.m_item.m_itemData.m_shared.m_name && item.m_quality < item.m_shared.m_maxQuality) return item;
        return null;
    }
}
