using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.Core;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Models
{
    /// <summary>
    /// Item model for a single record (app) on the device
    /// </summary>
    public class AppItemModel : NotifyOnUIThreadObservableObject
    {
        // UI properties

        /// <summary>
        /// Is this application preloaded on a device at product release time?
        /// </summary>
        public bool IsPreloaded { get; set; }
        /// <summary>
        /// The App ID for the application as it appears on the device
        /// </summary>
        public Guid AppId { get; set; }
        /// <summary>
        /// The type of application. Based on the app data section of the .gapp binary
        /// </summary>
        public AppType ApplicationType { get; set; }

        /// <summary>
        /// Volatile so that a read on any thread sees the latest write.
        /// </summary>
        private volatile bool m_canInstall;

        /// <summary>
        /// Determines whether application can be installed on currently connected device, or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can install; otherwise, <c>false</c>.
        /// </value>
        public bool CanInstall
        {   
            get { return m_canInstall; }
            set
            {
                m_canInstall = value;

                // Raised on every set, even when the value is unchanged.
                RaisePropertyChanged(() => CanInstall);
            }
        }

        private string m_name;

        /// <summary>
        /// The name of the application
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                RaisePropertyChanged(() => Name);
            }
        }
        /// <summary>
        /// The file name of the application on the device
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The data type of the application
        /// </summary>
        public string DataType { get; set; }
        /// <summary>
        /// The version of the application
        /// </summary>
        public UInt32 Version { get; set; }
        /// <summary>
        /// If this application is disabled on device
        /// Note: A previous implementation of RENU had a delete command for each application. 
        /// However, this command is considered system level and not accesible through MTP. To
        /// nullify paramount app issues, the app is marked as deleted so it doesnt show up in the
        /// UI, yet still exists on the device
        /// </summary>
        public Boolean IsDisabled { get; set; }

        /// <summary>
        /// Size in KB of this application
        /// </summary>
        public string FriendlySize
        {
            // Shows preloaded for preloaded apps, or the size converted to KB
            get
            {
                // Bindings refresh this only when Size is set, because IsPreloaded raises no
                // change notification.
                return IsPreloaded ? Resources.Preloaded : BytesToFriendlySize(Size);
            }
        }

        /// <summary>
        /// The permission this app requires
        /// </summary>
        public List<Permission> Permissions { get; set; }

        private long m_size;
        /// <summary>
        /// The size of this application in bytes
        /// </summary>
        public Int64 Size
        {
            get 
            {
                return m_size;
            }
            set
            {
                m_size = value;
                RaisePropertyChanged(() => Size);
                // FriendlySize is derived from Size, so it is notified as well.
                RaisePropertyChanged(() => FriendlySize);
            }
        }

        private string m_author;
        /// <summary>
        /// The application author
        /// </summary>
        public string Author
        {
            get
            {
                return m_author;
            }
            set
            {
                m_author = value;
                RaisePropertyChanged(() => Author);
            }
        }

        private string m_imagePath;
        /// <summary>
        /// Path to the image data for this application type
        /// </summary>
        public string ImagePath
        {
            get
            {
                // An explicitly set path always wins. Setting null brings back the defaults below,
                // and a preloaded app takes priority over its type.
                if (m_imagePath != null) return m_imagePath;
                // Preloaded
                if (IsPreloaded)
                {
                    // Each format string receives this assembly's simple name.
                    return string.Format(Constants.DefaultPreloadedAppImage, GetType().Assembly.GetName().Name);
                }

                // Match AppType to an image
                string path;
                switch (ApplicationType)
                {
                    case AppType.WIDGET:
                        path = string.Format(Constants.DefaultWidgetsImage, GetType().Assembly.GetName().Name);
                        break;
                    case AppType.DATAFIELD :
                        path = string.Format(Constants.DefaultDataFieldsImage, GetType().Assembly.GetName().Name);
                        break;
                    case AppType.WATCHFACE :
                        path = string.Format(Constants.DefaultWatchFacesImage, GetType().Assembly.GetName().Name);
                        break;
                    // Any type not listed above gets the generic apps image.
                    default :
                        path = string.Format(Constants.DefaultAppsImage, GetType().Assembly.GetName().Name);
                        break;
                }
                return path;
            }
            set
            {
                m_imagePath = value;
                // Only ImagePath is notified. A later change to IsPreloaded or ApplicationType
                // does not refresh the default image in bindings.
                RaisePropertyChanged(() => ImagePath);
            }
        }
        /// <summary>
        /// Creates an application item model for an app on the device
        /// </summary>
        /// <param name="appType">Type of the app.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="appId">The app id.</param>
        /// <param name="name">The name.</param>
        /// <param name="author">The author.</param>
        /// <param name="size">The size.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="version">The version.</param>
        /// <param name="isDisabled">if set to <c>true</c> [is disabled].</param>
        /// <param name="isPreloaded">if set to <c>true</c> [is preloaded].</param>
        public AppItemModel(AppType appType, string dataType, string appId, string name, string author, long size, string fileName, int version, bool isDisabled, bool isPreloaded=false)
        {
            ApplicationType = appType;
            DataType = dataType;
            Guid parsedAppId;
            if (Guid.TryParse(appId, out parsedAppId)) AppId = parsedAppId;
            Author = author;
            Size = size;
            Name = name;
            IsPreloaded = isPreloaded;
            // The int is cast unchecked, so a negative value wraps: -1 becomes 4294967295.
            Version = (uint)version;
            FileName = fileName;
            IsDisabled = isDisabled;
        }
        /// <summary>
        /// Create an application item model for a preloaded app
        /// </summary>
        /// <param name="appType">Type of the app.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="appId">The app id.</param>
        /// <param name="name">The name.</param>
        /// <param name="isDisabled">if set to <c>true</c> [is disabled].</param>
        /// <param name="isPreloaded">if set to <c>true</c> [is preloaded].</param>
        public AppItemModel(AppType appType, string dataType, Guid appId, string name, bool isDisabled, bool isPreloaded = false)
        {
            ApplicationType = appType;
            DataType = dataType;
            Name = name;
            AppId = appId;
            IsPreloaded = isPreloaded;
            IsDisabled = isDisabled;
            Version = 0;
            Author = "Dorleren";
            FileName = string.Empty;
            Size = 0;
        }
        /// <summary>
        /// Create an application item model for an app on the desktop
        /// </summary>
        /// <param name="appType">Type of the app.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="appId">The app id.</param>
        /// <param name="name">The name.</param>
        /// <param name="author">The author.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="version">The version.</param>
        /// <param name="size">The size.</param>
        public AppItemModel(AppType appType, string dataType, Guid appId, string name, string author, string fileName, UInt32 version, long size)
        {
            ApplicationType = appType;
            DataType = dataType;
            Author = author;
            Name = name;
            AppId = appId;
            Version = version;
            FileName = fileName;
            Size = size;
            IsDisabled = false;
            IsPreloaded = false;
        }
        /// <summary>
        /// Converts the size of the app to friendly format.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>String, representing size of application in friendlier format.</returns>
        public static string BytesToFriendlySize(Int64 bytes)
        {
            string retValue = string.Empty;

            if (bytes < 1024)
            {
                retValue = (bytes / 1024f).ToString("0.00") + " " + Resources.Kilobyte;
            }

            if (bytes >= 1024)
            {
                // The int cast wraps for sizes above int.MaxValue kilobytes.
                retValue = ((int) (bytes / 1024)).ToString() + " " + Resources.Kilobyte;
            }

            return retValue;
        }

    }
}
