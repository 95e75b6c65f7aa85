using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Local notifications: each is sent under an id with a delay and a configuration (channel,
/// vibration, large icon by resource name). There is no device here, so the scheduled ones are
/// kept in a list.
/// </summary>
public static class Notifications {
    public class Configuration {
        public static readonly Configuration Default = new Configuration();

        public string Channel = "Default";
        public bool EnableVibrate;
        public string IconFile_Large;

        public Configuration() {
        }

        public Configuration(Configuration other) {
            Channel = other.Channel;
            EnableVibrate = other.EnableVibrate;
            IconFile_Large = other.IconFile_Large;
        }
    }

    public struct Notification {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Text;
        public Configuration Configuration;
    }

    private static readonly List<Notification> scheduled = new List<Notification>();

    /// <summary>
    /// What is scheduled now, in the order it was sent.
    /// </summary>
    public static readonly ReadOnlyCollection<Notification> Scheduled = scheduled.AsReadOnly();

    /// <summary>
    /// Sending under an id already scheduled replaces that notification.
    /// </summary>
    public static void SendNotification(int id, TimeSpan delay, string title, string text, Configuration config) {
        scheduled.RemoveAll(n => n.Id == id);
        scheduled.Add(new Notification { Id = id, Delay = delay, Title = title, Text = text, Configuration = config });
    }

    public static void Clear() {
        scheduled.Clear();
    }

    /// <summary>
    /// No device here, so there is no permission to ask for.
    /// </summary>
    public static void RequestPermission() {
    }
}
