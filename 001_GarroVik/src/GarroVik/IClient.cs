/*
 * Contract for a client that can be started and stopped and that raises TaskUpdate events.
 */
namespace GarroVik
{
    public interface IClient
    {
        event TaskActionDelegate TaskUpdate;

        void Start();

        void Stop();
    }
}
