/*
 * Message kinds: passive and priority messages, each paired with a hide kind, plus error messages.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public enum GlobalMessageType
    {
        PassiveHide,
        PassiveMessage,
        PriorityHide,
        PriorityMessage,
        ErrorMessage
    }
}
