using System;
using System.Runtime.InteropServices;

namespace FxGen
{
    public class FxGenResult
    {
        public int width;
        public int height;
    }
    public class FxGen : IDisposable
    {
        unsafe NEngineOp* pgen;
        unsafe NBitmap* pbmp;

        public unsafe FxGen()
        {
            pgen = Module1.gNFxGen_GetEngine();

        }
        private void ajo()
        {
        }
        public unsafe void Load(string fullpath)
        {
            // The ANSI copy lives in unmanaged memory, so the native loader receives a stable
            // pointer; it is freed once the loader returns or throws.
            sbyte* pchar = (sbyte*)Marshal.StringToHGlobalAnsi(fullpath);
            try
            {
                pbmp = Module1.xp(pgen, pchar);
            }
            finally
            {
                Marshal.FreeHGlobal((IntPtr)pchar);
            }
        }
        public unsafe void GetData(uint [] data)
        {
            int i;
            uint* puint;

            // Pixel pointer and dimensions are read at fixed byte offsets in the native bitmap:
            // pixels at 312, the two dimensions right after that pointer, whatever its size.
            puint = *(uint**)((nint)pbmp + 312);
            // Pixel count is the product of the two ints, e.g. 256 by 256 gives 65536; data must
            // hold at least that many elements.
            int total = *(int*)((nint)pbmp + 312 + sizeof(uint*) + 4) * *(int*)((nint)pbmp + 312 + sizeof(uint*));
            for (i = 0; i < total; i++){
                data[i] = *puint;
                puint++;
            }
        }
        #region IDisposable Members
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        
        #endregion IDisposable Members
    }

}
