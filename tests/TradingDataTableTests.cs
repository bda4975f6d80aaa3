/*
 * Serves a three-row table to Engine and drives it as native code would: finding rows by string,
 * number and boolean keys, reading cells, walking and resetting enumerators, then releasing every
 * pointer. Row keeps cells in a dictionary, Enumerator indexes a shared row list, and Table
 * matches a key against one column of each row. Weak references taken in Serve show that the table
 * lives on while Engine holds its pointer, and that releasing that pointer lets the table and its
 * rows be collected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EngineStandIn;
using Xunit;
using zalsatix.indicore;

namespace zalsatix.indicore.Tests
{
    public class TradingDataTableTests
    {
        class Row : TradingDataTableRow
        {
            internal Dictionary<string, HostArg> cells = new Dictionary<string, HostArg>();

            public override HostArg cellValue(string column)
            {
                HostArg value;
                // A column the row lacks gives null, which Engine.CellValue reports as null.
                return cells.TryGetValue(column, out value) ? value : null;
            }

            public override bool refresh()
            {
                return true;
            }
        }

        class Enumerator : TradingDataTableEnumerator
        {
            private readonly List<Row> mRows;
            private int mNext;

            internal Enumerator(List<Row> rows)
            {
                mRows = rows;
            }

            public override TradingDataTableRow next()
            {
                // Past the last row this keeps returning null, so a second Next after the end also
                // gives IntPtr.Zero.
                return mNext < mRows.Count ? mRows[mNext++] : null;
            }

            public override bool reset()
            {
                mNext = 0;
                return true;
            }
        }

        class Table : TradingDataTable
        {
            internal List<Row> rows = new List<Row>();

            public override TradingDataTableEnumerator getEnumerator()
            {
                return new Enumerator(rows);
            }

            public override TradingDataTableRow findRow(string column, HostArg key)
            {
                return rows.Find(row => Matches(row, column, key));
            }

            public override TradingDataTableEnumerator findAll(string column, HostArg key)
            {
                // Unlike findRow's null on no match, this always returns an enumerator, empty when
                // nothing matches.
                return new Enumerator(rows.FindAll(row => Matches(row, column, key)));
            }

            public override int getVersion()
            {
                return 7;
            }

            /// <summary>
            /// A cell matches only with the key's kind, text and number all equal. For Number(3)
            /// against id 3, both are Number, both texts null and both numbers 3, so it matches;
            /// Boolean(true) carries 1 and so matches the first and third rows.
            /// </summary>
            private static bool Matches(Row row, string column, HostArg key)
            {
                HostArg cell = row.cellValue(column);
                return cell != null && cell.getType() == key.getType()
                    && cell.getString() == key.getString() && cell.getNumber() == key.getNumber();
            }
        }

        static HostArg Text(string value)
        {
            HostArg arg = new HostArg();
            arg.setString(value);
            return arg;
        }

        static HostArg Number(double value)
        {
            HostArg arg = new HostArg();
            arg.setNumber(value);
            return arg;
        }

        static HostArg Boolean(bool value)
        {
            HostArg arg = new HostArg();
            arg.setBoolean(value);
            return arg;
        }

        /// <summary>
        /// Serves a table of three rows, and keeps only weak references to it and its rows, so that
        /// only the engine's pointers hold them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static IntPtr Serve(List<WeakReference> served)
        {
            // NoInlining keeps these locals out of the test's frame, so only the weak references
            // and the engine's pointer refer to them.
            Table table = new Table();
            string[] names = { "EUR/USD", "USD/JPY", "EUR/GBP" };
            for (int i = 0; i < names.Length; i++)
            {
                Row row = new Row();
                row.cells["instrument"] = Text(names[i]);
                row.cells["id"] = Number(i + 1);
                row.cells["active"] = Boolean(i != 1);
                table.rows.Add(row);
                served.Add(new WeakReference(row));
            }
            // The table's reference is added last, so served[served.Count - 1] is the one checked
            // while the table pointer is still held.
            served.Add(new WeakReference(table));
            return Engine.Table(table);
        }

        /// <summary>
        /// The instruments of the rows that the enumerator gives until it ends, each row released.
        /// </summary>
        static List<string> Walk(IntPtr enumerator)
        {
            List<string> names = new List<string>();
            for (IntPtr row = Engine.Next(enumerator); row != IntPtr.Zero; row = Engine.Next(enumerator))
            {
                names.Add(Engine.CellValue(row, "instrument").getString());
                Engine.Release(row);
            }
            return names;
        }

        static void Collect()
        {
            // Finalizers run between the two collections, so objects left unreachable once they
            // finish are reclaimed by the second.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        [Fact]
        public void EngineLooksUpWalksReadsAndReleasesTheTable()
        {
            List<WeakReference> served = new List<WeakReference>();
            IntPtr table = Serve(served);
            // Collecting right after Serve means the calls below work on a table that only the
            // engine's pointer holds.
            Collect();

            Assert.Equal(7, Engine.GetVersion(table));

            IntPtr byName = Engine.FindRow(table, "instrument", Text("USD/JPY"));
            Assert.Equal(2, Engine.CellValue(byName, "id").getNumber());
            Assert.False(Engine.CellValue(byName, "active").getBoolean());
            Assert.Equal(HostArg.Kind.Boolean, Engine.CellValue(byName, "active").getType());
            // The row has no bid cell, so its value comes back null.
            Assert.Null(Engine.CellValue(byName, "bid"));
            Assert.True(Engine.Refresh(byName));

            IntPtr byNumber = Engine.FindRow(table, "id", Number(3));
            Assert.Equal("EUR/GBP", Engine.CellValue(byNumber, "instrument").getString());
            Assert.True(Engine.CellValue(byNumber, "active").getBoolean());
            Assert.Equal(IntPtr.Zero, Engine.FindRow(table, "instrument", Text("AUD/USD")));

            IntPtr all = Engine.GetEnumerator(table);
            Assert.Equal(new[] { "EUR/USD", "USD/JPY", "EUR/GBP" }, Walk(all));
            Assert.Equal(IntPtr.Zero, Engine.Next(all));
            Engine.Reset(all);
            Assert.Equal(3, Walk(all).Count);

            // Matches on the active cell's Boolean kind and 1 for true, leaving out USD/JPY.
            IntPtr active = Engine.FindAll(table, "active", Boolean(true));
            Assert.Equal(new[] { "EUR/USD", "EUR/GBP" }, Walk(active));

            foreach (IntPtr pointer in new[] { byName, byNumber, all, active })
                Engine.Release(pointer);
            // With rows and enumerators released, the table is still alive, since the table
            // pointer is still held.
            Collect();
            Assert.True(served[served.Count - 1].IsAlive);

            Engine.Release(table);
            Collect();
            // After the table pointer is released, the table and the rows that only its list held
            // can all be collected.
            Assert.All(served, reference => Assert.False(reference.IsAlive));
        }
    }
}
