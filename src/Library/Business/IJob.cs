/*
 * A unit of work that a builder runs through its single Execute call.
 */
namespace Elvaro.Deployment.API.Library.Business
{
	public interface IJob
	{
		void Execute();
	}
}
