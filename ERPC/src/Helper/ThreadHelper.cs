/*
 * Starts named background threads, which do not keep the process alive. StartTime wraps an action
 * in an endless loop that sleeps first and then runs it. Each exception the action throws is
 * written to the console, and the loop keeps going.
 */
using System;
using System.Threading;

namespace ERPC.Helper
{
    public class ThreadHelper
    {
        public static void Start(string name, Action<object> action, object value = null, int threadCount = 1)
        {
            for (int i = 0; i < threadCount; i++)
            {
                var thread = new Thread((o) =>
                {
                    action.Invoke(o);
                });
                thread.Name = name;
                thread.IsBackground = true;
                // Without a value the thread starts with a null state, the same result as passing
                // null.
                if (value == null)
                    thread.Start();
                else
                    thread.Start(value);
            }
        }

        public static void StartCount(int threadCount, string name, Action<object> action, object value = null)
        {
            // A count of zero or less starts no thread.
            if (threadCount <= 0)
                return;

            Start(name, action, value, threadCount);
        }

        public static void StartTime(string name, Action<object> action, int time, object value = null, int threadCount = 1)
        {
            Start(name, (o) =>
            {
                // The sleep comes first, so with time = 1000 the first run starts about 1 s after
                // the thread starts. The loop never exits.
                while (true)
                {
                    Thread.Sleep(time);
                    try
                    {
                        action.Invoke(value);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("错误提示" + e);
                    }
                }
            }, value, threadCount);
        }
        public static void StartTime(string name, Action action, int time, int threadCount = 1)
        {
            Start(name, (o) =>
            {
                while (true)
                {
                    Thread.Sleep(time);
                    try
                    {
                        action.Invoke();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("错误提示" + e);
                    }
                }
            }, null, threadCount);
        }
    }
}
