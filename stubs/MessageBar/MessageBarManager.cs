// Stand-in for MessageBar (MessageBarManager): each message shown prints one line, e.g. `messagebar: Error "title" "description"`,
// and is kept in Shown (stand-in only, for tests); a printed line has nothing to hide.
using System;
using System.Collections.Generic;

namespace MessageBar
{
	public enum MessageType { Error, Success, Info }

	public class MessageBarManager
	{
		public static MessageBarManager SharedInstance { get; } = new MessageBarManager();

		// Stand-in only: the messages shown, oldest first.
		public List<ShownMessage> Shown { get; } = new List<ShownMessage>();

		public void ShowMessage(string title, string description) => ShowMessage(title, description, MessageType.Info);

		public void ShowMessage(string title, string description, MessageType type) => ShowMessage(title, description, type, TimeSpan.FromSeconds(3));

		public void ShowMessage(string title, string description, MessageType type, TimeSpan duration)
		{
			lock (Shown) Shown.Add(new ShownMessage { Title = title, Description = description, Type = type });
			Console.WriteLine("messagebar: " + type + " \"" + Line(title) + "\" \"" + Line(description) + "\"");
		}

		public void HideAll()
		{
		}

		static string Line(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");
	}

	// Stand-in only.
	public class ShownMessage
	{
		public string Title, Description;
		public MessageType Type;
	}
}
