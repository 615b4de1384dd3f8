namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for AntHelpView.xaml
    /// </summary>
    public partial class AntHelpView
    {
        /// <summary>
        /// Initializes a new instance of the AntHelpView class.
        /// </summary>
        public AntHelpView()
        {
            // Loads the XAML markup; this view has no other code-behind logic.
            InitializeComponent();
        }
    }
}
