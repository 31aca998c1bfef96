/*
 * Steps through a rich text one visible character at a time, copying the tags met on the way and
 * keeping those still open, so the text taken so far can be closed into valid rich text. A sprite tag is
 * drawn as one character and has no closing tag.
 */
using System.Collections.Generic;
using System.Text;

namespace RichTextSubstringHelper
{
    public class RichTextSubStringMaker
    {
        private readonly string _text;
        private int _index;
        private readonly StringBuilder _taken = new StringBuilder();
        private readonly List<RichTextTag> _openTags = new List<RichTextTag>();

        public RichTextSubStringMaker(string text)
        {
            _text = text ?? "";
        }

        public bool IsConsumable()
        {
            return _index < _text.Length;
        }

        /// <summary>
        /// Steps over the tags ahead and takes the next visible character (or sprite); false when only tags were left.
        /// </summary>
        public bool Consume()
        {
            while (IsConsumable())
            {
                int tagEnd = _text[_index] == '<' ? _text.IndexOf('>', _index) : -1;
                if (tagEnd == -1)
                {
                    _taken.Append(_text[_index++]);
                    return true;
                }
                string tag = _text.Substring(_index + 1, tagEnd - _index - 1);
                _taken.Append(_text, _index, tagEnd - _index + 1);
                _index = tagEnd + 1;
                if (tag.StartsWith("/"))
                {
                    int openIndex = _openTags.FindLastIndex(t => "/" + t.tagName == tag);
                    if (openIndex != -1)
                    {
                        _openTags.RemoveAt(openIndex);
                    }
                }
                else if (tag.Split('=', ' ')[0] == "sprite")
                {
                    return true;
                }
                else
                {
                    _openTags.Add(new RichTextTag { tagName = tag.Split('=', ' ')[0] });
                }
            }
            return false;
        }

        /// <summary>
        /// The text taken so far, with the tags still open closed, innermost first.
        /// </summary>
        public string GetRichText()
        {
            StringBuilder richText = new StringBuilder().Append(_taken);
            for (int i = _openTags.Count - 1; i >= 0; i--)
            {
                richText.Append(_openTags[i].endTag);
            }
            return richText.ToString();
        }
    }
}
