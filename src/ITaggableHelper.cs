/*
 * Matches enum values against string tag lists by member name, and filters ITaggable objects with
 * their own TagMatch.
 */
using System.Collections.Generic;
using System;
using Game.Docs.Shared.Archetypes;

public static class ITaggableHelper
{
    public static bool TagMatch(Enum eValue, List<string> tags)
    {
        // For [Flags] enums, each declared member whose bits are all set in eValue is tested:
        // value 3 with members A=1 and B=2 checks "A" and "B", and a member equal to 0 always
        // passes this test.
        if (eValue.GetType().GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0)
        {
            Array flags_values = Enum.GetValues(eValue.GetType());
            Array flags_names = Enum.GetNames(eValue.GetType());

            for (int i = 0; i < flags_values.Length; i++)
            {
                int intVal = Convert.ToInt32(flags_values.GetValue(i));
                int intEnumValue = Convert.ToInt32(eValue);

                if ((intEnumValue & intVal) == intVal)
                {
                    string strName = Convert.ToString(flags_names.GetValue(i));
                    if (tags.Contains(strName))
                        return true;
                }
            }
        }
        else
        {
            return tags.Contains(eValue.ToString());
        }

        return false;
    }

    public static List<ITaggable> FilterListOfObjsByTags(List<ITaggable> list, List<string> tags)
    {
        // FindAll returns a new list and leaves the input unchanged.
        return list.FindAll(x => x.TagMatch(tags));
    }
}
