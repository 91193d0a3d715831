using System;
using System.Collections.Generic;
using System.IO;

namespace Telsalin
{
    public partial class TelsalinInterpreter
    {
        private int unload;
        private string tmpcopy_;

        internal unsafe HINSTANCE__* Engine
        {
            get { return hDll_; }
        }

        /// <summary>
        /// Loads and starts the engine: from DllPath or beside DefaultDllPath / the bridge, and,
        /// when DeleteOnUnload is set, from a copy under TmpDir named with Prefix that Unload
        /// deletes; the engine gets the Settings. The owning thread is recorded when
        /// SingleThreaded is set.
        /// </summary>
        public unsafe IntPtr Load(int opts, ref string verInfo)
        {
            CheckThreadAccess();
            if (null != hDll_)
                return sdyalog_;
            string path = Module1.EnginePath(this);
            string err = null;
            if (DeleteOnUnload)
            {
                tmpcopy_ = Path.Combine(TmpDir, Prefix + "_ad_" + Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(path));
                char* from = Module1.StringToHGlobal(path);
                char* to = Module1.StringToHGlobal(tmpcopy_);
                int copied = Module1.CopyFile(from, to, 1);
                if (0 == copied)
                    Module1.FormatLastError("CopyFile", Module1.Q(path) + ", " + Module1.Q(tmpcopy_), ref err);
                Module1.FreeHGlobal(from);
                Module1.FreeHGlobal(to);
                if (0 == copied)
                    throw new TelsalinLoadException("Could not load Telsalin APL engine. " + err);
                path = tmpcopy_;
            }
            hDll_ = Module1.StartEngine(path, ref err);
            if (null == hDll_)
                throw new TelsalinLoadException("Could not load Telsalin APL engine. " + err);
            sdyalog_ = (IntPtr)Module1.AllocAndInitSTelsalinForDLL(hDll_, this);
            foreach (KeyValuePair<string, string> setting in Settings)
            {
                fixed (char* name = setting.Key)
                fixed (char* value = setting.Value)
                {
                    Module1.EngSetting((sTelsalinInterfaces*)sdyalog_, name, value);
                }
            }
            if (SingleThreaded)
                tid = Module1.GetCurrentThreadId();
            unload = 0;
            verInfo = path;
            return sdyalog_;
        }

        /// <summary>
        /// Stops the engine and frees the interface block; the temporary copy is deleted when
        /// DeleteOnUnload is set. Returns false when nothing was loaded.
        /// </summary>
        private unsafe bool do_Unload(bool permanent)
        {
            if (null == hDll_)
                return false;
            Module1.FreeLibrary(hDll_);
            Module1.DestroyHandle(((sTelsalinInterfaces*)sdyalog_)->interpreter);
            Module1.ProcessFree((void*)sdyalog_);
            hDll_ = null;
            sdyalog_ = IntPtr.Zero;
            tid = 0;
            if (DeleteOnUnload && null != tmpcopy_)
            {
                char* copy = Module1.StringToHGlobal(tmpcopy_);
                Module1.DeleteFile(copy);
                Module1.FreeHGlobal(copy);
                tmpcopy_ = null;
            }
            unload = 1;
            return true;
        }

        /// <summary>
        /// False after an unload or a syserror.
        /// </summary>
        internal unsafe bool IsLoaded()
        {
            return null != hDll_ && 0 == unload && 0 == syserror_;
        }
    }
}
