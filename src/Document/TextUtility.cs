/*
 * Splits text into words by first stripping rich-text tags with ClearTags, then cutting the text
 * on spaces, punctuation, line breaks and quote marks next to spaces. ClearTags chains
 * RemoveDynamicTags for tags that take a value, such as <size=20>, and RemoveTags for plain tags,
 * such as <b>. Both also remove the matching closing tags.
 */
using System.Collections.Generic;

namespace Grammarian.Document
{
    public static class TextUtility
    {
        /// <summary>
        /// An apostrophe counts as a separator only next to a space, so "don't" stays one word
        /// while the quotes in " 'yes' " are dropped. Split uses RemoveEmptyEntries, so runs of
        /// separators leave no empty words.
        /// </summary>
        public static readonly List<string> SEPARATORS = new List<string>()
        {
            System.Environment.NewLine,"\n",

            " '","' "," ' ", " ",
            "~","`","!","@","#","$","%","^","&","*",
            "(",")","_","+","=","{","}","\\",":",";","\"","<",">",".",",","/","?","–","—",
        };

        public static List<string> GetWords(string source)
        {
            List<string> returnedStrings = new List<string>();
            // A leading separator of the text without its tags is returned as its own entry. For
            // example, "\"Hi" gives ["\"", "Hi"]. Texts of one character or none never add it.
            string cleanedString = ClearTags(source);
            string firstString = cleanedString.Length <= 1 ? "" : cleanedString[0].ToString();

            if(SEPARATORS.Contains(firstString))
            {
                returnedStrings.Add(firstString);
            }

            returnedStrings.AddRange(cleanedString.Split(SEPARATORS.ToArray(), System.StringSplitOptions.RemoveEmptyEntries));

            return returnedStrings;
        }
        /// <summary>
        /// Tags are found only in these exact forms and with matching case, so "&lt;B&gt;" or
        /// "&lt;b &gt;" stay in the text, and angle-bracket text with other names is kept.
        /// </summary>
        public static string ClearTags(string input)
        {
            input = RemoveDynamicTags(input, "color");

            input = RemoveTags(input, "b");
            input = RemoveTags(input, "i");

            input = RemoveDynamicTags(input, "align");
            input = RemoveDynamicTags(input, "size");
            input = RemoveDynamicTags(input, "cspace");
            input =  RemoveDynamicTags(input, "font");
            input = RemoveDynamicTags(input, "indent");
            input = RemoveDynamicTags(input, "line-height");
            input = RemoveDynamicTags(input, "line-indent");
            input = RemoveDynamicTags(input, "link");
            input = RemoveDynamicTags(input, "margin");
            input = RemoveDynamicTags(input, "margin-left");
            input = RemoveDynamicTags(input, "margin-right");
            input = RemoveDynamicTags(input, "mark");
            input = RemoveDynamicTags(input, "mspace");
            input = RemoveTags(input, "noparse");
            input = RemoveTags(input, "nobr");
            input = RemoveDynamicTags(input, "page");
            input = RemoveDynamicTags(input, "pos");
            input = RemoveDynamicTags(input, "space");
            input = RemoveDynamicTags(input, "sprite index");
            input = RemoveDynamicTags(input, "sprite name");
            input = RemoveDynamicTags(input, "sprite");
            input = RemoveDynamicTags(input, "style");
            input = RemoveDynamicTags(input, "voffset");
            input = RemoveDynamicTags(input, "width");

            input = RemoveTags(input, "u");
            input = RemoveTags(input, "s");
            input = RemoveTags(input, "sup");
            input = RemoveTags(input, "sub");
            input = RemoveTags(input, "allcaps");
            input = RemoveTags(input, "smallcaps");
            input = RemoveTags(input, "uppercase");

            return input;
        }
        /// <summary>
        /// Removes each "&lt;tag=...&gt;" through its first '&gt;', then every "&lt;/tag&gt;", so
        /// "&lt;size=20&gt;Hi&lt;/size&gt;" becomes "Hi". An opening tag written without '=' is not
        /// matched by the loop.
        /// </summary>
        public static string RemoveDynamicTags(string input, string tag)
        {
            int startIndex = -1;
            while(true)
            {
                startIndex = input.IndexOf("<" + tag + "=");
                if(startIndex == -1)
                {
                    break;
                }

                int endIndex = input.Substring(startIndex, input.Length - startIndex).IndexOf('>');
                if(endIndex > 0)
                {
                    input = input.Remove(startIndex, endIndex + 1);
                }
                else
                {
                    // An unclosed tag stays as text; no later tag of this name is closed either.
                    break;
                }
            }
            input = RemoveTags(input, tag, false);
            return input;
        }
        static string RemoveTags(string input, string tag, bool isStart = true)
        {
            while(true)
            {
                int startIndex = input.IndexOf(isStart ? "<" + tag + ">" : "</" + tag + ">");
                if(startIndex == -1)
                {
                    break;
                }
                // bool.GetHashCode is 1 for true and 0 for false, so this removes 3 characters for
                // "<b>" and 4 for "</b>".
                input = input.Remove(startIndex, 2 + tag.Length + (!isStart).GetHashCode());
            }

            // Removing the opening tags also removes every closing tag of that name.
            if(isStart)
            {
                input = RemoveTags(input, tag, false);
            }

            return input;
        }
    }
}
