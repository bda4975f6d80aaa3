/*
 * Keeps managed objects reachable while native code holds pointers to them, by mapping each native
 * pointer to its object with a reference count. Wrappers call add each time they hand a pointer
 * out. Native code calls the function pointer from getRemoveObject to drop one count, and the
 * entry is removed when the count reaches zero.
 */
using System;
using System.Collections.Generic;

namespace zalsatix.indicore
{
    partial class ObjectManager
    {
        class Holder
        {
            internal int counter;
            internal object @object;
        }

        /// <summary>
        /// Created lazily on the first add, so remove has to handle it being null.
        /// </summary>
        private static Dictionary<IntPtr, Holder> mObjectMap = null;
        private static Object mutex = new object();

        internal unsafe static void add(IntPtr reference, object @object)
        {
            Holder h = null;
            try
            {
                System.Threading.Monitor.Enter(mutex);

                if (mObjectMap == null)
                    mObjectMap = new Dictionary<IntPtr, Holder>();

                // A repeated add for the same pointer keeps the first object and only raises the
                // count: after two adds, the entry is dropped on the second remove.
                if (!mObjectMap.TryGetValue(reference, out h))
                {
                    h = new Holder();
                    h.counter = 1;
                    h.@object = @object;
                    mObjectMap[reference] = h;
                }
                else
                    h.counter++;
            }
            finally
            {
                System.Threading.Monitor.Exit(mutex);
            }
        }

        internal unsafe static void remove(void* reference)
        {
            remove((IntPtr)reference);
        }

        internal static void remove(IntPtr reference)
        {
            Holder h = null;
            if (mObjectMap != null)
            {
                try
                {
                    System.Threading.Monitor.Enter(mutex);
                    // Removing a pointer that was never added, or was already dropped, does
                    // nothing.
                    if (mObjectMap.TryGetValue(reference, out h))
                    {
                        h.counter--;
                        if (h.counter == 0)
                            mObjectMap.Remove(reference);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(mutex);
                }
            }
        }

        private unsafe delegate void remove_object_mgd(void* p0);

        /// <summary>
        /// Held in a static field so the delegate stays alive for as long as native code may call
        /// through its function pointer. One shared delegate serves every caller.
        /// </summary>
        private static remove_object_mgd remove_object_impl = null;

        /// <summary>
        /// The function pointer that native code calls to drop one reference.
        /// </summary>
        internal unsafe static IntPtr getRemoveObject()
        {
            lock (mutex)
            {
                if (remove_object_impl == null)
                    remove_object_impl = new remove_object_mgd(remove);
            }

            return System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(remove_object_impl);
        }
    }
}
