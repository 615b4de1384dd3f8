using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// First page of the interrogator: lists what the install needs. The choices offered under it
    /// (memory card, free space, another region) and the way back are the interrogator's own
    /// commands, which the view binds; so this page keeps neither the progress nor the modal
    /// service it is given.
    /// </summary>
    public class InterrogatorIntroViewModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// Intro with no prerequisites to list (golf maps).
        /// </summary>
        public InterrogatorIntroViewModel(IDeviceOpProgress opProgress, IModalService modalService)
            : this(opProgress, modalService, Enumerable.Empty<MapInstallPrerequisite>())
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="opProgress">Progress of the waiting operation.</param>
        /// <param name="modalService">Modal service.</param>
        /// <param name="prerequisites">What the install needs before it can go on.</param>
        public InterrogatorIntroViewModel(IDeviceOpProgress opProgress, IModalService modalService, IEnumerable<MapInstallPrerequisite> prerequisites)
        {
            GLog.Info("Interrogator intro loaded");

            // Each text is the resource string named after its prerequisite, e.g. PrerequisiteSDRequired.
            Prerequisites = prerequisites.Select(x => Resources.ResourceManager.GetString("Prerequisite" + x, Resources.Culture)).ToList();
        }

        /// <summary>
        /// One text per prerequisite of the install.
        /// </summary>
        public List<string> Prerequisites { get; private set; }
    }
}
