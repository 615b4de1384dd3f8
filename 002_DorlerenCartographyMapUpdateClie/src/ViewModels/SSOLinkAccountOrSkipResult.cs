/*
 * Answer to a sign-on prompt: link an account, skip linking, or cancel.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public enum SSOLinkAccountOrSkipResult
    {
        Link,
        Skip,
        Cancel
    }
}
