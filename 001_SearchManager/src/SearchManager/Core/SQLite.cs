/*
 * Base class for SQLite stores, with one connection per instance and a static queue of FileData
 * entries shared by all instances. A subclass supplies DataSource and Create(). Open must succeed
 * before IsCreated or Create(string[]) can do any work, since both return false while connection
 * is null. TimerUpdateDB takes a copy of the queue under its lock. It writes image and remove
 * entries to an ImageCache, then reference and remove entries to a Database, each in one
 * transaction, and puts the entries that were not stored back at the front of the queue.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using SearchManager.Core;

namespace SearchManager.Core
{
	/// <summary>
	/// SQLite操作回りの抽象クラスです
	/// </summary>
	public abstract class SQLite : System.IDisposable
	{
		/// <summary>
		/// 参照タイプ識別コード
		/// </summary>
		public enum eReferenceType
		{
			/// <summary>なし</summary>
			eNone,
			/// <summary>SW引用</summary>
			eSWReference,
			/// <summary>SWリンク</summary>
			eSWHyperlink,
		}

		#region 定数
		/// <summary>
		/// DB情報更新用の待ち時間
		/// </summary>
		private const int TIMER_INTERVAL = 15000;
		#endregion

		#region メンバ変数
		/// <summary>
		/// データベース接続用のコネクション
		/// </summary>
		protected SQLiteConnection	connection = null;
		/// <summary>
		/// 処理結果のエラーメッセージ
		/// </summary>
		protected string errormsg = string.Empty;
		#endregion

		#region 静的メンバ変数
		/// <summary>
		/// DB化対象ファイルの情報にアクセス可能なタイマー
		/// </summary>
		protected static Timer	timer = null;
		/// <summary>
		/// DB化対象のファイルの情報が溜まるリスト
		/// </summary>
		protected static List<FileData>	datalist = new List<FileData>();
		#endregion

		#region SQLite抽象プロパティ
		/// <summary>
		/// データソースの取得
		/// </summary>
		public abstract string DataSource { get; }

		/// <summary>
		/// データベースを生成します
		/// </summary>
		public abstract bool Create();
		#endregion

		#region 静的メソッド
		/// <summary>
		/// 情報更新用のタイマーをスタートします
		/// </summary>
		public static void StartTimer()
		{
			// A running timer is stopped first, which also flushes the queue. A due time of 0 runs
			// the first flush at once, then every 15 seconds.
			if( timer != null ) StopTimer();
			timer = new Timer( TimerUpdateDB, null, 0, TIMER_INTERVAL );
		}

		/// <summary>
		/// 情報更新用のタイマーを終了します
		/// </summary>
		public static void StopTimer()
		{
			if( timer != null ) {
				// Wait for a running callback, so its failed entries are requeued before the flush.
				using( ManualResetEvent done = new ManualResetEvent( false ) ) {
					// Dispose returns false when the timer is already disposed, and then the event
					// would never be signalled, so waiting only on true avoids blocking forever.
					if( timer.Dispose( done ) ) done.WaitOne();
				}
			}
			timer = null;
			// With no timer left, the last flush runs on the calling thread. Entries that still
			// fail stay in datalist.
			UpdateNow();
		}

		/// <summary>
		/// 情報を即座に更新します
		/// </summary>
		public static bool UpdateNow()
		{
			TimerUpdateDB( null );
			// True only when the queue is empty after the flush, which includes entries that other
			// threads queued in the meantime.
			return datalist.Count==0;
		}
		#endregion

		#region 静的メソッド
		/// <summary>
		/// 一定間隔もしくは終了する直前に実行されるDB登録処理です
		/// </summary>
		/// <param name="o">タイマー用オイブジェクト(使用不可)</param>
		protected static void TimerUpdateDB(object o)
		{
			// Unlocked early exit. The real copy happens under the lock below.
			if( datalist.Count == 0 ) return;

			// 一時的な変数にコピー
			List<FileData>	copylist = new List<FileData>();
			// Copy and clear happen as one step only if code adding to datalist takes this same
			// SyncRoot lock.
			lock(((System.Collections.ICollection)datalist).SyncRoot)
			{
				copylist.AddRange( datalist );
				datalist.Clear();
			}

			// --------------------------------------------
			// サムネイル、アイコンをデータベースに格納
			// --------------------------------------------
			if( copylist.Count > 0 )
			{
				using( ImageCache cache = new ImageCache() ) {
					try {
						// If Create fails, nothing is marked stored, so every entry goes on to the
						// next stage and is requeued.
						if( cache.Create() ) {
							SQLiteTransaction transaction = cache.connection.BeginTransaction();
							try {
								foreach( FileData data in copylist ) {
									// Reference entries are not matched by this switch and keep
									// Result false, so they pass on to the Database stage.
									if( data.Result ) continue;

									// データを格納
									switch( data.DataType ) {
									case FileData.eDataType.eImage: {
											ImageData imgdata = data as ImageData;
											// サムネイルとアイコン
											if( imgdata.Type < ImageData.IMAGE_SMALL_TYPE ) imgdata.Result = cache.SetThumbnail( imgdata.Key, imgdata.Date, imgdata.Type, imgdata.Image );
											else imgdata.Result = cache.SetIcon( imgdata.Key, imgdata.Date, imgdata.Image );
											break;
										}
										// 削除
									case FileData.eDataType.eRemove: {
											RemoveData remdata = data as RemoveData;
											// The result is ignored here, so a remove entry stays
											// in copylist and is also applied to the Database
											// below, which sets its Result.
											cache.Remove( remdata.Key );
											break;
										}
									}
								}
								// Any exception before this point disposes the transaction
								// uncommitted, which rolls back all writes in this batch.
								transaction.Commit();
							} finally {
								if( transaction != null ) transaction.Dispose();
							}
							// Example: an image that was stored, a reference and a remove come in;
							// the reference and the remove go on to the next stage.
							copylist.RemoveAll( data => data.Result );
						}
					} catch {
						// Entries that were marked true before a rolled-back failure are reset
						// too, so they stay in copylist and are requeued.
						foreach( FileData data in copylist ) data.Result = false;
					}
				}
			}

			// --------------------------------------------
			// 参照関係をデータベースに格納
			// --------------------------------------------
			if( copylist.Count > 0 ) {
				using( Database database	= new Database() ) {
					try {
						if( database.Create() ) {
							SQLiteTransaction transaction = database.connection.BeginTransaction();
							try {
								foreach( FileData data in copylist ) {
									if( data.Result ) continue;

									// データを格納
									switch( data.DataType ) {
									// 参照情報
									case FileData.eDataType.eReference: {
											ReferenceData refdata = data as ReferenceData;
											// Result is set only from SetReference's return value,
											// so a false return keeps the entry for the next
											// flush.
											refdata.Result = database.SetReference( refdata.Key, refdata.Date, refdata.Type, refdata.Children );
											break;
										}
										// 削除
									case FileData.eDataType.eRemove: {
											RemoveData remdata = data as RemoveData;
											remdata.Result = database.Remove( remdata.Key );
											break;
										}
									}
								}
								transaction.Commit();
							} finally {
								if( transaction != null ) transaction.Dispose();
							}
							// Image entries that failed above also reach this stage unmatched, so
							// they remain here and are requeued.
							copylist.RemoveAll( data => data.Result );
						}
					} catch {
						foreach( FileData data in copylist ) data.Result = false;
					}
				}
			}

			// --------------------------------------------
			// 格納できなかったものをリストに戻しておく
			// --------------------------------------------
			if( copylist.Count > 0 ) {
				// Requeued entries keep Result false, so the next flush tries them again, and
				// remove entries are applied to both stores again.
				lock(((System.Collections.ICollection)datalist).SyncRoot) {
					// Ahead of entries queued during the flush, so the queue keeps its order.
					datalist.InsertRange( 0, copylist );
				}
			}
		}
		#endregion

		#region デストラクタ
		~SQLite()
		{
			// Passes false so that the managed connection, which may already be finalized, is not
			// touched.
			Dispose( false );
		}
		#endregion

		#region IDisposable メンバ
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected void Dispose( bool disposing )
		{
			if( disposing ) {
				// Setting connection to null makes later IsCreated and Create(string[]) calls
				// return false instead of using a disposed connection.
				if( connection != null ) connection.Dispose();
				connection = null;
			}
		}
		#endregion

		#region エラーに関する関数
		/// <summary>
		/// 発生したエラーのメッセージを取得します
		/// </summary>
		public string LastErrorMessage
		{
			get { return errormsg; }
		}
		#endregion

		#region 設定ファイルに関する関数
		/// <summary>
		/// 設定情報を保存ディレクトリを取得します
		/// </summary>
		protected string GetSystemSettingDir()
		{
			string systemsdir = String.Empty;
			try {
				// The default is a fixed subfolder of LocalApplicationData. A non-empty
				// SystemSetting registry value replaces it with that value's directory part. If an
				// exception occurs, whatever value was set so far is returned, which may be empty.
				systemsdir = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ) + @"\Zallevel\SearchManager";
				using( RegistryKey regkey = Registry.CurrentUser.OpenSubKey( @"Software\Zallevel\SearchManager" ) ) {
					if( regkey != null ) {
						string value = regkey.GetValue( "SystemSetting" ) as string;
						if( !String.IsNullOrEmpty( value ) ) systemsdir = Path.GetDirectoryName(value);
					}
				}
				if( !System.IO.Directory.Exists(systemsdir) ) System.IO.Directory.CreateDirectory( systemsdir );
			} catch( System.Exception ex ) {
				System.Diagnostics.Trace.WriteLine( ex.ToString() );
			}
			return systemsdir;
		}
		#endregion

		#region データベースの生成関係
		/// <summary>
		/// データベースを開きます
		/// </summary>
		public bool Open()
		{
			try {
				string	datasource	= DataSource;
				if( String.IsNullOrEmpty( datasource ) ) return false;

				// The Uri constructor throws on a relative path, so a relative DataSource ends in
				// the catch and Open returns false.
				Uri uri = new Uri(datasource);
				// Example: \\server\share\a.db becomes \\\\server\share\a.db before it goes into
				// the connection string.
				if( uri.IsUnc && datasource.StartsWith(@"\\") ) datasource = @"\\"+datasource;

				// Shares a lock with Create(string[]), so building and opening the connection
				// cannot overlap with table creation on this instance.
				lock( this ) {
					// コネクション生成
					SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
					builder.DataSource		= datasource;
					builder.Version			= 3;
					// CacheSize is a page count and DefaultTimeout is in seconds.
					builder.CacheSize		= 4000;
					builder.DefaultTimeout	= 180;
					connection = new SQLiteConnection( builder.ConnectionString );
					// 接続
					connection.Open();
				}
				return true;
			} catch( System.Exception ex ) {
				System.Diagnostics.Trace.WriteLine( ex.ToString() );
				errormsg	= ex.Message;
				return false;
			}
		}

		/// <summary>
		/// テーブルがあるかどうかを確認します
		/// </summary>
		protected bool IsCreated( string tablename )
		{
			try {
				if( connection == null ) return false;
				using( SQLiteCommand command = new SQLiteCommand(connection) ) {
					command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@name";
					command.Parameters.Add( new SQLiteParameter("name", tablename) );
					using( SQLiteDataReader reader = command.ExecuteReader() ) {
						// COUNT(*) always returns one row, so the test is whether that count is
						// above zero.
						if( reader.Read() && reader.GetInt32( 0 ) > 0 ) {
							return true;
						}
					}
				}
				return false;
			} catch( System.Exception ex ) {
				System.Diagnostics.Trace.WriteLine( ex.ToString() );
				errormsg	= ex.Message;
				return false;
			}
		}

		/// <summary>
		/// テーブルを新規作成します
		/// </summary>
		protected bool Create( string[] createquery )
		{
			try {
				if( connection == null ) return false;
				lock( this ) {
					using( SQLiteCommand command = new SQLiteCommand(connection) ) {
						// The queries run in array order with no transaction. If one fails, the
						// earlier ones stay applied, the error message is kept and the method
						// returns false.
						foreach( string query in createquery ) {
							command.CommandText = query;
							command.ExecuteNonQuery();
						}
					}
				}
				return true;
			} catch( System.Exception ex ) {
				System.Diagnostics.Trace.WriteLine( ex.ToString() );
				errormsg	= ex.Message;
				return false;
			}
		}
		#endregion

		#region ファイルの操作
		/// <summary>
		/// 最終更新日付を取得します
		/// </summary>
		protected string GetLastWriteTime( string filepath )
		{
			if( string.IsNullOrEmpty( filepath ) || !File.Exists( filepath ) ) return string.Empty;
			// A missing or empty path gives an empty string. In a custom format, '/' is replaced
			// by the current culture's date separator.
			return File.GetLastWriteTime( filepath ).ToString( "yyyy/MM/dd HH:mm:ss" );
		}
		#endregion
	}
}
