/*
 * Extension method that returns an enum value's Description attribute text, or its plain name when
 * the member has none.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace CloudConfig
{
    public static class EnumNameConverter
    {
        public static string GetDescription(this Enum en)
        {
            // An undefined number matches no member, so it falls back to ToString.
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            return en.ToString();
        }
    }
}
