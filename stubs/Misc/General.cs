// Stand-in for the InShop engine: helpers of its Misc.General and SharedUtils namespaces.
using System;
using System.Globalization;
using System.Xml;
using Quaretix.InShop.DatabaseLayer;

namespace Quaretix.InShop.Misc.General
{
    public static class StaticFunctions
    {
        /// <summary>The child element of that name, else the attribute of that name.</summary>
        public static XmlNode GetNode(XmlNode node, string name)
        {
            return (XmlNode)node.SelectSingleNode(name) ?? (node.Attributes == null ? null : node.Attributes[name]);
        }

        public static object ConvertToSystemType(object value, Type type)
        {
            if (type == null) return value;
            if (value is string && ((string)value).Length == 0 && type != typeof(string)) return null;
            return DBEngine.ToType(value, type);
        }
    }

    public static class StringUtils
    {
        /// <summary>A hash code of the string that is the same in every process (FNV-1a).</summary>
        public static int GetHashCodeInvariant(string value)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in value ?? string.Empty) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }
    }
}

namespace Quaretix.InShop.SharedUtils
{
    public static class XmlFormatter
    {
        public static bool BoolParse(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static string Format(bool value) { return value ? "1" : "0"; }
    }
}
