// Stand-in for HessianCSharp hessiancsharp.client.CHessianMethodCaller: Hessian 1.0 calls by HTTP POST, basic auth, gzip for XCS payloads.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using hessiancsharp.io;

namespace hessiancsharp.client
{
	public class CHessianMethodCaller
	{
		private static readonly HttpMessageHandler handler = new SocketsHttpHandler();
		private readonly Uri url;
		private readonly AuthenticationHeaderValue authorization;
		private int timeOut;

		public CHessianMethodCaller(CHessianProxyFactory proxyFactory, Uri url, string username, string password)
		{
			this.url = url;
			if (!string.IsNullOrEmpty(username))
			{
				authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
			}
		}

		public int TimeOut
		{
			set { timeOut = value; }
		}

		public object DoHessianMethodCall(object[] args, MethodInfo methodInfo)
		{
			using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(GetRequestBytes(args, methodInfo, false)) };
			request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-hessian");
			request.Headers.Authorization = authorization;
			using var client = new HttpClient(handler, false) { Timeout = timeOut > 0 ? TimeSpan.FromMilliseconds(timeOut) : Timeout.InfiniteTimeSpan };
			HttpResponseMessage response;
			try
			{
				response = client.Send(request);
			}
			catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
			{
				// Every HttpRequestException becomes ConnectFailure here, and none carries a
				// Response, while HttpWebRequest, which the library sends with, also gives other
				// statuses such as NameResolutionFailure.
				throw new WebException(e.Message, e, e is OperationCanceledException ? WebExceptionStatus.Timeout : WebExceptionStatus.ConnectFailure, null);
			}
			using (response)
			{
				if (!response.IsSuccessStatusCode)
				{
					// This exception carries no Response, unlike HttpWebRequest's, whose Response
					// holds the server's error reply.
					throw new WebException("The remote server returned an error: (" + (int)response.StatusCode + ") " + response.ReasonPhrase + ".", WebExceptionStatus.ProtocolError);
				}
				return new CHessianInput(response.Content.ReadAsStream()).ReadReply(methodInfo.ReturnType);
			}
		}

		public byte[] GetRequestBytes(object[] args, MethodInfo methodInfo, bool useCompression)
		{
			var bytes = new MemoryStream();
			using (Stream body = useCompression ? new GZipStream(bytes, CompressionLevel.Optimal) : bytes)
			{
				new CHessianOutput(body).WriteCall(methodInfo.Name, args);
			}
			return bytes.ToArray();
		}

		public object ReadReply(byte[] content, MethodInfo methodInfo, bool isZipped)
		{
			Stream stream = new MemoryStream(content);
			return new CHessianInput(isZipped ? new GZipStream(stream, CompressionMode.Decompress) : stream).ReadReply(methodInfo.ReturnType);
		}
	}
}
