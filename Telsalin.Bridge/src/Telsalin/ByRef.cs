/*
 * Wraps a value passed by reference between the interpreter and .NET code, and keeps the type it
 * is read back as. An assignment to Value can first copy an array into the original one, then
 * converts value types with Convert.ChangeType; any failure becomes ByRefException. SetValue sends
 * interpreter data through that same setter.
 */
using System;

namespace Telsalin
{
    public class ByRef 
    {   
        private object _original;
        private object _value;
        private System.UInt32 _flags;
        private Type _type;

        /// <summary>
        /// A single shared zero-length array, usable wherever there are no by-reference arguments.
        /// </summary>
        public static ByRef[] EmptyByRefArray = new ByRef[0];

        public object Value 
        { 
            set 
            {
                // Bit 4 marks an array copy-back: both the original and the new value must be
                // non-null, else ByRefException is thrown.
                if ((_flags & 4u) != 0)
                {
                    // Copy arrays element-for-element.
                    if (_original != null && value != null)
                    {
                        Array orig = _original as Array;
                        Array val = value as Array;

                        try
                        {
                            // Loops over the new array's length, so a longer new array, or a value
                            // that is not an array, raises an exception that is rethrown as
                            // ByRefException.
                            for (int i = 0; i < val.Length; i++)
                            {
                                orig.SetValue(val.GetValue(i), i);
                            }
                        }
						catch (System.Exception)
                        {
                            throw new ByRefException();
                        }
                    }
                    else
                    {
                        throw new ByRefException();
                    }          
                }

                // Value types are converted to the recorded type: with _type Int32, setting 5L
                // stores 5, while "abc" throws ByRefException.
                if (_type.IsValueType)
                {
					// Convert to corresponding in the original type
                    try
                    {
                        _value = System.Convert.ChangeType(value, _type);
                    }
					catch (System.Exception)
                    {
                        throw new ByRefException();
                    }
                }
                else
                {
                    _value = value;
                }
            }

            get
            {
                return _value;
            }
        }

        /// <summary>
        /// An empty reference for an out parameter, or one holding a value for a ref parameter
        /// (the value's type is the type read back).
        /// </summary>
        public ByRef()
        {
            _ByRef(null, null, 0);
        }

        public ByRef(object v)
        {
            // The runtime type of v is recorded before _ByRef runs; a null v leaves _type null, so
            // _ByRef defaults it to Object.
            _type = null == v ? null : v.GetType();
            _ByRef(v, null, 0);
        }

        public virtual void _ByRef(object v, object o, int flags)
        {
            _value = v;
            _original = o;
            _flags = (uint)flags;

            if (_type == null)
            {
                _type = typeof(System.Object);
            }
        }

		/// <summary>
        /// Returns the object as a ByRef, or null if it is not one.
		/// </summary>
		public static ByRef Convert(object obj)
		{
			return obj as ByRef;
        }

        public unsafe void SetValue(sTelsalinInterfaces* sdyalog, LOCALP *lp)
        {
            // Reads the 64-bit slot at lp and converts it to _type; assigning through Value then
            // applies the same copy-back and conversion rules.
            Value = Module1.PockToType(sdyalog, *(Int64*)lp, -1, _type);
        }
    
        public static string [] ToStringVector (object obj) 
        { 
            string [] names = null;
            try
            {
                if (TelsalinNet.Utils.ObjectIsArray(obj))
                {
                    // Array of objects (or strings).
                    Array arr = obj as Array;
                    names = new string[arr.Length];
                    for (int i = 0; i < arr.Length; i++)
                    {
                        // Elements that are not strings become null instead of failing.
                        names[i] = arr.GetValue(i) as string;                           
                    }
                }
                else
                {
                    names = new string[1];
                    names[0] = obj as string;
                }
            }
			catch (System.Exception)
            {
                throw new ByRefException();
            }

            return names;
        }
    }
}
