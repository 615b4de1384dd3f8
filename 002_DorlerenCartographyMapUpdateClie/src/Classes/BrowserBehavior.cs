/*
 * Gives WebBrowser an attached Html property for binding: each change runs OnHtmlChanged, which
 * pads empty input, puts a scrollable body tag in front of it and navigates the browser to the
 * result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Classes
{
    public class BrowserBehavior
    {
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof(BrowserBehavior),
                                                new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        /// <summary>
        /// Targets that are not a WebBrowser are skipped, so the value is stored but nothing is
        /// displayed.
        /// </summary>
        static void OnHtmlChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var webBrowser = dependencyObject as WebBrowser;
            if (webBrowser != null)
            {
                var html = e.NewValue as string;
                html = !string.IsNullOrWhiteSpace(html)
                    ? html
                    : "<br />";   // Html will not parse if there is no html so add html where there are no previews
                // The tag is always added at the front, so "<p>x</p>" becomes "<body
                // scroll=\"auto\"><p>x</p>", even if the markup already has its own body.
                html = html.Insert(0, "<body scroll=\"auto\">");  // Make html viewable with scroll bar
                webBrowser.NavigateToString(html);
            }
        }
    }
}
