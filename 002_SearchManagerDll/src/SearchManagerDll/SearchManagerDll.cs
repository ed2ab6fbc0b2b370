using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.InteropServices;
namespace SearchManagerDll {
    public class SearchManagerDll {
        public SearchManagerDll() {
        }
    }
    public unsafe class CustomProperty : IDisposable {
        public CustomProperty() {
        }

        void CleanUp() { }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                CleanUp();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    public unsafe partial class SystemProperty : IDisposable {
        private unsafe CCsSystemProperty* m_pObject;
        private readonly List<string> m_PropertyList;
        private readonly Hashtable m_ExcludeList;
        private readonly List<string> m_DefaultList;

        public int GetCount() {
            int count = this.m_PropertyList.Count;
            return count;
        }

        public string GetCanonicalName(int index) {
            // Valid indexes run from 0 to GetCount() - 1; others throw
            // ArgumentOutOfRangeException.
            string result = this.m_PropertyList[index];
            return result;
        }

        public List<string> GetDefaultPropertys() {
            // Hands back the stored list itself, so a caller's changes show up in later calls.
            List<string> defaultList = this.m_DefaultList;
            return defaultList;
        }

        /// <summary>
        /// Cleanup runs only when disposing is true; a false call does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                CleanUp();
            }
        }
        public void Dispose() {
            // Suppressing finalization after cleanup keeps a finalizer from repeating it.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
