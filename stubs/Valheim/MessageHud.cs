// Stand-in for the game's MessageHud: the messages the game shows the player go to the log.
using UnityEngine;

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        if (!string.IsNullOrEmpty(text)) Debug.Log("[Game] " + Localization.instance.Localize(text) + (amount > 1 ? " x" + amount : ""));
    }
}
