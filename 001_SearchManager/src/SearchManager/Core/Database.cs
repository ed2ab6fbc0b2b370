/*
 * A SQLite store built on the SQLite base class that records files in MASTER (ID, case-insensitive
 * unique PATH, DATE text) and typed links between files in REFERENCE, which pairs a FILE id with a
 * CHILD id. Create opens the connection and builds any missing tables. GetMasterID finds a path's
 * row, or in its two-argument form inserts or updates it. SetReference replaces one file's links
 * of a given type, GetReferenceFiles reads those links in either direction, and Remove deletes a
 * file together with every link that touches it. PutReference and PutRemove never query the
 * database; they only add ReferenceData or RemoveData to datalist under its SyncRoot lock. Other
 * failures are traced, copied into errormsg and returned as false, -1 or an empty result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Data.SQLite;

namespace SearchManager.Core
{
    public class Database : SQLite
	{
        /// <summary>
        /// The database file is SearchManager.db inside the directory that GetSystemSettingDir
        /// returns; if that directory is empty, DataSource is empty.
        /// </summary>
        public override string DataSource
        {            
            get 
            {
                var dir = GetSystemSettingDir();
                if (String.IsNullOrEmpty(dir))
                    return String.Empty;

                return Path.Combine(dir, "SearchManager.db"); 
            }
        }

        //データベース生成
        public override bool Create()
        {
            try
            {
                // Open runs first, so on an existing database Create only opens the connection and
                // skips both table batches; lock(this) is also taken by SetReference and Remove.
                bool ret;
                lock (this)
                {
                    //作成時にデータベースを開く
                    ret = Open();
                    if (!ret)
                        return false;

                    //MASTER
                    if (!IsCreated("MASTER"))
                    {
                        // Because PATH is UNIQUE COLLATE NOCASE, "C:\A.txt" and "c:\a.txt" share
                        // one row, and every PATH=@path lookup below ignores case too.
                        string[] sqlstr = {
                            "CREATE TABLE MASTER (ID INTEGER PRIMARY KEY AUTOINCREMENT, PATH TEXT NOT NULL UNIQUE COLLATE NOCASE, DATE TEXT NOT NULL)",
                            "CREATE INDEX IDX_MASTER_PATH ON MASTER (PATH)", "CREATE INDEX IDX_MASTER_DATE ON MASTER (DATE)", "CREATE INDEX IDX_MASTER_PATHDATE ON MASTER (PATH, DATE)",
                        };
                        // ret stays true only if Open and every batch succeed; a failed MASTER
                        // batch still lets the REFERENCE batch run.
                        ret = !Create(sqlstr) ? false : ret;
                    }
                    if (!IsCreated("REFERENCE"))
                    {
                        // Both FILE and CHILD hold MASTER IDs. No foreign keys are declared, so
                        // Remove deletes the link rows itself.
                        string[] sqlstr = {
                            "CREATE TABLE REFERENCE (FILE INTEGER NOT NULL, TYPE INTEGER NOT NULL, CHILD INTEGER NOT NULL, REMARK TEXT NOT NULL)",
                            "CREATE INDEX IDX_REFERENCE_FILE ON REFERENCE (FILE)", "CREATE INDEX IDX_REFERENCE_TYPE ON REFERENCE (TYPE)", "CREATE INDEX IDX_REFERENCE_CHILD ON REFERENCE (CHILD)", "CREATE INDEX IDX_REFERENCE_FILETYPECHILD ON REFERENCE (FILE, TYPE, CHILD)",
                        };
                        ret = !Create(sqlstr) ? false : ret;
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                errormsg = ex.Message;
                return false;
            }
        }

		//マスターファイルIDを取得
		protected int GetMasterID(string filepath)
		{
			try
			{
                using (var cm = new SQLiteCommand(connection))
				{
					// Returns -1 when the path is absent or the query throws; only a throw sets
					// errormsg.
					cm.CommandText = "SELECT ID FROM MASTER WHERE PATH=@path";
					cm.Parameters.Add(new SQLiteParameter("path", filepath));
					using (var dr = cm.ExecuteReader())
					{
						// PATH is unique, so reading only the first row is enough.
						if (dr.Read())
						{
                            return dr.GetInt32(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				errormsg = ex.Message;
			}
			return -1;
		}

		//マスターファイルIDを取得
		protected int GetMasterID(string filepath, string date)
		{
			// Returns filepath's ID and creates the row if it is missing; for an existing row it
			// rewrites DATE only when date is non-empty and differs, and an empty date leaves the
			// stored value alone. A failed write or an exception gives -1.
			try
			{
				int id = -1;
				string regDate = string.Empty;
                using (var cm = new SQLiteCommand(connection))
				{
					cm.CommandText = "SELECT ID, DATE FROM MASTER WHERE PATH=@path";
					cm.Parameters.Add(new SQLiteParameter("path", filepath));
					using (var dr = cm.ExecuteReader())
					{
						if (dr.Read())
						{
							id = dr.GetInt32(0);
							regDate = dr.GetString(1);
						}
					}
				}
				// id is still -1 when the SELECT found no row, which sends control to the INSERT
				// branch.
				if (id >= 0)
				{
					//ファイルのDATEが異なればUPDATEする
					if (!String.IsNullOrEmpty(date) && date.CompareTo(regDate) != 0)
					{
                        using (var cm1 = new SQLiteCommand(connection))
						{
							cm1.CommandText = "UPDATE MASTER SET DATE=@date WHERE ID=@id";
							cm1.Parameters.Add(new SQLiteParameter("id", id));
							cm1.Parameters.Add(new SQLiteParameter("date", date));
							if (cm1.ExecuteNonQuery() == 0)
								//UPDATE失敗
								return -1;
						}
					}
				}
				else
				{
					//新規
					using (var cm1 = new SQLiteCommand(connection))
					{
						cm1.CommandText = "INSERT INTO MASTER(PATH, DATE) VALUES(@path, @date)";
                        cm1.Parameters.Add(new SQLiteParameter("path", filepath));
                        // A null or empty date is stored as "" because DATE is NOT NULL.
                        cm1.Parameters.Add(new SQLiteParameter("date", !String.IsNullOrEmpty(date) ? date : ""));
						if (cm1.ExecuteNonQuery() == 0)
							//INSERT失敗
							return -1;
					}
					// The new AUTOINCREMENT ID is read back by path; if this finds nothing, id
					// stays -1 and is returned.
					using (var cm1 = new SQLiteCommand(connection))
					{
						cm1.CommandText = "SELECT ID FROM MASTER WHERE PATH=@path";
						cm1.Parameters.Add(new SQLiteParameter("path", filepath));
						using (var dr = cm1.ExecuteReader())
						{
							if (dr.Read())
							{
								id = dr.GetInt32(0);
							}
						}
					}
				}
				return id;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				errormsg = ex.Message;
				return -1;
			}
		}

		/// <summary>
		/// True when filepath has a MASTER row whose DATE is on or after date. DATE is compared as
		/// text, so the order is right only for date strings that sort in time order. An empty date
		/// is replaced by the file's last write time, and false is returned when none can be read.
		/// </summary>
		public bool HasMaster(string filepath, string date)
		{
			//指定したパス名で指定日付以降のレコードがあるかを調べる
			try
			{
				if (connection == null)
					return false;

                //日付をファイルから取得
				if (String.IsNullOrEmpty(date))
				{
					date = base.GetLastWriteTime(filepath);
					if (String.IsNullOrEmpty(date))
						return false;
				}

                using (var cm = new SQLiteCommand(connection))
				{
					cm.CommandText = "SELECT COUNT(*) FROM MASTER WHERE PATH=@path AND DATE>=@date";
					cm.Parameters.Add(new SQLiteParameter("path", filepath));
					cm.Parameters.Add(new SQLiteParameter("date", date));
					using (var dr = cm.ExecuteReader())
					{
						if (dr.Read())
						{
							if (dr.GetInt32(0) > 0)
								return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				errormsg = ex.Message;
			}
            return false;
        }
        
        /// <summary>
        /// With parent false it reads rows whose FILE is this path and returns the CHILD paths;
        /// with parent true it reads rows whose CHILD is this path and returns the FILE paths. The
        /// result maps path to remark.
        /// </summary>
        public Dictionary<string, string> GetReferenceFiles(string filepath, eReferenceType type, bool parent)
        {
            var files = new Dictionary<string, string>();
            try
            {
                if (connection == null)
                    return files;

                using (var cm = new SQLiteCommand(connection))
                {
                    // Only the column names are placed by string.Format; the type and path are
                    // passed as parameters.
                    cm.CommandText = string.Format(
                                "SELECT " +
                                    "(SELECT MASTER.PATH FROM MASTER WHERE MASTER.ID=REFERENCE.{0}) AS FILEPATH, " +
                                    "REFERENCE.REMARK " +
                                "FROM " +
                                    "REFERENCE " +
                                "WHERE " +
                                    "(REFERENCE.TYPE=@type) AND REFERENCE.{1} = (SELECT MASTER.ID FROM MASTER WHERE MASTER.PATH=@path)",
                                parent ? "FILE" : "CHILD", parent ? "CHILD" : "FILE");
                    cm.Parameters.Add(new SQLiteParameter("type", type));
                    cm.Parameters.Add(new SQLiteParameter("path", filepath));
                    using (var dr = cm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var value1 = dr.GetValue(0);
                            // A link whose ID has no MASTER row yields a null path and is skipped;
                            // a null or empty remark becomes "", and a path seen twice keeps the
                            // last remark read.
                            if (value1 != null && !String.IsNullOrEmpty(value1.ToString()))
                            {
                               var value2 = dr.GetValue(1);
                                if (value2 != null && !String.IsNullOrEmpty(value2.ToString()))
                                {
                                    files[value1.ToString()] = value2.ToString();
                                }
                                else
                                {
                                    files[value1.ToString()] = string.Empty;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                errormsg = ex.Message;
            }
            return files;
        }

        /// <summary>
        /// Static, and it does no database work: it only adds the request to datalist. Exceptions
        /// are traced, and errormsg is not set.
        /// </summary>
        public static void PutReference(string filepath, string date, eReferenceType type, KeyValuePair<string, string>[] children)
        {
            try
            {
                var data = new ReferenceData();
                data.Key = filepath;
                data.Date = date;
                data.Type = type;
                data.Children = children;
                lock (((System.Collections.ICollection)datalist).SyncRoot)
                {
                    datalist.Add(data);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

		/// <summary>
		/// Steps: upsert the parent's row, delete all of its REFERENCE rows of this type, then for
		/// each child upsert its row and insert a link whose remark is the pair's value. An empty
		/// children array just clears those links and returns true. A null children array, an empty
		/// filepath, a missing date or a failed lookup or insert returns false.
		/// </summary>
		public bool SetReference(string filepath, string date, eReferenceType type, KeyValuePair<string, string>[] children)
		{
			try
			{
				if (connection == null)
					return false;

				if (String.IsNullOrEmpty(filepath) || children == null)
					return false;

                //日付をファイルから取得
				if (String.IsNullOrEmpty(date))
				{
					date = GetLastWriteTime(filepath);
					if (String.IsNullOrEmpty(date))
						return false;
				}

				// The lock keeps the upsert, delete and inserts of one call from interleaving with
				// Create, Remove or another SetReference on this instance.
				lock (this)
				{
					//マスターファイルのレコードを更新/追加
					int file = GetMasterID(filepath, date);
					if (file < 0)
					{
						return false;
					}
                    using (var cm1 = new SQLiteCommand(connection))
					{
						//既存レコードを削除
						cm1.CommandText = "DELETE FROM REFERENCE WHERE (FILE=@file) AND (TYPE=@type)";
						cm1.Parameters.Add(new SQLiteParameter("file", file));
						cm1.Parameters.Add(new SQLiteParameter("type", type));
						cm1.ExecuteNonQuery();
					}
					//CHILDリストを追加
					foreach (var entry in children)
					{
						//マスターファイルのレコードを更新/追加
						int child = GetMasterID(entry.Key, GetLastWriteTime(entry.Key));
						if (child < 0)
						{
							return false;
						}
                        using (var cm1 = new SQLiteCommand(connection))
						{
							cm1.CommandText = "INSERT INTO REFERENCE(FILE, TYPE, CHILD, REMARK) VALUES(@file, @type, @child, @remark)";
							cm1.Parameters.Add(new SQLiteParameter("file", file));
							cm1.Parameters.Add(new SQLiteParameter("type", type));
							cm1.Parameters.Add(new SQLiteParameter("child", child));
							cm1.Parameters.Add(new SQLiteParameter("remark", entry.Value));
							if (cm1.ExecuteNonQuery() == 0)
								return false;
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				errormsg = ex.Message;
				return false;
			}
		}

        /// <summary>
        /// Static, like PutReference: it only adds a RemoveData for filepath to datalist.
        /// </summary>
        public static void PutRemove(string filepath)
        {
            try
            {
                var data = new RemoveData();
                data.Key = filepath;
                lock (((System.Collections.ICollection)datalist).SyncRoot)
                {
                    datalist.Add(data);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

		public bool Remove(string filepath)
		{
			try
			{
				if (connection == null)
					return false;

				if (String.IsNullOrEmpty(filepath))
					return false;

				lock (this)
				{
					//マスターファイルのレコードを削除
					errormsg = string.Empty;
					// errormsg was cleared just above, so a -1 here with errormsg still empty
					// means the path was not found, while a non-empty errormsg means the query
					// threw.
					int file = GetMasterID(filepath);
					if (file < 0)
					{
						// A path that was never stored counts as already removed; a failed lookup
						// does not.
						return String.IsNullOrEmpty(errormsg);
					}
                    using (var cm1 = new SQLiteCommand(connection))
					{
						cm1.CommandText = "DELETE FROM MASTER WHERE (ID=@id)";
						cm1.Parameters.Add(new SQLiteParameter("id", file));
						cm1.ExecuteNonQuery();
					}
					//FILEかCHILDに存在するレコードを削除
                    using (var cm1 = new SQLiteCommand(connection))
					{
						// Links are deleted whether this file is the parent or the child. The row
						// counts from both deletes are ignored, so the method returns true even
						// when nothing matched.
						cm1.CommandText = "DELETE FROM REFERENCE WHERE (FILE=@file) OR (CHILD=@file)";
						cm1.Parameters.Add(new SQLiteParameter("file", file));
						cm1.ExecuteNonQuery();
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				errormsg = ex.Message;
				return false;
			}
		}
	}
}
