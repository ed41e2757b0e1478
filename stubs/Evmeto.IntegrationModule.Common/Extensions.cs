// Replacement for the maker's Evmeto.IntegrationModule.Common.Extensions, which no registry serves.
using System.Collections.Generic;

namespace Evmeto.IntegrationModule.Common.Extensions
{
    public static class CommonExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The value under the key, or null when the key is absent.
        /// </summary>
        public static string GetValueOrDefault(this IDictionary<string, string> dictionary, string key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : null;
        }
    }
}
