using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Models
{
    /// <summary>
    /// Provides a representation of a file for renu that is a 
    /// <see cref="CoreFileType.GarageUpdate"/> type.
    /// </summary>
    public class GarageUpdateModel : NotifyOnUIThreadObservableObject
    {
        #region Fields (4) 

        IOperationQueueRepository m_opQueueRepo;
        IUpdateRepository m_updateRepo;
        IClientDevice m_device;
        volatile bool m_canInstall;

        #endregion Fields 

        #region Properties (10) 

        /// <summary>
        /// Gets/Sets the DTO that represents the update.
        /// </summary>
        public CoreGarageUpdateDto Dto { get; set; }

        /// <summary>
        /// Gets the path to the device file if the device supports the type of update.
        /// </summary>
        public string DeviceFilePath
        {
            // Throws if the device has no entry for this content type, because the indexer is used
            // rather than a lookup that tolerates a missing key.
            get
            {
                // Find the device data type
                var dataTypes = m_device.DataTypes[Dto.ContentType.ToString()];
                // Only data types with a file path can take the file. When several have one, the
                // first wins.
                var dataType = dataTypes.FirstOrDefault(x => x.FilePath != null);

                // Use the data type if available
                if (dataType != null)
                {
                    // Return the valid device path with the update's file name
                    return GPath.SafeCombine(dataType.FilePath, Dto.ContentFile.LocalFileName);
                }

                // Not supported
                return null;
            }
        }

        /// <summary>
        /// Gets/Sets whether the update can be installed by the user.
        /// </summary>
        public bool CanInstall
        {
            // The field is volatile, so a read from another thread sees the latest value without
            // locking.
            get { return m_canInstall; }
            // Every set raises a change notification, even when the value has not changed.
            set
            {
                m_canInstall = value;
                RaisePropertyChanged(() => CanInstall);
            }
        }

        /// <summary>
        /// Indicates if the update has related updates.
        /// </summary>
        public bool HasRelatedUpdates
        {
            // Throws if RelatedKeys is null. An empty sequence gives false.
            get { return Dto.RelatedKeys.Any(); }
        }

        /// <summary>
        /// Gets/Sets the relative path to where the audio file that will be played.
        /// </summary>
        public string PreviewAudioUrl { get; private set; }

        /// <summary>
        /// Gets/Sets the relative path to where the image that will be used for the
        /// tour item's background.
        /// </summary>
        public string PreviewImageUrl { get; private set; }

        /// <summary>
        /// Gets/Sets the description for the update or the type on the device if
        /// no description exists.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets/Sets the collection of related updates to this one.
        /// </summary>
        public List<GarageUpdateModel> RelatedUpdates { get; set; }

        /// <summary>
        /// Gets/Sets and Method to install the update to the device.
        /// </summary>
        public RelayCommand InstallCommand { get; private set; }

        /// <summary>
        /// Gets/Sets and method to play the audio preview for the update.
        /// </summary>
        public RelayCommand PlayAudioCommand { get; private set; }

        #endregion Properties 

        #region Constructors (1) 

        /// <summary>
        /// Initializes an instance of the <see cref="GarageUpdateModel"/> class.
        /// </summary>
        /// <param name="dto">Garage DTO that represents the actual update.</param>
        /// <param name="opQueueRepo">Instance of the operation queue repository that allows 
        /// access to the update operation queue for the device.</param>
        /// <param name="device">Instance of the client device.</param>
        /// <param name="updateRepo">Instance of the update repository to retrieve a client
        /// <see cref="CoreUpdate"/> entity.</param>
        public GarageUpdateModel(CoreGarageUpdateDto dto, IOperationQueueRepository opQueueRepo,
                IClientDevice device, IUpdateRepository updateRepo)
        {
            // Fields are assigned before anything else, so DeviceFilePath and Install can use them
            // once construction returns.
            m_opQueueRepo = opQueueRepo;
            m_updateRepo = updateRepo;
            m_device = device;
            Dto = dto;

            // When the DTO lists several audio or image previews, only the first of each type is
            // used.
            var previewAudio = dto.PreviewFiles.FirstOrDefault(x => x.Type == CoreFileType.PreviewAudio);
            var previewImage = dto.PreviewFiles.FirstOrDefault(x => x.Type == CoreFileType.PreviewImage);
            // A missing preview, or one with a null or empty path, gives an empty string rather
            // than null, so bindings always receive a string.
            PreviewAudioUrl = (null == previewAudio || string.IsNullOrEmpty(previewAudio.RemoteFullPath)) ? string.Empty : previewAudio.RemoteFullPath;
            PreviewImageUrl = (previewImage == null || string.IsNullOrEmpty(previewImage.RemoteFullPath)) ? string.Empty : previewImage.RemoteFullPath;
            // Whitespace-only descriptions count as missing. In that case the content type name is
            // shown instead.
            Description = string.IsNullOrWhiteSpace(Dto.Description)
                    ? Dto.ContentType.ToString()
                    : dto.Description;

            // Both commands are created without a can-execute predicate, so they are always
            // enabled. CanInstall is the only gate the view can bind to.
            InstallCommand = new RelayCommand(Install);
            PlayAudioCommand = new RelayCommand(PlayAudio);
        }

        #endregion Constructors 

        #region Events

        /// <summary>
        /// Event to indicate the audio file should be played.
        /// </summary>
        public event EventHandler Play;

        protected void OnPlay()
        {
            // The delegate is copied first so that an unsubscribe on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = Play;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion // Events

        #region Methods (2) 

        /// <summary>
        /// Requests that the update be installed to the device.
        /// </summary>
        public void Install()
        {
            // CanInstall is cleared before queueing, so a second click cannot queue the same
            // update twice. It is not restored if queueing throws.
            CanInstall = false;

            // Get the operation queue
            var opQueue = m_opQueueRepo.GetOperationQueue(m_device.UnitID);
            // The queue is looked up by the device's unit ID on every call, so each device gets
            // its own queue.
            opQueue.QueueGarageUpdate(m_device, Dto, m_updateRepo);
        }

        /// <summary>
        /// Starts the audio preview playing for the update.
        /// </summary>
        public void PlayAudio()
        {
            OnPlay();
        }

        #endregion Methods 
    }
}
