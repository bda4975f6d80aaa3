/*
 * Bridges a native strategy callback to an abstract managed class. The constructor allocates a
 * native callback block and stores in it function pointers for four private delegates. Each
 * delegate converts its native arguments to managed ones and forwards them to an abstract method
 * that a subclass implements. Order execution also marshals its string result or error back into
 * unmanaged memory owned by this object. getCallback hands the block to native code, and Dispose
 * frees both the block and any pending string.
 */
using System;
using System.Runtime.InteropServices;

namespace zalsatix.indicore
{
    public abstract partial class StrategyCallback: IDisposable
    {
        private unsafe delegate void alertMessage_mgd(LowLevel.IInstance* instance, sbyte* instrument, double price, sbyte* signalname, double time);

        private unsafe delegate void alertSound_mgd(LowLevel.IInstance* instance, sbyte* file, [MarshalAs(UnmanagedType.U1)] bool recurrent);

        private unsafe delegate void alertEmail_mgd(LowLevel.IInstance* instance, sbyte* to, sbyte* subject, sbyte* text);

        private unsafe delegate sbyte* executeOrder_mgd(LowLevel.IInstance* instance, int cookie, LowLevel.IIndicoreValueMap* @params, ref sbyte* error);

        /// <summary>
        /// The delegates are kept in fields because the native function pointers stay valid only
        /// while these delegate objects are alive.
        /// </summary>
        private alertMessage_mgd m_alertMessage = null;
        private alertSound_mgd m_alertSound = null;
        private alertEmail_mgd m_alertEmail = null;
        private executeOrder_mgd m_executeOrder = null;

        private unsafe NativeStrategyCallbackImpl* mCallback = null;
        /// <summary>
        /// Holds the single ANSI string most recently handed to native code by executeOrder_impl;
        /// it is freed on the next call or in release.
        /// </summary>
        private IntPtr mLastString;

        public unsafe StrategyCallback()
        {
            mCallback = (NativeStrategyCallbackImpl*)LowLevel.allocNativeStrategyCallbackImpl();

            m_alertMessage = new alertMessage_mgd(alertMessage_impl);
            m_alertSound = new alertSound_mgd(alertSound_impl);
            m_alertEmail = new alertEmail_mgd(alertEmail_impl);
            m_executeOrder = new executeOrder_mgd(executeOrder_impl);

            IntPtr addr = Marshal.GetFunctionPointerForDelegate(m_alertMessage);
            mCallback->alertMessageImpl = (void*)addr;
            addr = Marshal.GetFunctionPointerForDelegate(m_alertSound);
            mCallback->alertSoundImpl = (void*)addr;
            addr = Marshal.GetFunctionPointerForDelegate(m_alertEmail);
            mCallback->alertEmailImpl = (void*)addr;
            addr = Marshal.GetFunctionPointerForDelegate(m_executeOrder);
            mCallback->executeOrderImpl = (void*)addr;

            mLastString = IntPtr.Zero;
        }

        internal unsafe LowLevel.IStrategyCallback* getCallback()
        {
            return (LowLevel.IStrategyCallback*)mCallback;
        }

        private unsafe void alertMessage_impl(LowLevel.IInstance* instance, sbyte* instrument, double price, sbyte* signalname, double time)
        {
            // Strings arrive as ANSI char pointers. The time is an OLE Automation date: a day
            // count whose fraction is the time of day, so a fraction of 0.5 means noon.
            alertMessage((IntPtr)instance, Marshal.PtrToStringAnsi((IntPtr)instrument), price, Marshal.PtrToStringAnsi((IntPtr)signalname), DateTime.FromOADate(time));
        }

        public abstract void alertMessage(IntPtr instance, string instrument, double price, string signalname, DateTime time);

        private unsafe void alertSound_impl(LowLevel.IInstance* instance, sbyte* file, [MarshalAs(UnmanagedType.U1)]  bool recurrent)
        {
            alertSound((IntPtr)instance, Marshal.PtrToStringAnsi((IntPtr)file), recurrent);
        }
        public abstract void alertSound(IntPtr instance, string file, [MarshalAs(UnmanagedType.U1)]  bool recurrent);

        private unsafe void alertEmail_impl(LowLevel.IInstance* instance, sbyte* to, sbyte* subject, sbyte* text)
        {
            alertEmail((IntPtr)instance, Marshal.PtrToStringAnsi((IntPtr)to), Marshal.PtrToStringAnsi((IntPtr)subject), Marshal.PtrToStringAnsi((IntPtr)text));
        }

        public abstract void alertEmail(IntPtr instance, string to, string subject, string text);

        private unsafe sbyte* executeOrder_impl(LowLevel.IInstance* instance, int cookie, LowLevel.IIndicoreValueMap* @params, ref sbyte* error)
        {
            string erv=null;
            string ret;
            ValueMap pm = new ValueMap();
            pm.fill(@params);

            ret = executeOrder((IntPtr)instance, cookie, pm, out erv);

            // Because the previous string is freed here, a pointer returned to native code stays
            // valid only until the next executeOrder call on this object.
            if (mLastString != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(mLastString);
                mLastString = IntPtr.Zero;
            }

            sbyte* retval = null;

            // A non-null result takes precedence, and error is then left untouched even if the
            // subclass also set it. When both are null, error is cleared and null is returned.
            if (ret != null)
            {
                mLastString = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAnsi(ret);
                retval = (sbyte*)mLastString;
            }
            else
            {
                if (erv != null)
                {
                    mLastString = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAnsi(erv);
                    error = (sbyte*)mLastString;
                }
                else
                    error = null;
            }

            return retval;
        }

        public abstract string executeOrder(IntPtr instance, int cookie, ValueMap map, out string error);

        /// <summary>
        /// After this, mCallback is null, so getCallback returns a null pointer once the object is
        /// disposed.
        /// </summary>
        private unsafe void release()
        {
            if (mLastString != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(mLastString);
                mLastString = IntPtr.Zero;
            }

            LowLevel.free(mCallback);
            mCallback = null;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            release();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
