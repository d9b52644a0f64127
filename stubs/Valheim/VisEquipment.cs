// Stand-in for the game's VisEquipment: where equipped items show on the body. It holds the attach points (hands, head, back) and, per slot, a child object standing for the equipped item.
using UnityEngine;

public partial class VisEquipment : MonoBehaviour
{
    public Transform m_rightHand;
    public Transform m_leftHand;
    public Transform m_helmet;
    public Transform m_backMelee;
    public Transform m_backTwohandedMelee;
    public Transform m_backBow;
    public Transform m_backTool;
    public Transform m_backShield;

    private string m_rightItem = "";
    private string m_leftItem = "";
    private string m_helmetItem = "";
    private string m_chestItem = "";
    private string m_legItem = "";
    private string m_shoulderItem = "";
    private string m_utilityItem = "";
    private GameObject m_rightItemInstance;
    private GameObject m_leftItemInstance;
    private GameObject m_helmetItemInstance;
    private GameObject m_chestItemInstance;
    private GameObject m_legItemInstance;
    private GameObject m_shoulderItemInstance;
    private GameObject m_utilityItemInstance;

    private void Awake()
    {
        // Attach points left unset are created here as empty children at fixed local offsets. The
        // game's prefabs bring their own attach points instead.
        if (!m_rightHand) m_rightHand = AttachPoint("RightHand", new Vector3(0.35f, 1.1f, 0.2f));
        if (!m_leftHand) m_leftHand = AttachPoint("LeftHand", new Vector3(-0.35f, 1.1f, 0.2f));
        if (!m_helmet) m_helmet = AttachPoint("Helmet", new Vector3(0f, 1.75f, 0f));
        if (!m_backMelee) m_backMelee = AttachPoint("BackMelee", new Vector3(0.15f, 1.3f, -0.2f));
        if (!m_backTwohandedMelee) m_backTwohandedMelee = AttachPoint("BackTwohandedMelee", new Vector3(0f, 1.3f, -0.2f));
        if (!m_backBow) m_backBow = AttachPoint("BackBow", new Vector3(-0.15f, 1.3f, -0.2f));
        if (!m_backTool) m_backTool = AttachPoint("BackTool", new Vector3(0f, 1.1f, -0.2f));
        if (!m_backShield) m_backShield = AttachPoint("BackShield", new Vector3(0f, 1.2f, -0.25f));
    }

    private Transform AttachPoint(string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = localPosition;
        return go.transform;
    }

    public void SetRightItem(string name) => Set(ref m_rightItem, ref m_rightItemInstance, m_rightHand, name);
    public void SetLeftItem(string name) => Set(ref m_leftItem, ref m_leftItemInstance, m_leftHand, name);
    public void SetHelmetItem(string name) => Set(ref m_helmetItem, ref m_helmetItemInstance, m_helmet, name);
    public void SetChestItem(string name) => Set(ref m_chestItem, ref m_chestItemInstance, transform, name);
    public void SetLegItem(string name) => Set(ref m_legItem, ref m_legItemInstance, transform, name);
    public void SetShoulderItem(string name) => Set(ref m_shoulderItem, ref m_shoulderItemInstance, transform, name);
    public void SetUtilityItem(string name) => Set(ref m_utilityItem, ref m_utilityItemInstance, transform, name);

    /// <summary>Replaces a slot's item object with a new child named after the item (none for "").</summary>
    private static void Set(ref string current, ref GameObject instance, Transform attach, string name)
    {
        name = name ?? "";
        if (name == current && (instance || name.Length == 0)) return;
        current = name;
        if (instance) Destroy(instance);
        instance = null;
        if (name.Length == 0 || !attach) return;
        // Where the game shows the item's own model, this stub only adds an empty child named
        // after the item. Chest, legs, shoulders and utility hang it from the root.
        instance = new GameObject(name);
        instance.transform.SetParent(attach, false);
    }
}
