namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for MarketingOptInView.xaml
    /// </summary>
    public partial class MarketingOptInView
    {
        /// <summary>
        /// Initializes a new instance of the MarketingOptInView class 
        /// </summary>
        public MarketingOptInView()
        {
            // Loads the XAML markup; this view has no other code-behind logic.
            InitializeComponent();
        }
    }
}
