// A table of offers and a strategy callback, served to the engine's stand-in.
using System;
using EngineStandIn;
using zalsatix.indicore;

namespace Example
{
    /// <summary>
    /// A row of fixed bid and ask prices for one instrument; instrument is internal so OffersTable
    /// can match rows by it.
    /// </summary>
    class Offer : TradingDataTableRow
    {
        internal readonly string instrument;
        private readonly double mBid, mAsk;

        internal Offer(string instrument, double bid, double ask)
        {
            this.instrument = instrument;
            mBid = bid;
            mAsk = ask;
        }

        /// <summary>
        /// Answers "instrument" with a string and "bid" or "ask" with a number; any other column
        /// gives null.
        /// </summary>
        public override HostArg cellValue(string column)
        {
            HostArg value = new HostArg();
            if (column == "instrument")
                value.setString(instrument);
            else if (column == "bid" || column == "ask")
                value.setNumber(column == "bid" ? mBid : mAsk);
            else
                return null;
            return value;
        }

        /// <summary>
        /// The prices never change, so there is nothing to reload and the row reports success.
        /// </summary>
        public override bool refresh()
        {
            return true;
        }
    }

    /// <summary>
    /// Walks the given array from index 0; mNext is the index of the row that next returns.
    /// </summary>
    class Offers : TradingDataTableEnumerator
    {
        private readonly Offer[] mOffers;
        private int mNext;

        internal Offers(Offer[] offers)
        {
            mOffers = offers;
        }

        public override TradingDataTableRow next()
        {
            // Yields the first offer, then the second, then null on every later call, as mNext
            // stops at Length.
            return mNext < mOffers.Length ? mOffers[mNext++] : null;
        }

        public override bool reset()
        {
            mNext = 0;
            return true;
        }
    }

    class OffersTable : TradingDataTable
    {
        private readonly Offer[] mOffers = { new Offer("EUR/USD", 1.1012, 1.1014), new Offer("USD/JPY", 155.31, 155.34) };

        public override TradingDataTableEnumerator getEnumerator()
        {
            // Each call gets a new enumerator at index 0, so separate walks do not disturb each
            // other.
            return new Offers(mOffers);
        }

        public override TradingDataTableRow findRow(string column, HostArg key)
        {
            // Only the instrument column can be searched, with a string key; any other column, or
            // a name with no offer, gives null.
            return column == "instrument" ? Array.Find(mOffers, offer => offer.instrument == key.getString()) : null;
        }

        public override TradingDataTableEnumerator findAll(string column, HostArg key)
        {
            // An instrument with no offer gives an empty enumerator, while another column gives
            // null.
            return column == "instrument" ? new Offers(Array.FindAll(mOffers, offer => offer.instrument == key.getString())) : null;
        }

        public override int getVersion()
        {
            return 1;
        }
    }

    class Strategy : StrategyCallback
    {
        public override void alertMessage(IntPtr instance, string instrument, double price, string signalname, DateTime time)
        {
            Console.WriteLine($"alert: {signalname} on {instrument} at {price}, {time:yyyy-MM-dd HH:mm}");
        }

        public override void alertSound(IntPtr instance, string file, bool recurrent)
        {
            Console.WriteLine($"sound: {file}");
        }

        public override void alertEmail(IntPtr instance, string to, string subject, string text)
        {
            Console.WriteLine($"email to {to}: {subject}");
        }

        /// <summary>
        /// Sets no error and returns a text built from the side, amount and instrument entries that
        /// Main puts in the map.
        /// </summary>
        public override string executeOrder(IntPtr instance, int cookie, ValueMap map, out string error)
        {
            error = null;
            return $"order {cookie} accepted: {map.get("side").getString()} {map.get("amount").getNumber()} {map.get("instrument").getString()}";
        }
    }

    static class Program
    {
        static void Main()
        {
            using OffersTable table = new OffersTable();
            // The table goes out as a native pointer, which is released below after its row and
            // enumerator pointers.
            IntPtr offers = Engine.Table(table);
            HostArg key = new HostArg();
            key.setString("EUR/USD");
            // Looks up a row by a string key; its pointer is released once its two cells are read.
            IntPtr offer = Engine.FindRow(offers, "instrument", key);
            Console.WriteLine($"EUR/USD: bid {Engine.CellValue(offer, "bid").getNumber()}, ask {Engine.CellValue(offer, "ask").getNumber()}");
            Engine.Release(offer);

            IntPtr all = Engine.GetEnumerator(offers);
            // Next gives IntPtr.Zero after the last row; each row pointer is released before the
            // next is fetched.
            for (IntPtr row = Engine.Next(all); row != IntPtr.Zero; row = Engine.Next(all))
            {
                Console.WriteLine($"offer: {Engine.CellValue(row, "instrument").getString()} {Engine.CellValue(row, "bid").getNumber()}/{Engine.CellValue(row, "ask").getNumber()}");
                Engine.Release(row);
            }
            Engine.Release(all);
            Engine.Release(offers);

            using Strategy strategy = new Strategy();
            // The time crosses as an OLE Automation date number, and alertMessage receives it as a
            // DateTime.
            Engine.AlertMessage(strategy, "EUR/USD", 1.1013, "MA cross", new DateTime(2026, 12, 13, 9, 30, 0).ToOADate());

            Parameters order = new Parameters();
            // Dictionary's indexer throws for a missing key, so every entry gets a HostArg here
            // before the lines below set its value.
            foreach (string name in new[] { "instrument", "side", "amount" })
                order.Values[name] = new HostArg();
            order.Values["instrument"].setString("EUR/USD");
            order.Values["side"].setString("buy");
            order.Values["amount"].setNumber(10000);
            string error;
            // A null result means the order failed, so the error text is printed instead.
            Console.WriteLine(Engine.ExecuteOrder(strategy, 1, order, out error) ?? "order failed: " + error);
        }
    }
}
