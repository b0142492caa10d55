using System;

namespace DorneNor.Shared
{
    /// <summary>
    /// A notification to show at NotifyTime; a later one with the same Id replaces it.
    /// </summary>
    public class LocalNotification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime NotifyTime { get; set; }
    }
}
