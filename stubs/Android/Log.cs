// Plain stand-in for Android.Util.Log (Mono.Android): this is the phone's log. Each line goes to
// the console and into Lines, and Written is raised for it, so the phone program and tests read it.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    public static class Log
    {
        /// <summary>Every line written so far, oldest first; lock it while reading from another thread.</summary>
        public static List<string> Lines { get; } = new List<string>();

        /// <summary>Raised with each new line, after it is added to Lines.</summary>
        public static event Action<string> Written;

        public static int Debug(string tag, string msg)
        {
            return Write("D", tag, msg);
        }

        public static int Info(string tag, string msg)
        {
            return Write("I", tag, msg);
        }

        private static int Write(string level, string tag, string msg)
        {
            var line = level + "/" + tag + ": " + msg;
            lock (Lines)
            {
                Lines.Add(line);
            }
            Console.WriteLine(line);
            Written?.Invoke(line);
            return line.Length;
        }
    }
}
