// The phone stand-in's console: boots the app and after each command prints the screen.
using System;

namespace DorneNor.Device
{
    public static class Program
    {
        const string Help = "tap N | type N text | pick N index | slide N value | toggle N | back | answer N | map LAT LON | link URL | push TITLE | BODY | quit";

        public static void Main(string[] args)
        {
            using (var phone = new Phone())
            {
                Console.WriteLine(Help);
                Console.WriteLine(phone.Screen);
                string command;
                while ((command = Console.ReadLine()) != null && command.Trim() != "quit")
                {
                    try
                    {
                        Console.WriteLine(phone.Do(command));
                    }
                    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e.InnerException is ArgumentException)
                    {
                        Console.WriteLine((e.InnerException ?? e).Message + "\n" + Help);
                    }
                }
            }
        }
    }
}
