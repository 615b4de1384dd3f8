/*
 * Answer to a sign-on prompt: create an account, log in, or cancel.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public enum SSOCreateAccountOrLoginResult
    {
        Create,
        Login,
        Cancel
    }
}
