/*
 * HotkeyFeature describes a bindable menu action by id, label key, kind, delegates and key.
 * HotkeyBindData is its serializable form, pairing an id with a key code.
 */
using System;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal sealed class HotkeyFeature
    {
        internal string Id;
        internal string LabelKey;
        /// <summary>
        /// The label is looked up again on each read, so it follows the current language.
        /// </summary>
        internal string Label { get { return L.T(LabelKey); } }
        internal HotkeyKind Kind;
        internal Func<bool> Get;
        internal Action<bool> Set;
        internal Action Run;
        internal KeyCode Key;
    }

    [Serializable]
    public sealed class HotkeyBindData
    {
        public string id;
        /// <summary>
        /// The KeyCode is stored as its integer value.
        /// </summary>
        public int key;
    }
}
