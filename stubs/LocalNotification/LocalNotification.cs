// Stands in for the LocalNotification plugin (device notifications): it keeps the scheduled notifications by id.
using System.Collections.Generic;

public static class LocalNotification
{
	public class Notification
	{
		public int Id;
		public int Seconds;
		public string Message;
		public string Title;
	}

	public static bool IsRegistered { get; private set; }

	public static readonly Dictionary<int, Notification> Scheduled = new Dictionary<int, Notification>();

	public static void Register()
	{
		IsRegistered = true;
	}

	public static void Send(int id, int seconds, string message, string title)
	{
		Scheduled[id] = new Notification { Id = id, Seconds = seconds, Message = message, Title = title };
	}

	// Cancels the notifications with ids 0 .. count-1.
	public static void CancelAll(int count)
	{
		for (int id = 0; id < count; id++)
		{
			Scheduled.Remove(id);
		}
	}
}
