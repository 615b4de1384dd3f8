namespace Dorleren.Cartography.MapUpdate.Client.Core.Messaging
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    ///     Represents a global hyperlink that might point to an external location reachable via the web browser.
    ///     The link is generated lazily by invoking a link generator delegate, which may take considerable amounts of time.
    /// </summary>
    public class GlobalBannerLink
    {
        /// <summary>
        ///     The delegate that will generate the link.
        /// </summary>
        private readonly Func<string> m_linkGenerator;

        /// <summary>
        ///     Gets a string that can be displayed to the user as a hyperlink with a description.
        /// </summary>
        public string DisplayText { get; private set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GlobalBannerLink" /> class.
        /// </summary>
        public GlobalBannerLink(string displayText, Func<string> generateLinkDelegate)
        {
            // Checked here so a missing generator fails at construction instead of faulting the
            // background task later.
            if (generateLinkDelegate == null)
            {
                throw new ArgumentNullException("generateLinkDelegate");
            }

            DisplayText = displayText;
            m_linkGenerator = generateLinkDelegate;
        }

        /// <summary>
        ///     Generates the link in a background task and returns the task to the caller.
        /// </summary>
        /// <returns>
        ///     A <see cref="Task{TResult}" /> instance representing the status of the link generation process.
        ///     The task has the raw URI string as its result.
        /// </returns>
        public Task<string> GenerateLinkAsync()
        {
            // The generator runs again on every call; the result is not cached. Runs on
            // TaskScheduler.Current, and exceptions from the generator end up in the returned task
            // rather than being thrown here.
            return Task.Factory.StartNew(() => m_linkGenerator());
        }
    }
}
