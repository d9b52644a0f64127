// Stand-in for the game's MessageHud: the messages the game shows the player, kept as text.
using System.Collections.Generic;
using UnityEngine;

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    private readonly List<string> m_messages = new List<string>();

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
        if (string.IsNullOrEmpty(text)) return;
        if (Localization.instance != null) text = Localization.instance.Localize(text);
        if (amount > 1) text += " x" + amount;
        m_messages.Add(text);
        if (m_messages.Count > 20) m_messages.RemoveAt(0);
    }

    /// <summary>The latest message, or "" when none was shown.</summary>
    public string GetLastMessage() => m_messages.Count > 0 ? m_messages[m_messages.Count - 1] : "";

    public List<string> GetMessages() => m_messages;
}
