/*
 * Wraps one natively allocated CLicenseSrhMgr record and exposes license data read through Module1
 * calls: serial number, version, expiry date, a status value and three yes/no license checks. The
 * record is allocated in the constructor and freed on Dispose or finalization. Every member checks
 * the pointer for null first, so after disposal they return empty strings, false or -1 rather than
 * reading the freed record. Status and LastDate reload the license file when Module1.cao returns
 * false for the record, so callers need not call LoadLicenseData first.
 */
using System;

namespace SearchManagerDll
{
    unsafe public partial class CheckLicense : IDisposable
    {
        /// <summary>
        /// Owned native record; it is set to null once released, so later members and a second
        /// release treat it as gone.
        /// </summary>
        private CLicenseSrhMgr* m_pLicSrhMgr;
        
        // --- 最低限扱いのLicense Status制限値
        public const int STATUS_LIMIT_INFINITE= 1000;
        // --- クラック検知時のLicense Status制限値
        public const int STATUS_LIMIT_CRACKED = -1000;

        public CheckLicense()
        {
            // Allocates one CLicenseSrhMgr; the record holds no license data until LoadLicenseData
            // succeeds.
            m_pLicSrhMgr = (CLicenseSrhMgr*)Module1.calloc(1, (nuint)sizeof(CLicenseSrhMgr));
        }

        // --- Finalizer
        ~CheckLicense()
        {
            Dispose(false);
        }

        private void DisposeManaged()
        {
            ReleaseLicenseData();
        }

        private void ReleaseLicenseData()
        {
            if (m_pLicSrhMgr != null)
            {
                Module1.delete(m_pLicSrhMgr);
                // Clearing the pointer makes repeated Dispose calls, or Dispose followed by the
                // finalizer, free nothing twice.
                m_pLicSrhMgr = null;
            }
        }

        /// <summary>
        /// Both branches end in ReleaseLicenseData, since the native record is the only resource
        /// held.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                ReleaseLicenseData();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The native record is already freed, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        
        // --- License ファイル内の有効期限の「暗号化解除用キー」
        public string LicExpDateKey
        {
            get
            {
                string key = "<LICENSE_EXPDATE_KEY>";
                return key;
            }
        }

        // --- License ファイル内の有効期限の「暗号化解除用IV」
        public string LicExpDateIV
        {
            get
            {
                string iv = "<LICENSE_EXPDATE_IV>";
                return iv;
            }
        }

        // --- シリアルNo
        public unsafe string SerialNumber
        {
            get
            {
                string rtn =
                   (m_pLicSrhMgr != null) ? string.Format("{0}", m_pLicSrhMgr->m_ucSerialNo) : "";
                return rtn;
            }
        }

        // -- License ファイルの type("Ver.1.00"等)取得
        public unsafe string Version
        {
            get
            {
                string rtn =
                    (m_pLicSrhMgr != null) ? string.Format("{0:F2}", m_pLicSrhMgr->m_ucLicenseType / 100.0) : "";
                return rtn;
            }
        }

        // -- License ファイルの status 取得
        public unsafe Int32 Status
        {
            get
            {
                if (m_pLicSrhMgr != null)
                {
                    // A failed reload is not reported here, and the record's current fields are
                    // read anyway.
                    if (!Module1.cao(m_pLicSrhMgr))
                    {
                        this.LoadLicenseData();
                    }
                    // A limit of 1000, -1000 or any value of zero or more is returned unchanged;
                    // only other negative values go on to the date check.
                    Int32 rtn = m_pLicSrhMgr->m_nLimit;
                    if (rtn == STATUS_LIMIT_INFINITE)
                    {
                        return rtn;
                    }
                    else if (rtn == STATUS_LIMIT_CRACKED)
                    {
                        return rtn; // -1000: クラック検知。起動不能用の特殊コード
                    }
                    else if (rtn >= 0)
                    {
                        return rtn;
                    }

                    // --- 有効期限と本日を比較
                    DateTime dt;
                    // Parses the year/month/day text built by LastDate; if parsing fails, the
                    // negative limit itself is returned.
                    if (DateTime.TryParse(this.LastDate, out dt))
                    {
                        DateTime now = DateTime.Today;
                        // Positive when the expiry day is after today and negative once it has
                        // passed. The same day gives 0, which is turned into -1, so the expiry day
                        // itself already counts as not positive.
                        rtn = dt.CompareTo(now);
                        // dtとnowが同日の場合は rtn == 0 である
                        if (rtn == 0)
                            rtn = -1;
                    }
                    return rtn;
                }
                else
                {
                    // Without a record the status is -1, which differs from both special limits.
                    return -1;
                }
            }
        }

        //  -- License ファイルの有効期間の日付("XXXX/XX/XX"等)取得
        public unsafe string LastDate
        {
            get
            {
                if (m_pLicSrhMgr != null)
                {
                    if (!Module1.cao(m_pLicSrhMgr))
                    {
                        this.LoadLicenseData();
                    }
                    // Fields are zero-padded, so year 7, month 3, day 9 gives "0007/03/09".
                    return string.Format("{0:D4}/{1:D2}/{2:D2}", m_pLicSrhMgr->m_nYear, m_pLicSrhMgr->m_nMonth, m_pLicSrhMgr->m_nDay);
                }
                else
                {
                    return "";
                }
            }
        }

        // ------------------------------------------------------------------------
        //  -- ライセンスファイルの読み込み
        // ------------------------------------------------------------------------
        public unsafe bool LoadLicenseData()
        {
            int res;

            if (m_pLicSrhMgr == null)
            	return false;

            // Only a zero result counts as success; any other code yields false with no further
            // detail.
            res = Module1.Lic_LoadFile(m_pLicSrhMgr, 0x00200040);
            if (res != 0)
            	return false;

            return true;
        }

        // ------------------------------------------------------------------------
        //  -- ライセンス SearchManager=YES/NO 判定
        // ------------------------------------------------------------------------
        public unsafe bool HasSearchManagerLicense()
        {
            if (m_pLicSrhMgr == null)
            	return false;

            // Each Has... check returns false without a record; otherwise it returns the result of
            // the Module1 function for that license.
            return Module1.Lic_IsValid(m_pLicSrhMgr);
        }

        // ------------------------------------------------------------------------
        //  -- ライセンス CADSUPER=YES/NO 判定
        // ------------------------------------------------------------------------
        public unsafe bool HasCADSUPERLicense()
        {
            if (m_pLicSrhMgr == null)
            	return false;

            return Module1.Lic_CADSUPER(m_pLicSrhMgr);
        }

        // ------------------------------------------------------------------------
        //  -- ライセンス CADdownloadSW=YES/NO 判定
        // ------------------------------------------------------------------------
        public unsafe bool HasCSWLicense()
        {
            if (m_pLicSrhMgr == null)
            	return false;

            return Module1.Lic_CADSW(m_pLicSrhMgr);
        }
    }

    /// <summary>
    /// Holds no members besides a parameterless constructor.
    /// </summary>
    public class Utility
    {
        public Utility() { }
    }
}
