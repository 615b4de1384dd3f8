/*
 * Three answers to pending changes: apply them, don't apply them, or cancel.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public enum ApplyChangesOptions
    {
        Apply,
        DontApply,
        Cancel
    }
}
