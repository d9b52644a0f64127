// Stand-in for UnityEngine.ScriptableObject: a plain data object outside any scene.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type)) throw new ArgumentException("Type must derive from ScriptableObject.");
            // Unlike Unity, the new instance gets no Awake or OnEnable.
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }
    }
}
