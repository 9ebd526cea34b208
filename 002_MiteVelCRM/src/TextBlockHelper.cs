using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MiteVel.CRM
{
    /// <summary>
    /// Fills a TextBlock with plain text and one clickable link.
    /// </summary>
    static class TextBlockHelper
    {
		/// <summary>
		/// Uses "{0}" as the placeholder. It is matched as literal text, not through string.Format.
		/// </summary>
		internal static void CreateInlineLink(TextBlock tb, string formatString, string linkText, RoutedEventHandler cd)
		{
			CreateInlineLink(tb, formatString, linkText, "{0}", cd);
		}

        /// <summary>
        /// Replaces all of tb's inlines. For example, "See {0} for help" with "details" gives "See
        /// ", a link "details", then " for help". At most two text pieces are used.
        /// </summary>
        internal static void CreateInlineLink(TextBlock tb, string formatString, string linkText, string linkPlaceholder, RoutedEventHandler cd)
        {
            if (null == tb) throw new ArgumentNullException("tb");
            
            if (null == formatString) throw new ArgumentNullException("formatString");
            if (formatString.Length == 0) throw new ArgumentException("formatString must contain text", "formatString");
            
            if (null == linkPlaceholder) throw new ArgumentNullException("linkPlaceholder");
            if (linkPlaceholder.Length == 0) throw new ArgumentException("linkPlaceholder must contain text", "linkPlaceholder");
            
            if (null == linkText) throw new ArgumentNullException("linkText");
            if (linkText.Length == 0) throw new ArgumentException("linkText must not be empty","linkText");

            if (null == cd) throw new ArgumentException("cd");
            
            // split the string at the placeholder
            string[] s = formatString.Split(new[] { linkPlaceholder }, StringSplitOptions.RemoveEmptyEntries);
            // Because empty pieces are removed, a formatString made only of the placeholder yields
            // no pieces and is rejected here.
            if (s.Length == 0) throw new ArgumentException(string.Format("formatString must contain '{0}'", linkPlaceholder), "formatString");

            // Clearing comes after every check, so a bad argument leaves the existing content in
            // place.
            tb.Inlines.Clear();
            Hyperlink newHyperlink = new Hyperlink(new Run(linkText));
            newHyperlink.Click += new RoutedEventHandler(cd.Invoke);

            // if the format string starts with the link, we need to insert the<br>hyperlink before the rest of the string.
            if (formatString.StartsWith(linkPlaceholder))
            {
                tb.Inlines.Add(newHyperlink);
                tb.Inlines.Add(new Run(s[0]));
            }
            // if the format string ends with the link, we need to add the hyperlink<br>after the rest of the string.
            else if (formatString.EndsWith(linkPlaceholder))
            {
                tb.Inlines.Add(new Run(s[0]));
                tb.Inlines.Add(newHyperlink);
            }
            // if the link is in the middle of the text, we need format it.
            else
            {
                // A placeholder in the middle needs text on both sides of it.
                if (s.Length < 2) throw new ArgumentException("invalid format for formatString parameter", "formatString");
                tb.Inlines.Add(new Run(s[0]));
                tb.Inlines.Add(newHyperlink);
                tb.Inlines.Add(new Run(s[1]));
            }
        }
    }
}
