/*
 * Expander whose look comes from the application-wide AnimatingExpanderTemplate resource and which
 * plays a storyboard each time its toggle button is clicked. OnApplyTemplate picks the toggle
 * button and the Expanding and Collapsing storyboards out of that template. The click handler and
 * the visibility callback both work on those stored references, so they act only after the
 * template has been applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Controls
{
    /// <summary>
    /// Expander control that animates expanding and collapsing
    /// </summary>
    public class AnimatingExpander : Expander
    {
        private ToggleButton m_toggleButton;
        private Storyboard m_expanding;
        private Storyboard m_collapsing;

        /// <summary>
        /// Determines visibility of toggle button, which displays the title and
        /// the toggling arrow
        /// </summary>
        public Visibility ToggleButtonVisibility
        {
            get { return (Visibility)GetValue(ToggleButtonVisibilityProperty); }
            set { SetValue(ToggleButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Actuall property used for setting the toggle visiblity 
        /// (see ToggleButtonVisibility property)
        /// </summary>
        public static readonly DependencyProperty ToggleButtonVisibilityProperty =
            DependencyProperty.RegisterAttached("ToggleButtonVisibility", typeof(Visibility), typeof(AnimatingExpander), new PropertyMetadata(Visibility.Visible, OnToggleButtonVisibilityChanged));

        private static void OnToggleButtonVisibilityChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            AnimatingExpander self = target as AnimatingExpander;
            if (self != null)
            {
                self.OnToggleButtonVisibilityChanged((Visibility)e.NewValue);
            }
        }

        private void OnToggleButtonVisibilityChanged(Visibility visibility)
        {
            // Before OnApplyTemplate has found the toggle button this does nothing.
            if (m_toggleButton != null)
            {
                m_toggleButton.Visibility = visibility;
            }
        }

        /// <summary>
        /// C'tor
        /// </summary>
        public AnimatingExpander()
        {
            // Set as a local value, which in WPF outranks a Template supplied by a style.
            Template = App.Current.Resources["AnimatingExpanderTemplate"] as ControlTemplate;
        }

        /// <summary>
        /// OnApplyTemplate()
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must provide PART_ToggleButton and a Border named OutsideBorder holding
            // Collapsing and Expanding storyboards in its resources, since these lookups are used
            // without null checks.
            m_toggleButton = GetTemplateChild("PART_ToggleButton") as ToggleButton;
            // Each template application subscribes the handler on the toggle button found in that
            // template.
            m_toggleButton.Click += ToggleButton_OnClick;

            Border outsideBorder = GetTemplateChild("OutsideBorder") as Border;
            m_collapsing = outsideBorder.Resources["Collapsing"] as Storyboard;
            m_expanding = outsideBorder.Resources["Expanding"] as Storyboard;
        }

        private void ToggleButton_OnClick(object sender, RoutedEventArgs args)
        {
            // Picks the storyboard from IsExpanded as it stands when Click is raised: true plays
            // Expanding, false plays Collapsing.
            if (IsExpanded)
            {
                m_expanding.Begin();
                return;
            }

            m_collapsing.Begin();
            return;
        }
    }
}
