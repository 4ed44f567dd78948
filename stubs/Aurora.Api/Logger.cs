// Stand-in for the device framework's logger (Aurora.Api.Logger): one line per call (time, level,
// name, message) on the console's error stream.
using System;
using System.Runtime.CompilerServices;

namespace Aurora.Api
{
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public Logger(string name, string key) : this(key + "." + name)
        {
        }

        public static void E(string msg)
        {
            Write("E", "", msg, null);
        }

        public void E(string msg, string func = null)
        {
            Write("E", _name, msg, func);
        }

        public void W(string msg)
        {
            Write("W", _name, msg, null);
        }

        public void I(string msg, string func)
        {
            Write("I", _name, msg, func);
        }

        public void FuncE(string msg, [CallerMemberName] string func = null)
        {
            Write("E", _name, msg, func);
        }

        public void FuncI(string msg = "", [CallerMemberName] string func = null)
        {
            Write("I", _name, msg, func);
        }

        public void FuncW(string msg, [CallerMemberName] string func = null)
        {
            Write("W", _name, msg, func);
        }

        private static void Write(string level, string name, string msg, string func)
        {
            string where = func == null ? name : name + "." + func;
            Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {where} {msg}");
        }
    }
}
