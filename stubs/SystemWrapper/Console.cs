// Stand-in for the SystemWrapper library (not served by the package registry): the console and
// date-time wrappers, handing each call on to System.Console and System.DateTime.
using System;
using SystemInterface;

namespace SystemInterface
{
    public interface IConsole
    {
        void Write(string value);
        void Write(char value);
        void WriteLine(string value);
        void WriteLine();
    }

    public interface IDateTime
    {
        DateTime DateTimeInstance { get; }
    }
}

namespace SystemWrapper
{
    public class ConsoleWrap : IConsole
    {
        public void Write(string value)     { Console.Write(value); }
        public void Write(char value)       { Console.Write(value); }
        public void WriteLine(string value) { Console.WriteLine(value); }
        public void WriteLine()             { Console.WriteLine(); }
    }

    public class DateTimeWrap : IDateTime
    {
        public DateTimeWrap(DateTime dateTime)
        {
            DateTimeInstance = dateTime;
        }

        public DateTime DateTimeInstance { get; private set; }
    }
}
