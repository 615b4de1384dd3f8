using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    ///     Provides a MessageBox "UI" that can be used standalone to display a message on top of other UserControls.
    /// </summary>
    public partial class MessageBoxView
    {
        private readonly IModalService m_modalService;

        /// <summary>
        ///     Indicates weather message box or notification view is active.
        /// </summary>
        public bool IsNotification { get; private set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MessageBoxView" /> class.
        /// </summary>
        /// <param name="buttons"> The buttons that are available on the MessageBox. </param>
        /// <param name="title"> The title as it appears at the top of the message box UI. </param>
        /// <param name="caption"> The text that appears in the message of the message box UI. </param>
        /// <param name="modalService"> The parent's modal service that will manage this messagebox modal dialog. </param>
        public MessageBoxView(
            Buttons buttons,
            string title,
            string caption,
            IModalService modalService)
        {
            // Runs first so the named elements exist before they are set below.
            InitializeComponent();

            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            // The view is its own DataContext, so XAML bindings such as IsNotification resolve
            // against this instance.
            DataContext = this;

            IsNotification = false;
            ui_titleTextBlock.Text = title;
            ui_captionTextBlock.Text = caption;

            ConfigureButtons(buttons);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MessageBoxView" /> class.
        /// </summary>
        /// <param name="buttons"> The buttons that are available on the MessageBox. </param>
        /// <param name="notifications"> The list of notifications. </param>
        /// <param name="modalService"> The parent's modal service that will manage this messagebox modal dialog. </param>
        public MessageBoxView(
            Buttons buttons,
            List<CoreNotificationDto> notifications,
            IModalService modalService)
        {
            // Title and caption are left empty because this form shows only the notification list.
            InitializeComponent();

            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            DataContext = this;

            IsNotification = true;
            ui_titleTextBlock.Text = string.Empty;
            ui_captionTextBlock.Text = string.Empty;
            // Highest Level first. The sort is deferred and runs again each time the list is
            // enumerated. A null list throws ArgumentNullException here.
            ui_notfications.ItemsSource = notifications.OrderByDescending(x => x.Level);

            ConfigureButtons(buttons);
        }

        /// <summary>
        /// Only ever makes buttons visible and never hides one, so a view should be configured
        /// once.
        /// </summary>
        private void ConfigureButtons(Buttons buttons)
        {
            // Configure buttons (OK, Yest/No, Quit/Update)
            switch (buttons)
            {
                case Buttons.OK:
                {
                    ui_okButton.Visibility = Visibility.Visible;
                    break;
                }
                case Buttons.YesNo:
                {
                    ui_acceptButton.Visibility = Visibility.Visible;
                    ui_cancelButton.Visibility = Visibility.Visible;
                    break;
                }

                case Buttons.QuitContinue:
                {
                    ui_quitButton.Visibility = Visibility.Visible;
                    ui_continueUpdatesButton.Visibility = Visibility.Visible;
                    break;
                }
                // Values outside the enum get the same Yes/No pair as YesNo.
                default:
                {
                    ui_acceptButton.Visibility = Visibility.Visible;
                    ui_cancelButton.Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// The bool passed to GoBackward is the dialog result. OK, Yes and Quit report true. Back,
        /// No and 'Continue without Updates' report false, so a caller cannot tell those three
        /// apart.
        /// </summary>
        void BackButton_Click(object sender, RoutedEventArgs e)
        {
            m_modalService.GoBackward(false);
        }

        void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            m_modalService.GoBackward(true);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            m_modalService.GoBackward(false);
        }

        /// <summary>
        /// Quit reports true. For QuitContinue, true therefore means quit and false means continue.
        /// </summary>
        void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            m_modalService.GoBackward(true);
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            m_modalService.GoBackward(true);
        }

        void ContinueUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            m_modalService.GoBackward(false);
        }

        /// <summary>
        ///     The different buttons that are available on a MessageBox.
        ///     OK - displays the OK button only
        ///     YesNo - displays the Yes and No button only
        ///     QuitContinue - displays the Quit and 'Continue without Updates' button only
        /// </summary>
        public enum Buttons
        {
            /// <summary>
            ///     OK - displays the OK button only.
            /// </summary>
            OK,

            /// <summary>
            ///     YesNo - displays the Yes and No button only.
            /// </summary>
            YesNo,

            /// <summary>
            ///     QuitContinue - displays the Quit and 'Continue without Updates' button only
            /// </summary>
            QuitContinue
        }
    }
}
