// Stand-in for HessianCSharp hessiancsharp.client.CHessianProxyFactory: only constructed and handed to CHessianMethodCaller.
namespace hessiancsharp.client
{
	public class CHessianProxyFactory
	{
	}
}
