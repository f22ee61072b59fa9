/*
 * Transliterates Cyrillic letters through a lowercase lookup table, keeps the capital of an
 * uppercase letter on the first Latin letter, and passes every unmapped character through
 * unchanged.
 */
using System.Collections.Generic;
using System.Text;

namespace lk.Core
{
    /// <summary>Writes Russian text in Latin letters; other characters stay as they are.</summary>
    public class TranslitHelper
    {
        /// <summary>
        /// Keys are lowercase only, so callers lower the character before lookup; the hard and soft
        /// signs map to "", so they vanish.
        /// </summary>
        static readonly Dictionary<char, string> letters = new Dictionary<char, string>
        {
            {'а',"a"},{'б',"b"},{'в',"v"},{'г',"g"},{'д',"d"},{'е',"e"},{'ё',"e"},{'ж',"zh"},{'з',"z"},
            {'и',"i"},{'й',"y"},{'к',"k"},{'л',"l"},{'м',"m"},{'н',"n"},{'о',"o"},{'п',"p"},{'р',"r"},
            {'с',"s"},{'т',"t"},{'у',"u"},{'ф',"f"},{'х',"kh"},{'ц',"ts"},{'ч',"ch"},{'ш',"sh"},{'щ',"shch"},
            {'ъ',""},{'ы',"y"},{'ь',""},{'э',"e"},{'ю',"yu"},{'я',"ya"}
        };

        public string Translit(string text)
        {
            var result = new StringBuilder();
            // Null input yields "".
            foreach (char c in text ?? "")
            {
                // Only the first Latin letter is capitalised: 'Щ' gives "Shch". Empty mappings
                // skip this, so latin[0] is never read on "".
                if (letters.TryGetValue(char.ToLower(c), out var latin))
                    result.Append(char.IsUpper(c) && latin.Length > 0 ? char.ToUpper(latin[0]) + latin.Substring(1) : latin);
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
