using System;
using System.Runtime.InteropServices;

namespace zalsatix.indicore
{
    /// <summary>
    /// One value of a table cell, a look-up key or a value map entry. A new HostArg is nil.
    /// </summary>
    public class HostArg
    {
        /// <summary>
        /// The kind codes that travel in LowLevel.tHostArg.type.
        /// </summary>
        public enum Kind
        {
            Nil = 0,
            Number = 1,
            Boolean = 2,
            String = 3
        }

        private Kind mType;
        /// <summary>
        /// A number, or a boolean as 0 or 1, as it travels to native code.
        /// </summary>
        private double mNumber;
        private string mString;

        public HostArg()
        {
            setNil();
        }

        public void setNil()
        {
            set(Kind.Nil, 0, null);
        }

        public void setNumber(double value)
        {
            set(Kind.Number, value, null);
        }

        public void setBoolean(bool value)
        {
            set(Kind.Boolean, value ? 1 : 0, null);
        }

        public void setString(string value)
        {
            set(Kind.String, 0, value);
        }

        public Kind getType()
        {
            return mType;
        }

        public double getNumber()
        {
            return mNumber;
        }

        public bool getBoolean()
        {
            return mNumber != 0;
        }

        public string getString()
        {
            return mString;
        }

        private void set(Kind type, double number, string text)
        {
            mType = type;
            mNumber = number;
            mString = text;
        }

        /// <summary>
        /// Copies the native value; its text stays the caller's.
        /// </summary>
        internal unsafe void fromNative(LowLevel.tHostArg* value)
        {
            set((Kind)value->type, value->number, Marshal.PtrToStringAnsi((IntPtr)value->text));
        }

        /// <summary>
        /// Writes the value; its text is allocated with StringToCoTaskMemAnsi and belongs to the
        /// receiver, which frees it with Marshal.FreeCoTaskMem.
        /// </summary>
        internal unsafe void toNative(LowLevel.tHostArg* value)
        {
            value->type = (int)mType;
            value->number = mNumber;
            value->text = (sbyte*)Marshal.StringToCoTaskMemAnsi(mString);
        }
    }
}
