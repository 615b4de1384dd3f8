using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;


namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    /// <summary>
    /// Represents the modal to show warning to the user saying the device has out space
    /// </summary>
    public class NoSpaceViewModel : NotifyOnUIThreadViewModelBase
    {

        private readonly IModalService m_modalService;


        private readonly IEnumerable<string> m_app;

        private readonly string m_deviceModel; 

        ///<summary>
        /// Device model name
        /// </summary>
        public string DeviceModel { get { return m_deviceModel; } }

        /// <summary>
        /// Gets the OK button command binding.
        /// </summary>
        public RelayCommand OkButtonPressedCommand { get; private set; }

        /// <summary>
        /// app that caused the modal to be shown
        /// </summary>
        public IEnumerable<string> App
        {
            get { return m_app; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoSpaceViewModel"/> class.
        /// </summary>
        /// <param name="modalService">The modal service.</param>
        /// <param name="deviceModel">The device model name</param>
        /// <param name="app">The apps that caused the modal to be shown</param>
        public NoSpaceViewModel(IModalService modalService, string deviceModel, IEnumerable<string> app)
        {
            // modalService is required because the OK command calls it; deviceModel and app are
            // not checked.
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;

            OkButtonPressedCommand = new RelayCommand(OkButtonPressed);

            // Stored as given, so DeviceModel can be null or empty.
            this.m_deviceModel = deviceModel;

            // A null app list becomes an empty array, so App is never null and bindings just show
            // no apps.
            this.m_app = app ?? new string[0];
        }



        /// <summary>
        /// Called when the OK button is pressed.
        /// </summary>
        private void OkButtonPressed()
        {
            // The dialog closes itself only through the modal service; this view model holds no
            // reference to its view.
            m_modalService.GoBackward(true);
        }

    }
}
