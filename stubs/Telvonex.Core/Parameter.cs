// Stand-in for the maker's core library (not available here): argument checks as src/ calls them.
using System;

namespace Telvonex.Core.Contracts
{
    internal static class Parameter
    {
        public static void RequiresNotNull(object value, string name = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void Requires(bool condition, string name = null)
        {
            if (!condition)
            {
                throw new ArgumentException("Precondition failed", name);
            }
        }
    }
}
