/*
 * Small contracts for downloader extensions: a name, an Init hook, and a change event for
 * parameters.
 */
namespace Dorleren.Cartography.MyDownloader.Core.Extensions
{
    public interface IExtension
    {
        string Name { get; }
    }

    public interface IInitializable
    {
        void Init();
    }

    public interface IExtensionParameters
    {
        event System.ComponentModel.PropertyChangedEventHandler ParameterChanged;
    }
}
