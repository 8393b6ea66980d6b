// Stand-in for the device's local notification service that src/Framework/Utils/PushNotificationsProxy.cs
// schedules reminders with. There is no device: scheduled notifications are kept in a list, one per
// id, until cancelled, and logged to standard error.
using System;
using System.Collections.Generic;

public static class LocalNotifications
{
	public class Notification
	{
		public int Id;
		public string Title;
		public string Text;
		public DateTime Date;
	}

	private static readonly Dictionary<int, Notification> _scheduled = new Dictionary<int, Notification>();

	public static IEnumerable<Notification> Scheduled
	{
		get { return _scheduled.Values; }
	}

	public static void Register()
	{
	}

	public static void Schedule(int id, string title, string text, DateTime date)
	{
		_scheduled[id] = new Notification { Id = id, Title = title, Text = text, Date = date };
		Console.Error.WriteLine("[notification " + id + "] " + date.ToString("u") + " " + title + ": " + text);
	}

	public static void CancelAll()
	{
		_scheduled.Clear();
	}
}
