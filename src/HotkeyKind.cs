namespace ValheimAdminMenu
{
    /// <summary>
    /// A Toggle flips a state when its key is pressed; an Action runs once.
    /// </summary>
    internal enum HotkeyKind
    {
        Toggle,
        Action
    }
}
