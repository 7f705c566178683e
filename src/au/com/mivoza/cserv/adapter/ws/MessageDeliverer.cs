/*
 * Contract for passing an XMessage on with maxcost and ttl; only invoke returns an XMessage, and
 * only enqueue names a queue.
 */
namespace au.com.mivoza.cserv.adapter.ws
{
	public interface MessageDeliverer
	{
		XMessage invoke(XMessage wsxmsg, int maxcost, int ttl);
		void enqueue(XMessage message, int maxcost, int ttl, string queue);
		void send(XMessage wsxmsg, int maxcost, int ttl);
	}
}
