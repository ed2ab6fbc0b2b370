/*
 * Builds a catalog of the Windows property system's registered property descriptions and exposes
 * their canonical names. Constructing SystemProperty calls CreateObject once, which fills a native
 * object's map with each description and sorts the names into managed viewable, shown-by-default
 * and excluded collections. After that, the getters only read those collections. Dispose frees the
 * native object through CleanUp.
 */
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
        /// <summary>
        /// Dispose(true) runs CleanUp, then SuppressFinalize stops the runtime from finalizing this
        /// instance again.
        /// </summary>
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

        public SystemProperty() {
            m_PropertyList = new List<string>();
            m_ExcludeList = new Hashtable();
            m_DefaultList = new List<string>();
            // The three collections must exist before this call because CreateObject fills them in
            // place.
            m_pObject = CreateObject(m_PropertyList, m_ExcludeList, m_DefaultList);
        }

        /// <summary>
        /// A new native object holding every registered description under its canonical name;
        /// the viewable names go to propertyList (and defaultList when shown by default), the
        /// others to excludeList.
        /// </summary>
        internal static CCsSystemProperty* CreateObject(List<string> propertyList, Hashtable excludeList, List<string> defaultList) {
            CCsSystemProperty* pObject = Module1.NewSystemProperty();
            ATL.CComPtr<IPropertyDescriptionList> spList;
            Module1.Construct(&spList);
            // A negative HRESULT skips the whole loop, so the native object comes back with an
            // empty map and all three lists stay empty.
            if (Module1.PSEnumeratePropertyDescriptions(PROPDESC_ENUMFILTER.PDEF_ALL, Module1.IID_PPV_ARGS_Helper(Module1.AddressOf((ATL.CComPtrBase<IPropertyDescriptionList>*)&spList))) >= 0) {
                IPropertyDescriptionList* pList = *Module1.AddressOf((ATL.CComPtrBase<IPropertyDescriptionList>*)&spList);
                uint count = 0;
                pList->GetCount(&count);
                // count starts at 0, so the loop runs only for the number that GetCount writes.
                for (uint i = 0; i < count; i++) {
                    ATL.CComPtr<IPropertyDescription> spDesc;
                    Module1.Construct(&spDesc);
                    if (pList->GetAt(i, Module1.IID_PPV_ARGS_Helper(Module1.AddressOf((ATL.CComPtrBase<IPropertyDescription>*)&spDesc))) >= 0) {
                        IPropertyDescription* pDesc = Module1.GetInterface((ATL.CComPtrBase<IPropertyDescription>*)&spDesc);
                        char* lpszName;
                        pDesc->GetCanonicalName(&lpszName);
                        // Every description goes into the native map, viewable or not, so the map
                        // can hold names that GetCanonicalName never returns.
                        Module1.SetAt(&pObject->m_mapProperty, lpszName, pDesc);
                        string name = new string(lpszName);
                        PROPDESC_TYPE_FLAGS typeFlags;
                        PROPDESC_VIEW_FLAGS viewFlags;
                        pDesc->GetTypeFlags(PROPDESC_TYPE_FLAGS.PDTF_MASK_ALL, &typeFlags);
                        pDesc->GetViewFlags(&viewFlags);
                        if (Module1.BitwiseAnd(typeFlags, PROPDESC_TYPE_FLAGS.PDTF_ISVIEWABLE) == 0) {
                            // Assigning through the indexer means a repeated name overwrites its
                            // entry instead of throwing, whereas propertyList.Add would keep
                            // duplicates.
                            excludeList[name] = name;
                        } else {
                            propertyList.Add(name);
                            if (Module1.BitwiseAnd(viewFlags, PROPDESC_VIEW_FLAGS.PDVF_SHOWBYDEFAULT) != 0)
                                defaultList.Add(name);
                        }
                    }
                    // Runs on every iteration, including when GetAt failed, so each spDesc is
                    // released before the next one is constructed.
                    Module1.Destruct(&spDesc);
                }
            }
            Module1.Destruct(&spList);
            return pObject;
        }

        void CleanUp() {
            // Nulling the pointer after deletion makes a second Dispose a no-op.
            if (m_pObject != null) {
                Module1.DeleteSystemProperty(m_pObject);
                m_pObject = null;
            }
        }

        public int GetCount() {
            return this.m_PropertyList.Count;
        }

        public string GetCanonicalName(int index) {
            // Valid indexes run from 0 to GetCount() - 1; any other index makes List throw
            // ArgumentOutOfRangeException.
            return this.m_PropertyList[index];
        }

        public List<string> GetDefaultPropertys() {
            // Returns the internal list itself, not a copy, so a caller's changes show up in later
            // calls.
            return this.m_DefaultList;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            // With disposing false nothing is freed, so the native object is released only through
            // Dispose().
            if (disposing) {
                CleanUp();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
