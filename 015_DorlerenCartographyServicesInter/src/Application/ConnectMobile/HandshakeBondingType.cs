namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile
{
    /// <summary>
    /// How a mobile device bonded with a unit in a handshake. No client sets a value yet, so only
    /// the unspecified zero value is declared.
    /// </summary>
    public enum HandshakeBondingType
    {
        /// <summary>
        /// Bonding type was not specified.
        /// </summary>
        Unspecified
    }
}
