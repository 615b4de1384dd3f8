using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Lists the change notes of an update (or the files of a language pack) under a title; a
    /// null title gives the generic change-notes heading. Closing passes no result.
    /// </summary>
    public class ChangeNotesViewModel
    {
        private readonly IModalService m_modalService;

        public string Title { get; private set; }

        public List<string> Notes { get; private set; }

        public RelayCommand CloseCommand { get; private set; }

        public ChangeNotesViewModel(IModalService modalService, List<string> notes, string title)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            Notes = notes ?? new List<string>();
            Title = string.IsNullOrWhiteSpace(title) ? Resources.ChangeNotes : title;

            CloseCommand = new RelayCommand(Close);
        }

        private void Close()
        {
            m_modalService.GoBackward();
        }
    }
}
