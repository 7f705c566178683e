/*
 * Declares queries for queue names and one named queue's length.
 */
namespace au.com.pelreza.xcs.hessian.queuemanager
{
	public interface HessianQueueManager
	{
		long getQueueLength(string queueName);
		string[] getQueueNames();
	}
}
