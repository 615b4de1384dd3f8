/*
 * Scrolls one scroll viewer so that a chosen section sits near its top. The scroll happens once
 * after load, using the view model's PodToShow, and again whenever an in-page link is clicked.
 * Every scroll goes through ScrollToVerticalOffset, which turns a section's position into a viewer
 * offset.
 */
using System;
using System.Windows;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    public partial class DeviceInfoView
    {
        public DeviceInfoView()
        {
            InitializeComponent();
            Loaded += DeviceInfoView_Loaded;
        }

        void DeviceInfoView_Loaded(object sender, RoutedEventArgs e)
        {
            // Defers the first scroll to the next layout pass, so the section positions it reads
            // are current.
            LayoutUpdated += DeviceInfoView_LayoutUpdated;
        }

        void DeviceInfoView_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass, so it is detached first; otherwise the
            // view would snap back to the chosen section whenever layout changed.
            LayoutUpdated -= DeviceInfoView_LayoutUpdated;

            // Navigate the view via PodToShow in the viewmodel
            DeviceInfoViewModel viewModel = DataContext as DeviceInfoViewModel;

            // With no DeviceInfoViewModel nothing scrolls, and because the handler is already
            // removed, no later attempt is made.
            if (viewModel == null)
            {
                return;
            }

            // Any value not listed goes to the top section; ui_connectSection is reached only
            // through its link.
            switch (viewModel.PodToShow)
            {
                case DeviceInfoPod.Info:
                    {
                        ScrollToVerticalOffset(ui_infoSection);
                        break;
                    }
                case DeviceInfoPod.Help:
                    {
                        ScrollToVerticalOffset(ui_helpSection);
                        break;
                    }
                case DeviceInfoPod.Reinstall:
                    {
                        ScrollToVerticalOffset(ui_reinstallSection);
                        break;
                    }
                case DeviceInfoPod.Transfer:
                    {
                        ScrollToVerticalOffset(ui_transferSection);
                        break;
                    }
                case DeviceInfoPod.Backup:
                    {
                        ScrollToVerticalOffset(ui_backupSection);
                        break;
                    }
                case DeviceInfoPod.Advanced:
                    {
                        ScrollToVerticalOffset(ui_advancedSection);
                        break;
                    }
                default:
                    {
                        ScrollToVerticalOffset(ui_topSection);
                        break;
                    }
            }
        }

        void infoLink_Click(object sender, RoutedEventArgs e)
        {
            ScrollToVerticalOffset(ui_infoSection);
        }

        void helpLink_Click(object sender, RoutedEventArgs e)
        {
            ScrollToVerticalOffset(ui_helpSection);
        }

        void connectLink_Click(object sender, RoutedEventArgs e)
        {
            ScrollToVerticalOffset(ui_connectSection);
        }

        void reinstallLink_Click(object sender, RoutedEventArgs e)
        {
            ScrollToVerticalOffset(ui_reinstallSection);
        }

        void transferLink_Click(object sender, RoutedEventArgs e)
        {
            ScrollToVerticalOffset(ui_transferSection);
        }

        void backupLink_Click(object sender, RoutedEventArgs e)
        {
            ScrollToVerticalOffset(ui_backupSection);
        }

        void advancedLink_Click(object sender, RoutedEventArgs e)
        {
            ScrollToVerticalOffset(ui_advancedSection);
        }

        void backToTopLink_Click(object sender, RoutedEventArgs e)
        {
            ScrollToVerticalOffset(ui_topSection);
        }

        void ScrollToVerticalOffset(UIElement element)
        {
            // Y is the section's distance from the visible top, negative when it lies above.
            // Adding the current offset gives an absolute target, and subtracting 7 stops just
            // short, e.g. offset 200 and Y 150 scroll to 343.
            Point elementOffset = element.TranslatePoint(new Point(), this.ui_scrollViewer);
            ui_scrollViewer.ScrollToVerticalOffset(ui_scrollViewer.VerticalOffset + elementOffset.Y - 7);
        }
    }
}
