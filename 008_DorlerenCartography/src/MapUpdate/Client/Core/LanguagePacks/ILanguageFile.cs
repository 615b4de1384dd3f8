/*
 * Defines the lifecycle states of a language file and an interface that exposes a file's key and
 * its settable current state.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks
{
    public enum LanguageFileState
    {
        Preparing,
        Downloading,
        Waiting,
        Installing,
        Failed,
        Complete
    }
    
    public interface ILanguageFile
    {
        LanguageFileState State { get; set; }
        string Key { get; }
    }
}
