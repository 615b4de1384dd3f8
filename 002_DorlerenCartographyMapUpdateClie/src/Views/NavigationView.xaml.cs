/*
 * Slides a message banner in and out when the view model raises ShowMessages or HideMessages. The
 * slider panel's TranslateTransform keeps it shifted up by its own height; this is set when the
 * panel loads and again before each show. Each show or hide starts a pair of storyboards looked up
 * by key in the control's resources. Subscriptions follow DataContext, so only the current
 * NavigationViewModel drives the banner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    public partial class NavigationView : UserControl
    {
        public NavigationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UpdateLayout runs first so ActualHeight is current before the slider is placed above its
        /// slot. Only then do the expand storyboards start.
        /// </summary>
        /// <summary>
        /// The view model says when the banners are to show or hide; the handlers move with the
        /// data context.
        /// </summary>
        void NavigationView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model stops it from driving this view after the
            // DataContext changes, and stops it from keeping this view referenced.
            var oldViewModel = e.OldValue as ViewModels.NavigationViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.ShowMessages -= ViewModel_ShowMessages;
                oldViewModel.HideMessages -= ViewModel_HideMessages;
            }

            var newViewModel = e.NewValue as ViewModels.NavigationViewModel;
            if (newViewModel != null)
            {
                newViewModel.ShowMessages += ViewModel_ShowMessages;
                newViewModel.HideMessages += ViewModel_HideMessages;
            }
        }

        void ViewModel_ShowMessages(object sender, System.EventArgs e)
        {
            ShowMessages();
        }

        void ViewModel_HideMessages(object sender, System.EventArgs e)
        {
            HideMessages();
        }

        public void ShowMessages()
        {
            UpdateLayout();
            UpdateSliderTransform();

            // The casts throw if a key is missing or holds something other than a Storyboard;
            // Begin returns at once, so both run together.
            Storyboard placeHolderPanelExpand = (Storyboard)Resources["PlaceHolderPanelExpand"];
            Storyboard sliderPanelExpand = (Storyboard)Resources["SliderPanelExpand"];

            placeHolderPanelExpand.Begin();
            sliderPanelExpand.Begin();
        }

        public void HideMessages()
        {
            // Unlike ShowMessages, the slider transform is not reset before collapsing.
            Storyboard placeHolderPanelCollapse = (Storyboard)Resources["PlaceHolderPanelCollapse"];
            Storyboard sliderPanelCollapse = (Storyboard)Resources["SliderPanelCollapse"];

            placeHolderPanelCollapse.Begin();
            sliderPanelCollapse.Begin();
        }

        void ui_sliderPanel_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Sets the starting offset once the panel has a measured height.
            UpdateSliderTransform();
        }

        void UpdateSliderTransform()
        {
            // The cast throws unless the XAML gives the panel a TranslateTransform; a height of 40
            // gives Y = -40.
            TranslateTransform tt = (TranslateTransform) ui_sliderPanel.RenderTransform;
            tt.Y = -ui_sliderPanel.ActualHeight;
        }
    }
}
