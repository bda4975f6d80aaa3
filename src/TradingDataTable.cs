/*
 * Lets a managed subclass serve as a native trading data table. The constructor allocates a native
 * block and stores its own address in self. It fills the block with function pointers for
 * enumeration, row lookup, lookup of all matches and version, plus the shared remove_object
 * callback. Native calls land in the private impl methods, which convert arguments and hand back
 * any returned row or enumerator through that object's own getNative.
 */
using System;
using System.Runtime.InteropServices;

namespace zalsatix.indicore
{
    public abstract partial class TradingDataTable : IDisposable
    {
        private unsafe delegate LowLevel.ITradingDataTableEnumerator* table_getEnumerator_mgd();

        private unsafe delegate LowLevel.ITradingDataTableRow* table_findRow_mgd(sbyte* column, LowLevel.tHostArg* key);

        private unsafe delegate LowLevel.ITradingDataTableEnumerator* table_findAll_mgd(sbyte* column, LowLevel.tHostArg* key);

        private delegate int table_getVersion_mgd();

        /// <summary>
        /// These fields keep the delegates alive; the native block stores only raw function
        /// pointers derived from them.
        /// </summary>
        private table_getEnumerator_mgd m_table_getEnumerator = null;
        private table_findRow_mgd m_table_findRow = null;
        private table_findAll_mgd m_table_findAll = null;
        private table_getVersion_mgd m_table_getVersion = null;

        private unsafe TradingDataTableNative* mNative;

        public abstract TradingDataTableEnumerator getEnumerator();
        public abstract TradingDataTableRow findRow(string column, HostArg key);
        public abstract TradingDataTableEnumerator findAll(string column, HostArg key);
        public abstract int getVersion();

        public unsafe TradingDataTable()
        {
            mNative = (TradingDataTableNative*)LowLevel.allocTradingDataTableNative();

            m_table_getEnumerator = new table_getEnumerator_mgd(table_getEnumerator_impl);
            m_table_findRow = new table_findRow_mgd(table_findRow_impl);
            m_table_findAll = new table_findAll_mgd(table_findAll_impl);
            m_table_getVersion = new table_getVersion_mgd(getVersion);

            mNative->self = (IntPtr)mNative;
            IntPtr addr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_table_getEnumerator);
            mNative->getEnumerator = (void*)addr;
            addr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_table_findRow);
            mNative->findRow = (void*)addr;
            addr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_table_findAll);
            mNative->findAll = (void*)addr;
            addr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_table_getVersion);
            mNative->getVersion = (void*)addr;
            // Native code calls this to release a reference taken by getNative, which lowers the
            // ObjectManager count keyed by self.
            mNative->remove_object = (void*)ObjectManager.getRemoveObject();
        }

        /// <summary>
        /// Each call adds one count under self, so every pointer handed out needs a matching
        /// remove_object call from native code before the table leaves the map.
        /// </summary>
        internal unsafe LowLevel.ITradingDataTable* getNative()
        {
            ObjectManager.add(mNative->self, this);

            return (LowLevel.ITradingDataTable*)(mNative);
        }

        private unsafe LowLevel.ITradingDataTableEnumerator* table_getEnumerator_impl()
        {
            TradingDataTableEnumerator ret = getEnumerator();
            
            // A null managed result becomes a null native pointer. Otherwise, the enumerator's
            // getNative registers it before its pointer is returned.
            if (ret == null)
                return null;

            return ret.getNative();
        }
        private unsafe LowLevel.ITradingDataTableRow* table_findRow_impl(sbyte* column, LowLevel.tHostArg* key)
        {
            // The key is copied from native memory into a managed HostArg, and the column name is
            // decoded as ANSI, before the abstract lookup runs.
            HostArg hkey = new HostArg();
            hkey.fromNative(key);

            string name = Marshal.PtrToStringAnsi((IntPtr)column);
            TradingDataTableRow ret = findRow(name, hkey);
            
            if (ret == null)
                return null;

            return ret.getNative();
        }

        private unsafe LowLevel.ITradingDataTableEnumerator* table_findAll_impl(sbyte* column, LowLevel.tHostArg* key)
        {
            HostArg hkey = new HostArg();
            hkey.fromNative(key);

            string name = Marshal.PtrToStringAnsi((IntPtr)column);
            TradingDataTableEnumerator ret = findAll(name, hkey);
            
            if (ret == null)
                return null;

            return ret.getNative();
        }

        private int table_getVersion_impl()
        {
            return getVersion();
        }

        /// <summary>
        /// Frees the native block and nulls the pointer. getNative reads mNative-&gt;self, so it
        /// must not be called afterwards.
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
