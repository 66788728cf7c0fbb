/*
 * Declares two startup steps, Execute and ExecuteAfterLoad, neither taking arguments.
 */
namespace MinoVan.Client.App.Interfaces
{
    public interface IStartup
    {
        void Execute();
        void ExecuteAfterLoad();
    }
}
