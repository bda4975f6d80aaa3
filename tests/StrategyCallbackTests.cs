/*
 * Checks that alerts and orders sent through Engine reach a StrategyCallback subclass with their
 * values intact, and that an order's result or error comes back. Callback only records what its
 * overrides receive into seen, and the tests compare that list in order once the Engine calls
 * return. Its executeOrder answers with whatever result and error a test has set beforehand.
 */
using System;
using System.Collections.Generic;
using EngineStandIn;
using Xunit;
using zalsatix.indicore;

namespace zalsatix.indicore.Tests
{
    public class StrategyCallbackTests
    {
        /// <summary>
        /// Records what reaches each override; asserting happens outside, since native code calls it.
        /// </summary>
        class Callback : StrategyCallback
        {
            internal readonly List<object> seen = new List<object>();
            internal string result, error;

            public override void alertMessage(IntPtr instance, string instrument, double price, string signalname, DateTime time)
            {
                seen.AddRange(new object[] { instrument, price, signalname, time });
            }

            public override void alertSound(IntPtr instance, string file, bool recurrent)
            {
                seen.AddRange(new object[] { file, recurrent });
            }

            public override void alertEmail(IntPtr instance, string to, string subject, string text)
            {
                seen.AddRange(new object[] { to, subject, text });
            }

            public override string executeOrder(IntPtr instance, int cookie, ValueMap map, out string error)
            {
                // Keys are joined in sorted order so the text does not depend on the order getKeys
                // returns; "none" is absent from the map and the test expects Nil for it.
                seen.AddRange(new object[] { cookie, string.Join(",", new SortedSet<string>(map.getKeys())),
                    map.get("amount").getNumber(), map.get("side").getString(), map.get("none").getType(),
                    map.ChildrenCount, map.getChild(0).get("rate").getNumber() });
                // The order has one child, so index 1 is out of range; the test expects
                // ArgumentOutOfRangeException and records that it was caught.
                try
                {
                    map.getChild(1);
                }
                catch (ArgumentOutOfRangeException)
                {
                    seen.Add("no second child");
                }
                error = this.error;
                return result;
            }
        }

        [Fact]
        public void AlertsReachTheCallback()
        {
            using Callback callback = new Callback();
            Engine.AlertMessage(callback, "EUR/USD", 1.25, "cross", 1.5);
            Engine.AlertSound(callback, "ding.wav", true);
            Engine.AlertEmail(callback, "trader@localhost", "cross", "EUR/USD crossed");

            // 1.5 is an OLE Automation date value, a day and a half past its epoch, which is the
            // DateTime expected here.
            Assert.Equal(new object[] { "EUR/USD", 1.25, "cross", new DateTime(1899, 12, 31, 12, 0, 0),
                "ding.wav", true, "trader@localhost", "cross", "EUR/USD crossed" }, callback.seen);
        }

        [Fact]
        public void OrdersReachTheCallbackAndTheirResultOrErrorComesBack()
        {
            using Callback callback = new Callback();
            Parameters order = new Parameters(), child = new Parameters();
            order.Values["amount"] = new HostArg();
            order.Values["amount"].setNumber(100);
            order.Values["side"] = new HostArg();
            order.Values["side"].setString("buy");
            child.Values["rate"] = new HostArg();
            child.Values["rate"].setNumber(1.1);
            order.Children.Add(child);
            string error;

            callback.result = "order 1";
            callback.error = "rejected";
            // With both result and error set, the result comes back and the error comes back null.
            Assert.Equal("order 1", Engine.ExecuteOrder(callback, 42, order, out error));
            Assert.Null(error);
            Assert.Equal(new object[] { 42, "amount,side", 100.0, "buy", HostArg.Kind.Nil, 1, 1.1, "no second child" },
                callback.seen);

            // A null result lets the callback's error through to the caller.
            callback.result = null;
            Assert.Null(Engine.ExecuteOrder(callback, 43, order, out error));
            Assert.Equal("rejected", error);

            // With neither set, both come back null.
            callback.error = null;
            Assert.Null(Engine.ExecuteOrder(callback, 44, order, out error));
            Assert.Null(error);
        }
    }
}
