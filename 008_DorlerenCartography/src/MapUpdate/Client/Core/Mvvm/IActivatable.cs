/*
 * Contract for objects that can be switched on and off and that report their current IsActive
 * state.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.Mvvm
{
    public interface IActivatable
    {
        bool IsActive { get; }
        void Activate();
        void Deactivate();
    }
}
