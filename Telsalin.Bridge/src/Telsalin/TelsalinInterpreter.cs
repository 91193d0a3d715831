/*
 * Holds the settings, paths and option flags for one interpreter instance, and counts the
 * generated objects attached to it. The three options share the flags_ word through GetFlag and
 * SetFlag. The constructor turns on UnloadWhenEmpty, and turns on DeleteOnUnload only when no path
 * is given. Generated objects call InternalAddInstance and InternalRemoveInstance under a monitor
 * on this object; a removal that leaves the count at zero calls do_Unload(false) when
 * UnloadWhenEmpty is set. ShowSession, InternalAddInstance and Unload check thread access first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;

namespace Telsalin
{
    public partial class TelsalinInterpreter
    {
        /// <summary>
        /// Option bits kept in flags_; the Flags property exposes the whole word.
        /// </summary>
        private const uint bDeleteOnUnload = 0x01000000u;
        private const uint bSingleThreaded = 0x02000000u;
        private const uint bUnloadWhenEmpty = 0x04000000u;

        private Dictionary<string, string> settings_;
        private string dllpath_;
        private string tmppath_;
        private string defaultdllpath_;
        private string prefix_;

        private unsafe HINSTANCE__* hDll_;
        
        private int instance_count_;
        private IntPtr sdyalog_;
        private uint flags_;
        private uint syserror_;

        [return: MarshalAs(UnmanagedType.U1)]
        private bool GetFlag(uint flag){
            return 0 != (flags_ & flag);
        }
        private void SetFlag(uint flag, [MarshalAs(UnmanagedType.U1)] bool val){
            if (val)
                flags_ |= flag; 
            else
                flags_ &= ~flag;
        }
        /// <summary>
        /// While this is zero the single-thread check is off; the constructor sets it to zero.
        /// </summary>
        private uint tid; /* thread ID of owning thread, if SingleThreaded*/

        private void CheckThreadAccess(){
            // All three conditions must hold to throw: a recorded owner thread, SingleThreaded
            // set, and a different calling thread.
            if(0!= tid && 0 != (flags_&bSingleThreaded) && tid!= Module1.GetCurrentThreadId()) {
                throw new Exception( "The interpreter can only be accessed on the thread that created it");
            }
        }

        internal IntPtr sdyalog {
            get {
                return sdyalog_;
            }
        }
        

        public void ShowSession() {  
            CheckThreadAccess();        
            Module1.sdyalog_ShowSession(sdyalog_);
        }

        /// <summary>
        /// Internal function called from generated object; should not be used
        /// elsewhere to add an instance
        /// This function increments the instance count by one
        /// </summary>
        public void InternalAddInstance(){
            CheckThreadAccess();
            // The monitor is released even when CheckSyserror throws.
            Monitor.Enter(this);
            try {
                unsafe{
                    // syserror_ is checked before counting, so a throw leaves the count unchanged.
                    Module1.CheckSyserror((int)syserror_);
                }
                instance_count_++;
            } finally {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Decrements the instance count and, when it reaches zero and
        /// UnloadWhenEmpty is set, unloads the interpreter.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool InternalRemoveInstance(){
            int icount;
            bool dol = false;

            Monitor.Enter(this);

            // The count never drops below zero. A call at zero leaves it at zero and still unloads
            // when UnloadWhenEmpty is set.
            icount = instance_count_;
            if (0 != icount)
                instance_count_ = icount - 1;

            if ((0 == instance_count_) &&
                0 != (flags_&bUnloadWhenEmpty))
                dol = do_Unload(false);

            Monitor.Exit(this);
            return dol;
        }

        /// <summary>
        /// Permanently unloads this Telsalin instance.
        /// </summary> 
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Unload() {
            CheckThreadAccess();
            // Passes true, where the removal path passes false.
            return do_Unload(true);
        }


        public uint Flags {
            get { return flags_; }
        }
        
        public bool DeleteOnUnload {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return 0 != (flags_&bDeleteOnUnload);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                SetFlag(bDeleteOnUnload, value);                
            }
        }

        public bool SingleThreaded
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return 0 != (flags_ & bSingleThreaded);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                SetFlag(bSingleThreaded, value);
            }
        }

        public bool UnloadWhenEmpty
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return 0 != (flags_ & bUnloadWhenEmpty);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                SetFlag(bUnloadWhenEmpty, value);
            }
        }


        public uint Syserror {
            get
            {
                return syserror_;
            }
            set
            {
                uint sysError;
                IntPtr sdy;

                sdy = sdyalog_;
                // The value is kept here and also passed on through sdyalog_SetSysError, so the
                // getter returns the last value set.
                syserror_ = value;
                sysError = value;

                unsafe
                {
                    Module1.sdyalog_SetSysError(sdy, (int)sysError);
                }
            }
        }

        public int InstanceCount {
            get {
                return instance_count_;
            }
        }

        public string DllPath {
            get {
                return dllpath_;
            }
            set {
                dllpath_ = value;
            }
        }
        public string TmpDir {
            get
            {
                // With no directory set, the system temp path is read afresh on each call; setting
                // null returns to it.
                if (null != tmppath_)
                    return tmppath_;
                return Path.GetTempPath();
            }
            set
            {
                tmppath_ = value;
            }
        }
        public string DefaultDllPath {
            get {
                return defaultdllpath_;
            }
            set {
                defaultdllpath_ = value;
            }
        }
        public string Prefix {
            get
            {
                string pfx = prefix_;
                // A null prefix reads back as an empty string.
                if (null != pfx) 
                    return pfx;
                else 
                    return "";
            }
            set
            {
                prefix_ = value;
            }
        }
        public Dictionary<string, string> Settings {
            get {
                // The dictionary is created empty on first read, including after the setter stored
                // null.
                if (null == settings_)
                    settings_ = new Dictionary<string, string>();
                return settings_;
            }
            set {
                settings_ = value;
            }
        }
        unsafe public TelsalinInterpreter(string path, Dictionary<string, string> settings) {
            tid = 0;
            // UnloadWhenEmpty starts on; SingleThreaded starts off, because flags_ starts at zero.
            SetFlag(bUnloadWhenEmpty, true);
            hDll_ = null;

            unload = 0;
            dllpath_ = path;
            bool tempflag; 
            // Without a path, DeleteOnUnload is turned on.
            tempflag = null == path;
            SetFlag(bDeleteOnUnload, tempflag);
            this.settings_ = settings;
        }

        public TelsalinInterpreter(string path) : this (path, null) {}
        public TelsalinInterpreter() : this((string)null, null){}
        

        public IntPtr Load()
        {
            string lp_ver_info = null;
            return Load(0, ref lp_ver_info);
        }

    }
}
