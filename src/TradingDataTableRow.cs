/*
 * Exposes a managed trading table row to native code through a native block that holds self,
 * function pointers for cell lookup and refresh, and the shared remove_object callback. The
 * delegates' bool results are marshalled as one-byte values.
 */
using System;
using System.Runtime.InteropServices;

namespace zalsatix.indicore
{
    public abstract partial class TradingDataTableRow : IDisposable
    {
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe delegate bool tablerow_cellValue_mgd(sbyte* column, LowLevel.tHostArg* value);

        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool tablerow_refresh_mgd();

        /// <summary>
        /// Kept alive in fields because the native block stores only their function pointers.
        /// </summary>
        private tablerow_cellValue_mgd m_tablerow_cellValue = null;
        private tablerow_refresh_mgd m_tablerow_refresh = null;

        private unsafe TradingDataTableRowNative* mNative;

        public abstract HostArg cellValue(string column);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool refresh();

        public unsafe TradingDataTableRow()
        {
            mNative = (TradingDataTableRowNative*)LowLevel.allocTradingDataTableRowNative();

            m_tablerow_cellValue = new tablerow_cellValue_mgd(tablerow_cellValue_impl);
            m_tablerow_refresh = new tablerow_refresh_mgd(tablerow_refresh_impl);

            mNative->self = (IntPtr)mNative;
            IntPtr addr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_tablerow_cellValue);
            mNative->cellValue = (void*)addr;
            addr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_tablerow_refresh);
            mNative->refresh = (void*)addr;
            mNative->remove_object = (void*)ObjectManager.getRemoveObject();
        }

        /// <summary>
        /// Every call adds one reference count under self, and native code drops it by calling
        /// remove_object.
        /// </summary>
        internal unsafe LowLevel.ITradingDataTableRow* getNative()
        {
            ObjectManager.add(mNative->self, this);

            return (LowLevel.ITradingDataTableRow*)(mNative);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool tablerow_cellValue_impl(sbyte* column, LowLevel.tHostArg* value)
        {
            string name = Marshal.PtrToStringAnsi((IntPtr)column);
            HostArg ret = cellValue(name);

            if (ret == null)
                return false;

            ret.toNative(value);
            
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool tablerow_refresh_impl()
        {
            return refresh();
        }

        /// <summary>
        /// Frees the native block, after which getNative would dereference a null pointer.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            LowLevel.free(mNative);
            mNative = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
