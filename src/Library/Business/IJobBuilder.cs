/*
 * Runs a prepared job; the controller calls Build once per request.
 */
namespace Elvaro.Deployment.API.Library.Business
{
	public interface IJobBuilder
	{
		void Build();
	}
}
