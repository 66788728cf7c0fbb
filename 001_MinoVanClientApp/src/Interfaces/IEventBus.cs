/*
 * Declares one parameterless method, RegisterEvents, that returns nothing.
 */
namespace MinoVan.Client.App.Interfaces
{
    public interface IEventBus
    {
        void RegisterEvents();
    }
}
