// Stand-in for the Honeti I18N plug-in: looks keys up in the language file that ships with the game
// (Resources/Languages/English.txt, lines "^key=Text"); an unknown key comes back as it is.
using System;
using System.IO;
using System.Linq;

namespace Honeti
{
    public class I18N
    {
        public static I18N instance = new I18N();

        readonly System.Collections.Generic.Dictionary<string, string> texts =
            File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Languages", "English.txt"))
                .Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));

        public string getValue(string key) => texts.TryGetValue(key, out string text) ? text : key;
    }
}
