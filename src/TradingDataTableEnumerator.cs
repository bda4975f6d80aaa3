/*
 * Lets a managed subclass act as a native enumerator over trading table rows, wired like the
 * table: a native block holds self, function pointers for next and reset, and the shared
 * remove_object callback. next passes rows out through their getNative, and a null row gives a
 * null pointer. reset's bool result is discarded because the native reset delegate returns
 * nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace zalsatix.indicore
{
    public abstract partial class TradingDataTableEnumerator : IDisposable
    {
        private unsafe delegate LowLevel.ITradingDataTableRow* tableenum_next_mgd();

        private delegate void tableenum_reset_mgd();

        /// <summary>
        /// Kept in fields so the function pointers stored in the native block stay valid.
        /// </summary>
        private tableenum_next_mgd m_tableenum_next = null;
        private tableenum_reset_mgd m_tableenum_reset = null;

        private unsafe TradingDataTableEnumeratorNative* mNative;

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool reset();
        public abstract TradingDataTableRow next();

        public unsafe TradingDataTableEnumerator()
        {
            mNative = (TradingDataTableEnumeratorNative*)LowLevel.allocTradingDataTableEnumeratorNative();

            m_tableenum_next = new tableenum_next_mgd(tableenum_next_impl);
            m_tableenum_reset = new tableenum_reset_mgd(tableenum_reset_impl);

            mNative->self = (IntPtr)mNative;
            IntPtr addr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_tableenum_next);
            mNative->next = (void*)addr;
            addr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_tableenum_reset);
            mNative->reset = (void*)addr;
            mNative->remove_object = (void*)ObjectManager.getRemoveObject();
        }

        /// <summary>
        /// Each call adds one ObjectManager count under self, which native code releases through
        /// remove_object.
        /// </summary>
        internal unsafe LowLevel.ITradingDataTableEnumerator* getNative()
        {
            ObjectManager.add(mNative->self, this);

            return (LowLevel.ITradingDataTableEnumerator*)(mNative);
        }

        private void tableenum_reset_impl()
        {
            reset();
        }
        
        private unsafe LowLevel.ITradingDataTableRow* tableenum_next_impl()
        {
            TradingDataTableRow ret = next();
            
            if (ret == null)
                return null;

            return ret.getNative();
        }

        /// <summary>
        /// Frees the native block. getNative reads mNative-&gt;self, so it must not be called after
        /// disposal.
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
