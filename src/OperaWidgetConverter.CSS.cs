using System.IO;

namespace Galnodex.Colorado
{
    internal partial class OperaWidgetConverter
    {
        /// <summary>
        /// Convert the css media queries of all css files.
        /// </summary>
        private void convertCSS()
        {
            foreach (string cssfile in cssFiles)
            {
                string content = File.ReadAllText(cssfile);
                string converted = changeCSS(content, cssfile);

                // save
                if (converted != content)
                    File.WriteAllText(cssfile, converted);
            }
        }
    }
}
