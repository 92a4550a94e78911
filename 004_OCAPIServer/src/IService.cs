/*
 * Contract for a service that is run and later shut down.
 */
namespace OCAPIServer
{
    public interface IService
    {
        void Run();
        void Shutdown();
    }
}
