/*
 * Three choices a connect-related delete offers: keep, delete, or retire.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public enum ConnectDeleteOptions
    {
        Keep,
        Delete,
        Retire
    }
}
