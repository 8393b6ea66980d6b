using System;
using System.Collections.Generic;

namespace Framework.Utils
{
    /// <summary>
    /// Equality comparer for Guid keys, so dictionaries keyed by Guid do not box.
    /// </summary>
    public class GUID : IEqualityComparer<Guid>
    {
        public bool Equals(Guid x, Guid y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(Guid obj)
        {
            return obj.GetHashCode();
        }
    }

    public static class GuidEx
    {
        /// <summary>
        /// False, with Guid.Empty, for a null or malformed string.
        /// </summary>
        public static bool TryParse(string value, out Guid result)
        {
            return Guid.TryParse(value, out result);
        }
    }
}
