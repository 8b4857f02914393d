/*
 * Exercises two ERpcServer instances joined through the two ends of a LocalRpcConnection pair. One
 * registers services and shared APIs, and the other calls them. The file also runs standalone
 * checks of the helper classes. xUnit builds a fresh RpcTests for each test, so each test gets its
 * own connected pair and an empty service table. Calls go from _user.Request or a UseApi proxy
 * across the pair to handlers added on _provider. Results, errors, events and timeouts come back
 * the same way and are checked against the library's fixed message texts.
 */
using ERPC;
using ERPC.ERPC.Helper;
using ERPC.Helper;
using Example;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public enum Shape { Circle, Square }

    /// <summary>
    /// Point derives from EventArgs so it can be the argument of EventHandler&lt;Point&gt;; it
    /// crosses the connection both as a call argument and as event data.
    /// </summary>
    [Serializable]
    public class Point : EventArgs
    {
        public int X { get; set; }
        public string Name { get; set; }
    }

    public interface IShapes
    {
        int Area(Shape shape, int size);
        Point Move(Point point, int dx);
        byte[] Reverse(byte[] bytes);
        Shape Next(Shape shape);
        void Record(string text);
        /// <summary>
        /// The proxy test relies on this 200 ms limit: Slow(1500) must time out even though both
        /// servers are configured with 3000 ms.
        /// </summary>
        [ERpcAction(Timeout = 200)]
        string Slow(int ms);
        int? Half(int? size);
        event EventHandler Cleared;
        event EventHandler<Point> Moved;
    }

    public class Shapes : IShapes
    {
        /// <summary>
        /// Record may run on whichever thread serves the call, so additions lock the list; the
        /// proxy test polls its count rather than reading it right after the call.
        /// </summary>
        public readonly List<string> Records = new List<string>();
        public event EventHandler Cleared;
        public event EventHandler<Point> Moved;
        /// <summary>
        /// Square gives size squared; Circle multiplies by 3, so Area(Circle, 2) = 3 × 2 × 2 = 12,
        /// the value the "other" API check expects.
        /// </summary>
        public int Area(Shape shape, int size) => shape == Shape.Square ? size * size : 3 * size * size;
        public Point Move(Point point, int dx)
        {
            // The argument is changed in place before it is passed to Moved, so subscribers see
            // the new X; Move({X = 1}, 4) both returns and reports X = 5.
            point.X += dx;
            Moved?.Invoke(this, point);
            return point;
        }
        public byte[] Reverse(byte[] bytes) => Enumerable.Reverse(bytes).ToArray();
        public Shape Next(Shape shape) => shape == Shape.Circle ? Shape.Square : Shape.Circle;
        public void Record(string text) { lock (Records) Records.Add(text); }
        public string Slow(int ms) { Thread.Sleep(ms); return "done"; }
        /// <summary>
        /// Lifted division keeps null as null and turns 8 into 4, which covers nullable values on
        /// both the way in and the way out of a proxy call.
        /// </summary>
        public int? Half(int? size) => size / 2;
    }

    public class RpcTests
    {
        /// <summary>
        /// Index 0 is the provider's end and index 1 the user's; tests that open, close or write to
        /// _pair[0] act on the provider side and observe the effects through _user.
        /// </summary>
        private readonly LocalRpcConnection[] _pair = LocalRpcConnection.CreatePair();
        private readonly ERpcServer _provider;
        private readonly ERpcServer _user;

        public RpcTests()
        {
            _provider = new ERpcServer(_pair[0], new RpcConfig { Id = "a", Timeout = 3000 });
            _user = new ERpcServer(_pair[1], new RpcConfig { Id = "b", Timeout = 3000 });
        }

        /// <summary>
        /// Sends text as data item 1 and asks for a reply; timeout defaults to 0, and only the
        /// silent-service check passes its own value (300).
        /// </summary>
        private RpcResponse Call(string resourceId, string text, int timeout = 0)
        {
            return _user.Request(new RpcRequest { ResourceId = resourceId, IsReturnResult = true, Timeout = timeout }.AddDataByText(1, text));
        }

        [Fact]
        public void ServesFunctionByResourceId()
        {
            // The handler echoes the first data item with "!" appended, tags it, and adds a second
            // byte item, so the test checks both the order of Results and that the tag comes back
            // in Fag.
            _provider.AddExecuteService("回声", r => new RpcResponse { IsSuccess = true }
                .AddDataByText(1, r.Datas[0].GetText() + "!", "标记").AddDataByBytes(2, new byte[] { 7 }));
            var response = Call("回声", "hi");
            Assert.True(response.IsSuccess);
            Assert.Equal("hi!", response.Results[0].GetText());
            Assert.Equal("标记", response.Results[0].Fag);
            Assert.Equal(new byte[] { 7 }, response.Results[1].Bytes);
        }

        [Fact]
        public void UnknownRemovedAndFailingServicesAnswerErrors()
        {
            // An unregistered id, an id that was removed again, and a throwing handler each yield
            // a failed response instead of an exception; the thrown message is carried into
            // Message.
            var unknown = Call("none", "x");
            Assert.False(unknown.IsSuccess);
            Assert.Contains("未找到对应服务", unknown.Message);

            _provider.AddExecuteService("gone", r => new RpcResponse { IsSuccess = true });
            _provider.RemoveExecuteService("gone");
            Assert.Contains("未找到对应服务", Call("gone", "x").Message);

            _provider.AddExecuteService("fail", r => throw new InvalidOperationException("broken"));
            var failed = Call("fail", "x");
            Assert.False(failed.IsSuccess);
            Assert.Contains("broken", failed.Message);
        }

        [Fact]
        public void TypedRequestReturnsJsonAsTypeAndThrowsOnFailure()
        {
            // The typed Request<Point> sends the object as JSON and parses the reply text back
            // into Point, so the handler must answer with JSON: X = 21 comes back as 42, with Name
            // kept.
            _provider.AddExecuteService("double", r =>
            {
                var p = JsonHelper.Deserialize<Point>(r.Datas[0].GetText());
                return new RpcResponse { IsSuccess = true }.AddDataByText(0, JsonHelper.Serialize(new Point { X = p.X * 2, Name = p.Name }), "");
            });
            var result = _user.Request<Point>("double", new Point { X = 21, Name = "p" });
            Assert.Equal(42, result.X);
            Assert.Equal("p", result.Name);
            // Unlike the untyped Request, a failed typed call surfaces as an Exception.
            Assert.Throws<Exception>(() => _user.Request<Point>("missing", 1));
        }

        [Fact]
        public void SharedApiWorksThroughProxy()
        {
            var shapes = new Shapes();
            // The interface is registered twice, under the default name and under "other", each
            // with its own Shapes; two UseApi calls for the default name return the same proxy
            // object.
            _provider.AddProvideApi<IShapes>(shapes);
            _provider.AddProvideApi<IShapes>("other", new Shapes());
            var api = _user.UseApi<IShapes>();
            Assert.Same(api, _user.UseApi<IShapes>());

            Assert.Equal(9, api.Area(Shape.Square, 3));
            Assert.Equal(Shape.Square, api.Next(Shape.Circle));
            Assert.Equal(new byte[] { 3, 2, 1 }, api.Reverse(new byte[] { 1, 2, 3 }));
            Assert.Equal(4, api.Half(8));
            Assert.Null(api.Half(null));
            Assert.Equal(12, _user.UseApi<IShapes>("other").Area(Shape.Circle, 2));

            var moved = new List<Point>();
            var arrived = new ManualResetEvent(false);
            // The handler on the proxy receives Moved raised inside the provider's Shapes.Move;
            // the test waits up to 3 s on the reset event before reading the list.
            api.Moved += (s, e) => { moved.Add(e); arrived.Set(); };
            var point = api.Move(new Point { X = 1, Name = "n" }, 4);
            Assert.Equal(5, point.X);
            Assert.True(arrived.WaitOne(3000));
            Assert.Equal("n", moved.Single().Name);

            api.Record("r");
            // Polls for up to 2 s (100 × 20 ms) instead of reading Records straight after the void
            // call.
            for (int i = 0; i < 100 && shapes.Records.Count == 0; i++) Thread.Sleep(20);
            Assert.Equal(new[] { "r" }, shapes.Records);

            Assert.Equal("done", api.Slow(0));
            // Slow(0) finishes within the 200 ms action limit; 1500 ms exceeds it, and the proxy
            // throws with the timeout text.
            var slow = Assert.Throws<Exception>(() => api.Slow(1500));
            Assert.Contains("超时", slow.Message);
        }

        [Fact]
        public void ConnectionOpenCloseAndTimeouts()
        {
            int opened = 0, closed = 0;
            // Handlers are set before _pair[0].Open(), so the single open notification reaching
            // _user is counted.
            _user.OnOpen = () => opened++;
            _user.OnClose = () => closed++;
            _pair[0].Open();
            Assert.True(_user.IsConnect);
            Assert.Equal(1, opened);

            // A handler returning null leaves this request without an answer, so the 300 ms
            // request timeout decides; the 250 ms bound leaves slack for timer granularity.
            _provider.AddExecuteService("silent", r => null);
            var started = DateTime.Now;
            var timedOut = Call("silent", "x", 300);
            Assert.Equal("超时", timedOut.Message);
            Assert.True(DateTime.Now - started >= TimeSpan.FromMilliseconds(250));

            // The handler blocks for 5 s. Closing the provider end 200 ms into the call must end
            // the waiting request within 1 s with a failure, disconnect _user and fire OnClose
            // once.
            _provider.AddExecuteService("sleep", r => { Thread.Sleep(5000); return null; });
            RpcResponse waiting = null;
            var thread = new Thread(() => waiting = Call("sleep", "x"));
            thread.Start();
            Thread.Sleep(200);
            _pair[0].Close();
            Assert.True(thread.Join(1000));
            Assert.False(waiting.IsSuccess);
            Assert.Equal("服务关闭", waiting.Message);
            Assert.False(_user.IsConnect);
            Assert.Equal(1, closed);
        }

        [Fact]
        public void TwoByteMessageIsHeartbeat()
        {
            // Two zero bytes count as a heartbeat that refreshes _user.HeartbeatDateTime; the 5 s
            // window only shows it was set recently.
            _pair[0].Send(new byte[2]);
            Assert.True(DateTime.Now - _user.HeartbeatDateTime < TimeSpan.FromSeconds(5));
        }
    }

    public class RpcHelperTests
    {
        [Fact]
        public void StringConvertValueHelperConvertsBothWays()
        {
            // Converts by target type: numbers and Guids are parsed, enums match without regard to
            // case ("square" → Square) and turn back into their name, strings pass unchanged, and
            // other classes go through JSON.
            Assert.Equal(5, StringConvertValueHelper.To(typeof(int), "5"));
            Assert.Equal(Shape.Square, StringConvertValueHelper.To(typeof(Shape), "square"));
            Assert.Equal("Square", StringConvertValueHelper.To(Shape.Square));
            Assert.Equal("s", StringConvertValueHelper.To(typeof(string), "s"));
            var id = Guid.NewGuid();
            Assert.Equal(id, StringConvertValueHelper.To(typeof(Guid), StringConvertValueHelper.To(id)));
            Assert.Null(StringConvertValueHelper.To(typeof(Point), null));
            var json = StringConvertValueHelper.To(new Point { X = 2 });
            Assert.Equal(2, ((Point)StringConvertValueHelper.To(typeof(Point), json)).X);
            Assert.Null(StringConvertValueHelper.To(null));
        }

        [Fact]
        public void JsonHelperRoundTrips()
        {
            // Serialize(null) and malformed input both give null rather than throwing;
            // ObjectSerialze and ArrayDeserialize form a separate pair returning object, hence the
            // cast.
            Assert.Null(JsonHelper.Serialize(null));
            Assert.Equal(3, JsonHelper.Deserialize<Point>(JsonHelper.Serialize(new Point { X = 3 })).X);
            Assert.Null(JsonHelper.Deserialize<Point>("not json"));
            var copy = (Point)JsonHelper.ArrayDeserialize(JsonHelper.ObjectSerialze(new Point { X = 4, Name = "b" }));
            Assert.Equal("b", copy.Name);
        }

        [Fact]
        public void ThreadHelperRunsActions()
        {
            var count = 0;
            var values = new List<object>();
            // Start runs the action twice with "v" as its argument; the actions run on other
            // threads, hence the lock and the Interlocked calls.
            ThreadHelper.Start("start", o => { lock (values) values.Add(o); }, "v", 2);
            ThreadHelper.StartCount(3, "count", o => Interlocked.Increment(ref count));
            // A count of 0 starts nothing; had it run, count would be 103 instead of 3.
            ThreadHelper.StartCount(0, "none", o => Interlocked.Add(ref count, 100));
            var ticks = 0;
            // StartTime repeats its action, and at least two ticks must land within the 500 ms
            // sleep.
            ThreadHelper.StartTime("time", () => Interlocked.Increment(ref ticks), 10);
            Thread.Sleep(500);
            Assert.Equal(new object[] { "v", "v" }, values);
            Assert.Equal(3, count);
            Assert.True(ticks >= 2);
        }

        [Fact]
        public void EventTriggerObjectRegistersBindsAndInvokes()
        {
            var shapes = new Shapes();
            var trigger = new EventTriggerObject();
            var forwarded = new List<string>();
            trigger.EventExecuteAction = (info, sender, e) => forwarded.Add(info.Name + ":" + ((Point)e).X);
            // Register hooks each event of shapes so that raising it calls EventExecuteAction with
            // the event info and arguments; Move({X = 1}, 1) forwards "Moved:2".
            trigger.Register(shapes);
            shapes.Move(new Point { X = 1 }, 1);
            Assert.Equal(new[] { "Moved:2" }, forwarded);

            var names = new List<string>();
            // Bind reports the events in declaration order, Cleared then Moved.
            trigger.Bind(shapes, info => names.Add(info.Name));
            Assert.Equal(new[] { "Cleared", "Moved" }, names);
            var direct = new List<int>();
            shapes.Moved += (s, e) => direct.Add(e.X);
            // DynamicInvoke raises Moved on shapes with X = 9. It reaches both the direct handler
            // added after Register and the forwarding hook, so 9 is the only direct value and
            // "Moved:9" the last forwarded one.
            trigger.DynamicInvoke(shapes, typeof(Shapes).GetEvent("Moved"), shapes, new Point { X = 9 });
            Assert.Equal(new[] { 9 }, direct);
            Assert.Equal("Moved:9", forwarded.Last());
        }
    }
}
