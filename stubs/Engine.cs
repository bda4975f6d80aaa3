// A plain stand-in for the native trading engine, which is not on these machines and is not rebuilt.
// It plays the engine's part: it takes the user's objects, gets their native pointers and calls
// through the function fields of the native structs, as native code would.
using System;
using System.Runtime.InteropServices;
using zalsatix.indicore;

namespace EngineStandIn
{
    /// <summary>
    /// Pointers go out as IntPtr; each one that the engine got is dropped with Release.
    /// </summary>
    public static unsafe class Engine
    {
        public static IntPtr Table(TradingDataTable table)
        {
            return (IntPtr)table.getNative();
        }

        public static int GetVersion(IntPtr table)
        {
            return ((delegate* unmanaged<int>)((TradingDataTableNative*)table)->getVersion)();
        }

        /// <summary>
        /// The row of column and key, or IntPtr.Zero where there is none.
        /// </summary>
        public static IntPtr FindRow(IntPtr table, string column, HostArg key)
        {
            return Find(((TradingDataTableNative*)table)->findRow, column, key);
        }

        public static IntPtr FindAll(IntPtr table, string column, HostArg key)
        {
            return Find(((TradingDataTableNative*)table)->findAll, column, key);
        }

        private static IntPtr Find(void* function, string column, HostArg key)
        {
            LowLevel.tHostArg native;
            key.toNative(&native);
            IntPtr name = Marshal.StringToCoTaskMemAnsi(column);
            void* found = ((delegate* unmanaged<sbyte*, LowLevel.tHostArg*, void*>)function)((sbyte*)name, &native);
            Marshal.FreeCoTaskMem(name);
            Marshal.FreeCoTaskMem((IntPtr)native.text);
            return (IntPtr)found;
        }

        public static IntPtr GetEnumerator(IntPtr table)
        {
            return (IntPtr)((delegate* unmanaged<void*>)((TradingDataTableNative*)table)->getEnumerator)();
        }

        /// <summary>
        /// The next row, or IntPtr.Zero at the end.
        /// </summary>
        public static IntPtr Next(IntPtr enumerator)
        {
            return (IntPtr)((delegate* unmanaged<void*>)((TradingDataTableEnumeratorNative*)enumerator)->next)();
        }

        public static void Reset(IntPtr enumerator)
        {
            ((delegate* unmanaged<void>)((TradingDataTableEnumeratorNative*)enumerator)->reset)();
        }

        /// <summary>
        /// The cell's value, or null where the row has none.
        /// </summary>
        public static HostArg CellValue(IntPtr row, string column)
        {
            LowLevel.tHostArg native = default;
            IntPtr name = Marshal.StringToCoTaskMemAnsi(column);
            byte found = ((delegate* unmanaged<sbyte*, LowLevel.tHostArg*, byte>)((TradingDataTableRowNative*)row)->cellValue)((sbyte*)name, &native);
            Marshal.FreeCoTaskMem(name);
            if (found == 0)
                return null;

            HostArg value = new HostArg();
            value.fromNative(&native);
            Marshal.FreeCoTaskMem((IntPtr)native.text);
            return value;
        }

        public static bool Refresh(IntPtr row)
        {
            return ((delegate* unmanaged<byte>)((TradingDataTableRowNative*)row)->refresh)() != 0;
        }

        /// <summary>
        /// Drops a table, enumerator or row: the three structs begin with threat and remove_object.
        /// </summary>
        public static void Release(IntPtr native)
        {
            TradingDataTableRowNative* head = (TradingDataTableRowNative*)native;
            ((delegate* unmanaged<void*, void>)head->remove_object)((void*)head->threat);
        }
    }
}
