// Stand-in for the game's ZDOVars: the hashed keys of the ZDO values the world's objects keep.
public static partial class ZDOVars
{
    public static readonly int s_owner = Hash("owner");
    public static readonly int s_creator = Hash("creator");
    public static readonly int s_health = Hash("health");
    public static readonly int s_fuel = Hash("fuel");
    public static readonly int s_queued = Hash("queued");
    public static readonly int s_cheatedQueued = Hash("cheatedQueued");
    public static readonly int s_bakeTimer = Hash("bakeTimer");
    public static readonly int s_plantTime = Hash("plantTime");
    public static readonly int s_content = Hash("content");
    public static readonly int s_startTime = Hash("startTime");
    public static readonly int s_ready = Hash("ready");
    public static readonly int s_picked = Hash("picked");
    public static readonly int s_pickedTime = Hash("picked_time");
    public static readonly int s_level = Hash("level");
    public static readonly int s_enabled = Hash("enabled");
    public static readonly int s_permitted = Hash("permitted");
    public static readonly int s_operations = Hash("operations");
    public static readonly int s_scaleHash = Hash("scale");
    public static readonly int s_pregnant = Hash("pregnant");
    public static readonly int s_state = Hash("state");
    public static readonly int s_inUse = Hash("InUse");

    /// <summary>
    /// Goes through ZDO.Key rather than hashing directly, so these names also show in ZDO.ToString.
    /// The hash values are the same.
    /// </summary>
    static int Hash(string name) => ZDO.Key(name);
}
