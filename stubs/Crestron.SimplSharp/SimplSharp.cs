// Stand-in for Crestron.SimplSharp (the Crestron control-system host): no control system runs here, so a console command gets an empty answer.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string message) => Console.WriteLine(message);

        public static bool SendControlSystemCommand(string command, ref string response)
        {
            response = "";
            return false;
        }
    }

    public class CCriticalSection
    {
        readonly object gate = new object();

        public void Enter() => Monitor.Enter(gate);
        public void Leave() => Monitor.Exit(gate);
    }

    public class SimplSharpString
    {
        readonly string value;

        public SimplSharpString(string value) => this.value = value ?? "";

        public static implicit operator SimplSharpString(string value) => new SimplSharpString(value);

        public override string ToString() => value;
    }
}
