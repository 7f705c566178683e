/*
 * Defines two serializable data carriers for a web-service adapter. XMessage holds a source and a
 * target DestinationDescriptor, a document id, a content type and the content as raw bytes.
 * DestinationDescriptor names an instance, an application and an action. Each class has an empty
 * constructor for serializers and a full one, and the trailing field comments give the matching
 * Java types.
 */
using System;

namespace au.com.mivoza.cserv.adapter.ws
{
	[Serializable]
	public class XMessage
	{
		private DestinationDescriptor source; // org.noco.cserv.datatypes.DestinationDescriptor
		private DestinationDescriptor target; // org.noco.cserv.datatypes.DestinationDescriptor
		private String docid; // java.lang.String
		private String contenttype; // java.lang.String
		private byte [] content; // [B

		public XMessage(DestinationDescriptor source, DestinationDescriptor target, String docid, String contenttype, byte [] content)
		{
			this.source = source;
			this.target = target;
			this.docid = docid;
			this.contenttype = contenttype;
			this.content = content;
		}
		public XMessage() {}

		public DestinationDescriptor Source
		{
			get { return source; }
			set { source = value; }
		}

		public DestinationDescriptor Target
		{
			get { return target; }
			set { target = value; }
		}

		public String Docid
		{
			get { return docid; }
			set { docid = value; }
		}

		public String Contenttype
		{
			get { return contenttype; }
			set { contenttype = value; }
		}

		/// <summary>
		/// Content returns and stores the array itself, so changes either side makes to it show
		/// through the message.
		/// </summary>
		public byte [] Content
		{
			get { return content; }
			set { content = value; }
		}
	}

	[Serializable]
	public class DestinationDescriptor
	{
		private String instanceid; // java.lang.String
		private String application; // java.lang.String
		private String action; // java.lang.String

		public DestinationDescriptor(String instanceid, String application, String action)
		{
			this.instanceid = instanceid;
			this.application = application;
			this.action = action;
		}
		public DestinationDescriptor() {}

		public String Instanceid
		{
			get { return instanceid; }
			set { instanceid = value; }
		}

		public String Application
		{
			get { return application; }
			set { application = value; }
		}

		public String Action
		{
			get { return action; }
			set { action = value; }
		}
	}
}
