/*
 * Looks up an enum member by exact, case-sensitive name through reflection and returns its boxed
 * value, or null when no public static field has that name.
 */
using System;
using System.Reflection;

namespace SYMERIX.OpenInstaller.XmlConfiguration
{
    public class EnumEx
    {
        internal static object Parse(Type enumType, string text)
        {
            FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (FieldInfo field in fields)
            {
                if (field.Name == text)
                    return field.GetValue(enumType);
            }

            return null;
        }
    }
}
