using System.Text;
using gardaNix.Common.Enums;
using Newtonsoft.Json;

namespace gardaNix.Common.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// The hex digits of the text's UTF-8 bytes, cut or padded with zeros to the given number of
        /// digits.
        /// </summary>
        public static string ToHex(this string text, int digits)
        {
            var builder = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(text ?? string.Empty))
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString().PadRight(digits, '0').Substring(0, digits);
        }

        public static T FromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>
        /// The stored protocol name that a UI protocol stands for; Default stands for UDP.
        /// </summary>
        public static string ToMappedProtocolName(this ProtocolUI protocol)
            => (protocol == ProtocolUI.Default ? ProtocolUI.UDP : protocol).ToString();
    }
}
