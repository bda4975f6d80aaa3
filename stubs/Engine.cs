// A plain stand-in for the native trading engine, which is not on these machines and is not rebuilt.
// It plays the engine's part: it takes the user's objects, gets their native pointers and calls
// through the function fields of the native structs, as native code would.
using System;
using System.Collections.Generic;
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
        /// Drops a table, enumerator or row: the three structs begin with self and remove_object.
        /// </summary>
        public static void Release(IntPtr native)
        {
            TradingDataTableRowNative* head = (TradingDataTableRowNative*)native;
            ((delegate* unmanaged<void*, void>)head->remove_object)((void*)head->self);
        }

        public static void AlertMessage(StrategyCallback callback, string instrument, double price, string signal, double time)
        {
            IntPtr text = Marshal.StringToCoTaskMemAnsi(instrument), name = Marshal.StringToCoTaskMemAnsi(signal);
            ((delegate* unmanaged<LowLevel.IInstance*, sbyte*, double, sbyte*, double, void>)Impl(callback)->alertMessageImpl)(null, (sbyte*)text, price, (sbyte*)name, time);
            Marshal.FreeCoTaskMem(text);
            Marshal.FreeCoTaskMem(name);
        }

        public static void AlertSound(StrategyCallback callback, string file, bool recurrent)
        {
            IntPtr text = Marshal.StringToCoTaskMemAnsi(file);
            ((delegate* unmanaged<LowLevel.IInstance*, sbyte*, byte, void>)Impl(callback)->alertSoundImpl)(null, (sbyte*)text, recurrent ? (byte)1 : (byte)0);
            Marshal.FreeCoTaskMem(text);
        }

        public static void AlertEmail(StrategyCallback callback, string to, string subject, string text)
        {
            IntPtr[] texts = { Marshal.StringToCoTaskMemAnsi(to), Marshal.StringToCoTaskMemAnsi(subject), Marshal.StringToCoTaskMemAnsi(text) };
            ((delegate* unmanaged<LowLevel.IInstance*, sbyte*, sbyte*, sbyte*, void>)Impl(callback)->alertEmailImpl)(null, (sbyte*)texts[0], (sbyte*)texts[1], (sbyte*)texts[2]);
            foreach (IntPtr allocated in texts)
                Marshal.FreeCoTaskMem(allocated);
        }

        /// <summary>
        /// The order's result, or null and the error. Both strings belong to the callback until its
        /// next call, so they are read and not freed.
        /// </summary>
        public static string ExecuteOrder(StrategyCallback callback, int cookie, Parameters parameters, out string error)
        {
            LowLevel.IIndicoreValueMap* map = Build(parameters);
            sbyte* message = null;
            sbyte* result = ((delegate* unmanaged<LowLevel.IInstance*, int, LowLevel.IIndicoreValueMap*, sbyte**, sbyte*>)Impl(callback)->executeOrderImpl)(null, cookie, map, &message);
            Free(map);
            error = Marshal.PtrToStringAnsi((IntPtr)message);
            return Marshal.PtrToStringAnsi((IntPtr)result);
        }

        private static NativeStrategyCallbackImpl* Impl(StrategyCallback callback)
        {
            return (NativeStrategyCallbackImpl*)callback.getCallback();
        }

        private static LowLevel.IIndicoreValueMap* Build(Parameters parameters)
        {
            LowLevel.IIndicoreValueMap* map = (LowLevel.IIndicoreValueMap*)NativeMemory.Alloc((nuint)sizeof(LowLevel.IIndicoreValueMap));
            map->size = parameters.Values.Count;
            map->names = (sbyte**)NativeMemory.Alloc((nuint)map->size, (nuint)sizeof(sbyte*));
            map->values = (LowLevel.tHostArg*)NativeMemory.Alloc((nuint)map->size, (nuint)sizeof(LowLevel.tHostArg));
            int i = 0;
            foreach (KeyValuePair<string, HostArg> entry in parameters.Values)
            {
                map->names[i] = (sbyte*)Marshal.StringToCoTaskMemAnsi(entry.Key);
                entry.Value.toNative(map->values + i++);
            }

            map->childrenCount = parameters.Children.Count;
            map->children = (LowLevel.IIndicoreValueMap**)NativeMemory.Alloc((nuint)map->childrenCount, (nuint)sizeof(void*));
            for (i = 0; i < map->childrenCount; i++)
                map->children[i] = Build(parameters.Children[i]);
            return map;
        }

        private static void Free(LowLevel.IIndicoreValueMap* map)
        {
            for (int i = 0; i < map->size; i++)
            {
                Marshal.FreeCoTaskMem((IntPtr)map->names[i]);
                Marshal.FreeCoTaskMem((IntPtr)map->values[i].text);
            }

            for (int i = 0; i < map->childrenCount; i++)
                Free(map->children[i]);
            NativeMemory.Free(map->names);
            NativeMemory.Free(map->values);
            NativeMemory.Free(map->children);
            NativeMemory.Free(map);
        }
    }

    /// <summary>
    /// An order's parameters as the engine hands them on: names with their values, and child maps.
    /// </summary>
    public class Parameters
    {
        public readonly Dictionary<string, HostArg> Values = new Dictionary<string, HostArg>();
        public readonly List<Parameters> Children = new List<Parameters>();
    }
}
