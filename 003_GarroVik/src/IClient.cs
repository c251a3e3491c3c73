/*
 * A client that can be started and stopped and raises TaskUpdate with the TaskActionDelegate
 * signature.
 */
namespace GarroVik
{
	public interface IClient
	{
		void Start();
		void Stop();
		event TaskActionDelegate TaskUpdate;
	}
}
