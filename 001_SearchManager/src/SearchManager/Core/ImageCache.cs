/*
 * Keeps a SQLite cache of icon images per extension and thumbnail images per file, in a database
 * file under the system settings folder. Create opens the connection through Open and builds the
 * ICON and THUMBNAIL tables when they are missing. Each other instance method returns false, null
 * or nothing while the inherited connection is null. Thumbnail reads compare the cached DATE text
 * with a threshold that defaults to the file's last-write time, so only rows at least that new
 * count. The static Put methods only queue ImageData entries on the shared datalist and never
 * touch the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;

namespace SearchManager.Core
{
    /// <summary>ȥ*' ^Ɖ摜̃LbVpSQLite wP[VF‹1</summary>
    public class ImageCache : SQLite
    {
        /// <summary>ڑf[^SiŃLbVDB̃pXj‹</summary>
        public override string DataSource
        {
            // The path is computed on every read rather than stored, and an empty result means no
            // location is available.
            get
            {
                string sSysDir = GetSystemSettingDir();
                if (string.IsNullOrEmpty(sSysDir))
                    return string.Empty;

                // For example, a settings directory of C:\Settings gives
                // C:\Settings\SMImageCache.db.
                return Path.Combine(sSysDir, "SMImageCache.db");
            }
        }

        /// <summary>Ɛ‹</summary>
        public override bool Create()
        {
            // Locking the instance makes table creation exclusive with SetIcon, SetThumbnail,
            // Remove and the clear methods, which lock the same object; the read methods take no
            // lock.
            lock (this)
            {
                try
                {
                    bool ret;

                    // ڑ
                    ret = Open();
                    if (!ret) return false;

                    // Each table is checked on its own, so a database that already has ICON but
                    // lacks THUMBNAIL gets only the missing table.
                    if (!IsCreated("ICON"))
                    {
                        // EXT is UNIQUE with NOCASE collation, so ".TXT" and ".txt" share one row
                        // and lookups match them both.
                        string[] sSql = { "CREATE TABLE ICON (EXT TEXT NOT NULL UNIQUE COLLATE NOCASE, IMAGE BLOB NOT NULL)",
                                        "CREATE INDEX IDX_ICON_EXT ON ICON (EXT)" };
                        // The conditional keeps ret false once any step fails: if the ICON
                        // statements fail, THUMBNAIL creation is still attempted and the method
                        // returns false.
                        ret = (Create(sSql)) ? ret : false;
                    }

                    if (!IsCreated("THUMBNAIL"))
                    {
                        // UNIQUE(PATH, TYPE) allows one image for each path and type pair, so one
                        // file can hold several thumbnail types; PATH ignores case.
                        string[] sSql = { "CREATE TABLE THUMBNAIL (PATH TEXT NOT NULL COLLATE NOCASE, TYPE INTEGER NOT NULL, DATE TEXT NOT NULL, IMAGE BLOB NOT NULL, UNIQUE(PATH, TYPE))",
                                        "CREATE INDEX IDX_THUMBNAIL_PATH ON THUMBNAIL (PATH)",
                                        "CREATE INDEX IDX_THUMBNAIL_TYPE ON THUMBNAIL (TYPE)",
                                        "CREATE INDEX IDX_THUMBNAIL_DATE ON THUMBNAIL (DATE)",
                                        "CREATE INDEX IDX_THUMBNAIL_PATHTYPEDATE ON THUMBNAIL (PATH, TYPE, DATE)" };
                        ret = (Create(sSql)) ? ret : false;
                    }

                    return ret;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    // The exception text is kept in errormsg, so a caller can read why false or
                    // null came back.
                    errormsg = ex.Message;
                    return false;
                }
            }
        }
        #region ACRjpL^[
        /// <summary>AR摜​</summary>
        public byte[] GetIcon(string ext)
        {
            try
            {
                if (connection == null)
                    return null;

                using (SQLiteCommand comm = new SQLiteCommand(connection))
                {
                    comm.CommandText = "SELECT IMAGE FROM ICON WHERE EXT=@ext";
                    comm.Parameters.Add(new SQLiteParameter("ext", ext));

                    using (SQLiteDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // GetBytes with a null buffer returns the blob's length, which sizes
                            // the array before the second call copies the data in.
                            byte[] image = new byte[reader.GetBytes(0, 0, null, 0, int.MaxValue)];
                            reader.GetBytes(0, 0, image, 0, image.Length);
                            return image;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                errormsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Records the icon only on the static datalist, with Type not set; a failure is only
        /// traced because a static method has no instance errormsg.
        /// </summary>
        public static void PutIcon(string extname, string date, byte[] image)
        {
            try
            {
                ImageData data = new ImageData();
                data.Key = extname;
                data.Date = date;
                data.Image = image;

                // Locking the list's SyncRoot serializes adds from different threads; code that
                // reads or drains datalist must hold the same lock.
                lock (((ICollection)datalist).SyncRoot)
                {
                    datalist.Add(data);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>wTxȍXV܂͐V‹</summary>
        public bool SetIcon(string ext, string date, byte[] image)
        {
            lock (this)
            {
                try
                {
                    if (connection == null)
                        return false;

                    // The date is checked here but never stored, because ICON has no date column.
                    if (string.IsNullOrEmpty(ext) || string.IsNullOrEmpty(date) || image == null)
                        return false;

                    using (SQLiteCommand comm = new SQLiteCommand(connection))
                    {
                        // `FbN
                        comm.CommandText = "UPDATE ICON SET IMAGE=@image WHERE EXT=@ext";
                        comm.Parameters.Add(new SQLiteParameter("ext", ext));
                        comm.Parameters.Add(new SQLiteParameter("image", image));
                        // The update runs first: a positive row count means the extension already
                        // had a row and its image was replaced, so the insert is skipped.
                        if (comm.ExecuteNonQuery() > 0)
                            return true;

                        // ݒ肳̂ őzvʓo^
                        comm.CommandText = "INSERT INTO ICON(EXT, IMAGE) VALUES(@ext, @image)";
                        comm.Parameters.Add(new SQLiteParameter("ext", ext));
                        comm.Parameters.Add(new SQLiteParameter("image", image));
                        // This is reached only when the update changed nothing, that is, when no
                        // row had this extension.
                        if (comm.ExecuteNonQuery() > 0)
                            return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    errormsg = ex.Message;
                    return false;
                }
            }
        }
        /// <summary>S폜</summary>
        public void ClearIcon()
        {
            try
            {
                // Errors are traced and stored but not returned, so a caller can't tell whether
                // any rows were removed.
                if (connection == null)
                    return;

                lock (this)
                {
                    using (SQLiteCommand comm = new SQLiteCommand(connection))
                    {
                        comm.CommandText = "DELETE FROM ICON";
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                errormsg = ex.Message;
            }
        }
        #endregion

        #region GNXvbLf[^
        /// <summary>˯Ďꗗ\p摜ۂ</summary>
        public bool HasThumbnail(string filepath, string date)
        {
            try
            {
                if (connection == null)
                    return false;

                // ˯ώw莞OɍŐVԎ擾
                if (string.IsNullOrEmpty(date))
                {
                    // When no date is given, the file's current last-write time becomes the
                    // threshold; an empty result returns false.
                    date = GetLastWriteTime(filepath);
                    if (string.IsNullOrEmpty(date))
                        return false;
                }

                using (SQLiteCommand comm = new SQLiteCommand(connection))
                {
                    // DATE is compared as text, so a row counts as current when its stored string
                    // sorts at or after the threshold; both sides must use the same format.
                    comm.CommandText = "SELECT COUNT(*) FROM THUMBNAIL WHERE (PATH=@path) AND (DATE>=@date)";
                    comm.Parameters.Add(new SQLiteParameter("path", filepath));
                    comm.Parameters.Add(new SQLiteParameter("date", date));

                    using (SQLiteDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The result is true only when exactly three rows match; because of
                            // UNIQUE(PATH, TYPE), that means three current types for this path.
                            // Two current types give false.
                            return (reader.GetInt32(0) == 3) ? true : false;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                errormsg = ex.Message;
            }
            return false;
        }

        /// <summary>wp摜</summary>
        public byte[] GetThumbnail(string filepath, string date, int type)
        {
            try
            {
                if (connection == null)
                    return null;

                // ˯ώw莞OɍŐVԎ擾
                if (string.IsNullOrEmpty(date))
                {
                    date = GetLastWriteTime(filepath);
                    if (string.IsNullOrEmpty(date))
                        return null;
                }

                using (SQLiteCommand comm = new SQLiteCommand(connection))
                {
                    // Only one type is selected, and UNIQUE(PATH, TYPE) allows at most one match;
                    // a stale row, whose DATE sorts before the threshold, gives null.
                    comm.CommandText = "SELECT IMAGE FROM THUMBNAIL WHERE (PATH=@path) AND (TYPE=@type) AND (DATE>=@date)";
                    comm.Parameters.Add(new SQLiteParameter("path", filepath));
                    comm.Parameters.Add(new SQLiteParameter("type", type));
                    comm.Parameters.Add(new SQLiteParameter("date", date));

                    using (SQLiteDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            byte[] image = new byte[reader.GetBytes(0, 0, null, 0, int.MaxValue)];
                            reader.GetBytes(0, 0, image, 0, image.Length);
                            return image;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                errormsg = ex.Message;
                return null;
            }
        }
        /// <summary>̎ʂt@Cta@Cœo^Axj</summary>
        /// <remarks>ymMoz肦ȂȂɌĂԂ</remarks>
        public static void PutThumbnail(string filepath, string date, int type, byte[] image)
        {
            // Queues the thumbnail on the static datalist under its SyncRoot lock, keyed by path
            // with its date and type; failures are only traced.
            try
            {
                ImageData data = new ImageData();
                data.Key = filepath;
                data.Date = date;
                data.Type = type;
                data.Image = image;

                lock (((ICollection)datalist).SyncRoot)
                {
                    datalist.Add(data);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>wtȍXV܂͓acœo^</summary>
        public bool SetThumbnail(string filepath, string date, int type, byte[] image)
        {
            lock (this)
            {
                try
                {
                    if (connection == null)
                        return false;

                    // Type 0 is accepted and only negative types are rejected; an empty date is
                    // allowed here because it is filled in below.
                    if (string.IsNullOrEmpty(filepath) || type < 0 || image == null)
                        return false;

                    // ˯ώw莞OɍŐVԎ擾
                    if (string.IsNullOrEmpty(date))
                    {
                        date = GetLastWriteTime(filepath);
                        if (string.IsNullOrEmpty(date))
                            return false;
                    }

                    using (SQLiteCommand comm = new SQLiteCommand(connection))
                    {
                        // `FbN
                        comm.CommandText = "UPDATE THUMBNAIL SET DATE=@date, IMAGE=@image WHERE PATH=@path AND TYPE=@type";
                        // The update also rewrites DATE, so replacing an image refreshes its
                        // timestamp for later threshold checks.
                        comm.Parameters.Add(new SQLiteParameter("path", filepath));
                        comm.Parameters.Add(new SQLiteParameter("type", type));
                        comm.Parameters.Add(new SQLiteParameter("date", date));
                        comm.Parameters.Add(new SQLiteParameter("image", image));
                        if (comm.ExecuteNonQuery() > 0)
                            return true;

                        // ݒ肳̂ őzvʓo^
                        comm.CommandText = "INSERT INTO THUMBNAIL(PATH, TYPE, DATE, IMAGE) VALUES(@path, @type, @date, @image)";
                        comm.Parameters.Add(new SQLiteParameter("path", filepath));
                        comm.Parameters.Add(new SQLiteParameter("type", type));
                        comm.Parameters.Add(new SQLiteParameter("date", date));
                        comm.Parameters.Add(new SQLiteParameter("image", image));
                        if (comm.ExecuteNonQuery() > 0)
                            return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    errormsg = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>SpėS폜</summary>
        public void ClearThumbnail()
        {
            try
            {
                if (connection == null)
                    return;

                lock (this)
                {
                    using (SQLiteCommand comm = new SQLiteCommand(connection))
                    {
                        comm.CommandText = "DELETE FROM THUMBNAIL";
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                errormsg = ex.Message;
            }
        }

        /// <summary>nύt@Cɓo^󎚂摜폜</summary>
        public bool Remove(string filepath)
        {
            lock (this)
            {
                try
                {
                    if (connection == null)
                        return false;

                    if (string.IsNullOrEmpty(filepath))
                        return false;

                    // `FbN
                    using (SQLiteCommand comm = new SQLiteCommand(connection))
                    {
                        // Every type for the path is removed at once, and PATH matching ignores
                        // case.
                        comm.CommandText = "DELETE FROM THUMBNAIL WHERE (PATH=@path)";
                        comm.Parameters.Add(new SQLiteParameter("path", filepath));
                        comm.ExecuteNonQuery();
                    }
                    // The result is true even when no row was deleted, so true means the delete
                    // ran, not that the path was cached.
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
        #endregion
    }
}
