using System;
using System.Runtime.InteropServices;

namespace zalsatix.indicore
{
    // The structs that native code reads. The three table structs begin alike, so native code drops
    // a reference to any of them by calling remove_object(self). Native code calls a function field
    // with the arguments of the matching *_mgd delegate.

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TradingDataTableNative
    {
        internal IntPtr self;
        internal void* remove_object;
        internal void* getEnumerator;
        internal void* findRow;
        internal void* findAll;
        internal void* getVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TradingDataTableEnumeratorNative
    {
        internal IntPtr self;
        internal void* remove_object;
        internal void* next;
        internal void* reset;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TradingDataTableRowNative
    {
        internal IntPtr self;
        internal void* remove_object;
        internal void* cellValue;
        internal void* refresh;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct NativeStrategyCallbackImpl
    {
        internal void* alertMessageImpl;
        internal void* alertSoundImpl;
        internal void* alertEmailImpl;
        internal void* executeOrderImpl;
    }
}
