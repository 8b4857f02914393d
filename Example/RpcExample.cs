/*
 * Calls an interface across two ERpcServer instances that are joined by a LocalRpcConnection pair.
 * One side provides a Greeter; the other gets an IGreeter through UseApi, subscribes to Greeted
 * and calls Greet. Greeter raises Greeted before it returns the greeting. Run returns 0 if the
 * handler subscribed through the proxy runs within 5000 ms, and 1 otherwise.
 */
using ERPC;
using System;
using System.Threading;

namespace Example
{
    public class GreetedEventArgs : EventArgs
    {
        public string Name { get; set; }
    }

    public interface IGreeter
    {
        string Greet(string name);

        event EventHandler<GreetedEventArgs> Greeted;
    }

    public class Greeter : IGreeter
    {
        public event EventHandler<GreetedEventArgs> Greeted;

        public string Greet(string name)
        {
            Greeted?.Invoke(this, new GreetedEventArgs { Name = name });
            return "Hello, " + name;
        }
    }

    public static class RpcExample
    {
        /// <summary>
        /// rpc [name]：一端提供 IGreeter，另一端通过 UseApi 调用
        /// </summary>
        public static int Run(string[] args)
        {
            var pair = LocalRpcConnection.CreatePair();
            var provider = new ERpcServer(pair[0], new RpcConfig { Id = "provider" });
            var user = new ERpcServer(pair[1], new RpcConfig { Id = "user", Timeout = 5000 });
            // Open on one end fires OnOpen on both ends, before any API is registered or used.
            pair[0].Open();

            provider.AddProvideApi<IGreeter>(new Greeter());
            var greeter = user.UseApi<IGreeter>();
            var arrived = new ManualResetEvent(false);
            greeter.Greeted += (sender, e) =>
            {
                Console.WriteLine("event Greeted: " + e.Name);
                arrived.Set();
            };

            // With no arguments the name is "world"; otherwise all arguments are joined with
            // spaces.
            Console.WriteLine("Greet: " + greeter.Greet(args.Length > 0 ? string.Join(" ", args) : "world"));
            return arrived.WaitOne(5000) ? 0 : 1;
        }
    }
}
