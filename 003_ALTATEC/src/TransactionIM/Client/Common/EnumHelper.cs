/*
 * Extension methods that turn enum values into readable text. They use the DescriptionAttribute on
 * the enum member when there is one, and the member name otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Altatec.TransactionIM.Client.Common
{
    public static class EnumHelper
    {
        public static string GetDescription(this Enum eventEnum)
        {
            // A null value gives this fixed text instead of throwing.
            if (eventEnum == null) return "Invalid event";

            Type type = eventEnum.GetType();
            // A value with no named member, such as an undefined number, finds no member here and
            // falls through to ToString.
            var memInfo = type.GetMember(eventEnum.ToString());
            if (memInfo.Length > 0)
            {
                object[]? attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }

            return eventEnum.ToString();
        }

        public static Dictionary<string,string> GetEnumValuesWithDescription<T>(this T enumType) where T : Type
        {
            // Only a type whose direct base is Enum passes, so System.Enum itself or any non-enum
            // type throws.
            if (enumType.BaseType != typeof(Enum))
            {
                throw new ArgumentException("T must be of type System.Enum");
            }

            var results = new Dictionary<string, string>();

            foreach (var enumValue in Enum.GetValues(enumType))
            {
                string? enumLabel = Enum.GetName(enumType, enumValue);

                var field = enumType.GetField(enumLabel);

                if (field != null)
                {
                    if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attrib)
                        enumLabel = attrib.Description;
                }
                
                // The key is the value's ToString, which is the member name, and the value is the
                // description or that name. For example, a member Open described as "Is open" adds
                // Open -> Is open.
                results.Add(enumValue.ToString(), enumLabel);

            }

            return results;
        }
    }
}
