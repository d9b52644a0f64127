using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Reaches the game's non-public fields and methods by name. Members are looked up on the
    /// type and every base type, public or not, instance or static.
    /// </summary>
    internal static class Reflection
    {
        private const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        /// <summary>
        /// obj is the instance, or a Type for a static field. A null value gives default(T).
        /// </summary>
        internal static T Get<T>(object obj, string field)
        {
            FieldInfo info = Field(obj, field, out object target);
            object value = info.GetValue(target);
            return value == null ? default : (T)value;
        }

        /// <summary>
        /// An integer written to an enum field becomes that enum value, and a number written to a
        /// field of another numeric type is converted.
        /// </summary>
        internal static void Set(object obj, string field, object value)
        {
            FieldInfo info = Field(obj, field, out object target);
            info.SetValue(target, Convert(value, info.FieldType));
        }

        /// <summary>
        /// With argument types, the parameter types must match exactly. Without them (or with an
        /// empty list) the parameterless overload is taken, else the only method of that name;
        /// several overloads and no types throw. Overrides count once, the most derived first.
        /// </summary>
        internal static MethodInfo Method(Type type, string name, params Type[] args)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            var found = new List<MethodInfo>();
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                    if (m.Name == name && !found.Any(f => f.GetBaseDefinition() == m.GetBaseDefinition()))
                        found.Add(m);
            if (args != null && args.Length > 0)
            {
                MethodInfo exact = found.FirstOrDefault(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(args));
                if (exact == null)
                    throw new MissingMethodException("Method " + type.FullName + "." + name + "(" +
                        string.Join(", ", args.Select(a => a == null ? "null" : a.Name)) + ") not found.");
                return exact;
            }
            MethodInfo parameterless = found.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (parameterless != null) return parameterless;
            if (found.Count == 1) return found[0];
            if (found.Count == 0) throw new MissingMethodException("Method " + type.FullName + "." + name + " not found.");
            throw new InvalidOperationException("Method " + type.FullName + "." + name + " has " + found.Count +
                " overloads; give the argument types.");
        }

        private static FieldInfo Field(object obj, string name, out object target)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            Type type = obj as Type ?? obj.GetType();
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo info = t.GetField(name, Declared);
                if (info == null) continue;
                if (!info.IsStatic && obj is Type)
                    throw new InvalidOperationException("Field " + type.FullName + "." + name + " needs an instance.");
                target = info.IsStatic ? null : obj;
                return info;
            }
            throw new MissingFieldException("Field " + type.FullName + "." + name + " not found.");
        }

        private static object Convert(object value, Type fieldType)
        {
            if (value == null || fieldType.IsInstanceOfType(value)) return value;
            if (fieldType.IsEnum)
                return value is string text ? Enum.Parse(fieldType, text, true) : Enum.ToObject(fieldType, value);
            if (value is IConvertible && (fieldType.IsPrimitive || fieldType == typeof(decimal)))
                return System.Convert.ChangeType(value, fieldType, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
