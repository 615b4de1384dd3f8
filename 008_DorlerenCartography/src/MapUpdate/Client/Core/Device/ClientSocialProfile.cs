/*
 * Holds the display name, full name, image path and location from a social-profile dto, and treats
 * the profile as valid only when a display name is present.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Device
{
    public class ClientSocialProfile
    {
        public string DisplayName { get; private set; }

        public string FullName { get; private set; }

        public string ImagePath { get; private set; }

        public string Location { get; private set; }

        /// <summary>
        /// A null or empty display name makes the profile invalid, whatever the other fields hold.
        /// </summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(DisplayName); }
        }

        /// <summary>
        /// dto must not be null, because its members are read without a check.
        /// </summary>
        public ClientSocialProfile(CoreSocialProfileDto dto)
        {
            DisplayName = dto.DisplayName;
            FullName = dto.FullName;
            ImagePath = dto.ImagePath;
            Location = dto.Location;
        }
    }
}
