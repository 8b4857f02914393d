/*
 * Converts between argument values and the strings sent in request items. Strings pass through
 * unchanged. Enums, nullables, Guids and other value types are parsed. Any other reference type
 * uses JSON.
 */
using ERPC.Helper;
using System;

namespace ERPC
{
    public class StringConvertValueHelper
    {
        public static object To(Type type, string value)
        {
            if (type == typeof(string))
                return value;

            if (type.IsValueType)
            {
                if (type.IsEnum)
                    return Enum.Parse(type, value, true);

                var underlyingType = Nullable.GetUnderlyingType(type);
                if (underlyingType != null)
                    return string.IsNullOrEmpty(value) ? null : To(underlyingType, value);

                if (type == typeof(Guid))
                    return Guid.Parse(value);

                // Convert.ChangeType uses the current culture, so text such as "1,5" depends on
                // the locale.
                return Convert.ChangeType(value, type);
            }
            if (value == null) return null;

            // Reference types other than string travel as JSON, and parse errors throw here.
            return JsonHelper.Deserialize(type, value);
        }

        public static string To(object obj)
        {
            if (obj == null)
                return null;
            if (obj is string)
                return obj.ToString();
            var type = obj.GetType();
            if (type.IsValueType)
            {
                if (type.IsEnum && obj is int)
                    return ((int)obj).ToString();
                // Enums normally go out as their names, which Enum.Parse on the other side
                // accepts.
                return obj.ToString();
            }
            return JsonHelper.Serialize(obj);
        }
    }
}
