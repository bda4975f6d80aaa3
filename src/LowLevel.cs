using System.Runtime.InteropServices;

namespace zalsatix.indicore
{
    /// <summary>
    /// Types and memory of the native side.
    /// </summary>
    internal static unsafe class LowLevel
    {
        internal struct IInstance { }
        internal struct IIndicatorParameterValue { }
        internal struct IStrategyCallback { }
        internal struct ITradingDataTable { }
        internal struct ITradingDataTableEnumerator { }
        internal struct ITradingDataTableRow { }

        /// <summary>
        /// One value: type holds HostArg's kind code, a boolean travels in number as 0 or 1, and
        /// text is an ANSI C string or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct tHostArg
        {
            internal int type;
            internal double number;
            internal sbyte* text;
        }

        /// <summary>
        /// size names with their values, and childrenCount child maps.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IIndicoreValueMap
        {
            internal int size;
            internal sbyte** names;
            internal tHostArg* values;
            internal int childrenCount;
            internal IIndicoreValueMap** children;
        }

        internal static void* allocNativeStrategyCallbackImpl()
        {
            return NativeMemory.AllocZeroed((nuint)sizeof(NativeStrategyCallbackImpl));
        }

        internal static void* allocTradingDataTableNative()
        {
            return NativeMemory.AllocZeroed((nuint)sizeof(TradingDataTableNative));
        }

        internal static void* allocTradingDataTableEnumeratorNative()
        {
            return NativeMemory.AllocZeroed((nuint)sizeof(TradingDataTableEnumeratorNative));
        }

        internal static void* allocTradingDataTableRowNative()
        {
            return NativeMemory.AllocZeroed((nuint)sizeof(TradingDataTableRowNative));
        }

        internal static void free(void* native)
        {
            NativeMemory.Free(native);
        }
    }
}
