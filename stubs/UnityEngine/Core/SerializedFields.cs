// Stand-in for Unity's serialized-field writing (engine): sets fields as the asset reader does, for the player and tests.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class SerializedFields
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Private and base-class fields, [field: SerializeField] properties by property name, FormerlySerializedAs names.
        public static void Set(Object target, string fieldName, object value)
        {
            if (!TrySet(target, fieldName, value, null))
            {
                throw new MissingFieldException(target.GetType().FullName, fieldName);
            }
        }

        internal static bool TrySet(object target, string name, object value, GameObject context)
        {
            Type type = target.GetType();
            for (Type t = type; t != null; t = t.BaseType)
            {
                // Any instance field matches, public or private, marked [SerializeField] or not;
                // Unity's serializer skips private fields without that attribute.
                FieldInfo field = t.GetField(name, Members) ?? t.GetField($"<{name}>k__BackingField", Members)
                    ?? t.GetFields(Members).FirstOrDefault(f => f.GetCustomAttributes<FormerlySerializedAsAttribute>().Any(a => a.oldName == name));
                if (field != null)
                {
                    field.SetValue(target, Convert(value, field.FieldType, context));
                    return true;
                }
            }
            // With no matching field, any property with a setter is used, though Unity's
            // serializer never writes properties.
            PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property?.SetMethod == null)
            {
                return false;
            }
            property.SetValue(target, Convert(value, property.PropertyType, context));
            return true;
        }

        internal static object Convert(object value, Type type, GameObject context)
        {
            if (value is JsonElement json)
            {
                return AssetReader.ReadValue(json, type, context);
            }
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, System.Convert.ToInt64(value));
            }
            if (value is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            Type from = value.GetType();
            MethodInfo implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
            if (implicitOperator != null)
            {
                return implicitOperator.Invoke(null, new[] { value });
            }
            if (value is IConvertible && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal)))
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            if (value is double number && type != typeof(double))
            {
                return Convert(number % 1 == 0 && Math.Abs(number) < int.MaxValue ? (int)number : (float)number, type, context);
            }
            throw new InvalidCastException($"Can't set a {type.Name} from {value} ({from.Name}).");
        }
    }
}
