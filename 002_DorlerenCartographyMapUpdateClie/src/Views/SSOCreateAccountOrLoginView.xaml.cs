namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for SSOCreateAccountOrLoginView.xaml
    /// </summary>
    public partial class SSOCreateAccountOrLoginView
    {
        /// <summary>
        /// Initializes a new instance of the SSOCreateAccountOrLoginView class.
        /// </summary>
        public SSOCreateAccountOrLoginView()
        {
            // Loads the XAML markup; this view has no other code-behind logic at all.
            InitializeComponent();
        }
    }
}
