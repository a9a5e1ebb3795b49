// Stand-in for Microsoft.JScript.GlobalObject of the .NET Framework (Mono has no Microsoft.JScript.dll
// and no registry serves it): only escape(), which does what JavaScript's escape() does.
using System;
using System.Text;

namespace Microsoft.JScript
{
    public class GlobalObject
    {
        // characters that escape() leaves as they are, beside letters and digits
        private const string unescaped = "@*_+-./";

        public static string escape(object @string)
        {
            string text = Convert.ToString(@string);
            StringBuilder result = new StringBuilder();
            foreach (char c in text)
            {
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || unescaped.IndexOf(c) >= 0)
                {
                    result.Append(c);
                }
                else if (c < 256)
                {
                    result.Append('%').Append(((int)c).ToString("X2"));
                }
                else
                {
                    result.Append("%u").Append(((int)c).ToString("X4"));
                }
            }
            return result.ToString();
        }
    }
}
