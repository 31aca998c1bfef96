/*
 * Extension methods that step a string through RichTextSubStringMaker to cut it, or to count its
 * steps.
 */
namespace RichTextSubstringHelper
{
    public static class StringExt
    {
        public static string RichTextSubString(this string text, int length)
        {
            var helper = new RichTextSubStringMaker(text);
            for (int i = 0; i < length; i++)
            {
                helper.Consume();
            }
            return helper.GetRichText();
        }

        public static int RichTextLength(this string text)
        {
            var helper = new RichTextSubStringMaker(text);
            int length = 0;
            while (helper.IsConsumable())
            {
                // Only steps for which Consume returns true add to the length.
                if (helper.Consume())
                {
                    length++;
                }
            }
            return length;
        }
    }

    class RichTextTag
    {
        public string tagName;
        /// <summary>
        /// Built on each read. For example, a tagName of b gives &lt;/b&gt;.
        /// </summary>
        public string endTag { get { return "</" + tagName + ">"; } }
    }
}
