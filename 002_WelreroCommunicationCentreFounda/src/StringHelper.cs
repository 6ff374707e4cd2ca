/*
 * Returns text in a chosen casing style by one culture's casing rules, choosing the transformation
 * by a switch on the style.
 */
using System;
using System.Globalization;
using System.Text;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// The text in the given casing style, by the rules of the given culture; null stays null.
        /// </summary>
        public static string ChangeCase(string text, CasingStyle style, CultureInfo culture)
        {
            // Null and empty text come back as they are, so null stays null.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // A null culture falls back to the current thread culture.
            TextInfo textInfo = (culture ?? CultureInfo.CurrentCulture).TextInfo;
            switch (style)
            {
                case CasingStyle.Lower:
                    return textInfo.ToLower(text);
                case CasingStyle.Upper:
                    return textInfo.ToUpper(text);
                case CasingStyle.Title:
                    // The text is lowered first because ToTitleCase leaves words that are all
                    // upper-case unchanged, so "HELLO world" becomes "Hello World".
                    return textInfo.ToTitleCase(textInfo.ToLower(text));
                case CasingStyle.Toggle:
                    var toggled = new StringBuilder(text.Length);
                    foreach (char c in text)
                    {
                        // Characters that are not upper-case go through ToUpper, which leaves
                        // digits and punctuation as they are.
                        toggled.Append(char.IsUpper(c) ? textInfo.ToLower(c) : textInfo.ToUpper(c));
                    }
                    return toggled.ToString();
                // Any style not named above, Sentence included, takes this branch.
                default:
                    // Sentence: the first letter of the text and of each sentence upper-case.
                    var sentence = new StringBuilder(textInfo.ToLower(text));
                    bool startOfSentence = true;
                    for (int i = 0; i < sentence.Length; i++)
                    {
                        // The flag stays set over spaces and digits until the next letter, so "hi.
                        // 2 cats" becomes "Hi. 2 Cats".
                        if (startOfSentence && char.IsLetter(sentence[i]))
                        {
                            sentence[i] = textInfo.ToUpper(sentence[i]);
                            startOfSentence = false;
                        }
                        else if (sentence[i] == '.' || sentence[i] == '!' || sentence[i] == '?')
                        {
                            startOfSentence = true;
                        }
                    }
                    return sentence.ToString();
            }
        }
    }
}
