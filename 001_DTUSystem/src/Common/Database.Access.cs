/*
 * Defines plain data classes for read items, concentrators (DTUs), their meters and meter
 * readings, plus a static Database class that moves them to and from OLE DB tables. Database keeps
 * one shared connection, opened on demand with the connection string in DBParam. Every public
 * method that touches the database locks on DBParam, calls DBConnect, runs parameterized SQL and
 * maps result columns by ordinal. On failure it closes the connection and rethrows a new Exception
 * carrying the method name, message and stack trace. DBParam must be set before the first call,
 * because locking on a null reference throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using System.Data;
using System.Data.OleDb;
using System.Security;

namespace DTUSystem.Common
{
    //抄读项
    public class CReadItem
    {
        public int item_id;
        public string enname;//英文简称
        public string cnname;//中文名称
        public string format;//格式
        public string format2007;//2007格式
        public int symbol;//标志字典码
        public string units;//单位
        /// <summary>
        /// Id of the parent read item; loadItem treats 0 as top level and otherwise attaches the
        /// item under the item whose item_id matches.
        /// </summary>
        public int sjjd;
        public string di1; //前1字节DI
        public string di0; //前1字节DI
        public string d3; //数据域第3字节
        public string d2; //数据域第2字节
        public string d1; //数据域第1字节
        public string d0; //数据域第0字节
        public string DI698; //698地址
        /// <summary>
        /// Read from the database as a 16-bit value.
        /// </summary>
        public int fl;

        /// <summary>
        /// None of the database methods here fill result, value or error.
        /// </summary>
        public bool result;
        public string value;
        public string error;

        /// <summary>
        /// Filled by loadItem with the items whose sjjd equals this item's item_id.
        /// </summary>
        public List<CReadItem> Childs=new List<CReadItem>();

        public CReadItem(){}

    }
    //DTU集中器
    public class CDTU
    {
        private string m_did = "";
        public string DID
        {
            get
            {
                return m_did;
            }
            // Trims the value, left-pads it with '0' to 24 characters, keeps the first 24 and
            // upper-cases it. For example, "1" becomes 23 zeros followed by "1", and a
            // 30-character value keeps only its leftmost 24. A null value throws at Trim.
            set
            {
                value = value.Trim();
                m_did = value.PadLeft(24, '0').Substring(0, 24).ToUpper();
            }

        }

        public string DTUName = "";
        public int GroupID = 0;
        public string Region = "";
        public string ServerInfo;
        public string Comment = "";
        /// <summary>
        /// The id this object was last loaded or saved under. updateDTU uses it to find the row, so
        /// changing DID and then calling updateDTU renames the row.
        /// </summary>
        public string OldDID;
        public int Attempts = 3;
        public int WaitTimeout = 8000;
        public int RetryWait = 5000;
        public int Loops = 2;
        public int ItemDelay = 200;
        public int RetryNoOnLine = 1;
        /// <summary>
        /// Uses the STATE_ constants below.
        /// </summary>
        public int WorkState = 1;		//工作状态 0-DTU停止工作，1-DTU正在工作，2-DTU等待工作
        public int WorkInterval = 0;
        public int UserID=0;
        public object DataObject;

        public List<CDTUMeter> MeterList = new List<CDTUMeter>();

        public CDTU()
        {
            DID = "1";
            GroupID = 0;
            Region = "";
            DTUName = "";
            Comment = "";
            // Copies the already padded DID, so a new object starts with OldDID equal to DID.
            OldDID = DID;
        }
        public override string ToString()
        {
            return DID;
        }

        //工作状态
        public const int STATE_STOPED = 0;
        public const int STATE_READING = 1;
        public const int STATE_WAITING = 2;
        //集中器返回数据状态
        public const int DATA_TIMEOUT = 0;
        /// <summary>
        /// Return-status codes for data from the concentrator; no method in this file reads them.
        /// </summary>
        public const int DATA_READOK = 1;
        public const int DATA_NOONLINE = 2;
        public const int DATA_BUSY = 3;
        public const int DATA_ERROR = 4;

    }
    //DTU集中器下面的电表
    public class CDTUMeter
    {
        private string m_mid = "";
        private string m_did = "";
        public string MID
        {
            get
            {
                return m_mid;
            }
            // Left-pads with '0' to 12 characters and keeps the first 12. Unlike the DTU id, it is
            // neither trimmed nor upper-cased: "1" becomes "000000000001".
            set
            {
                m_mid = value.PadLeft(12, '0').Substring(0, 12);
            }
        }
        public string DID
        {
            get
            {
                return m_did;
            }
            // Same padding as CDTU.DID but without upper-casing, so a lower-case id stays
            // lower-case here.
            set
            {
                value = value.Trim();
                m_did = value.PadLeft(24, '0').Substring(0, 24);
            }
        }

        public CDTU DTU;
        public int UserID=0;
        /// <summary>
        /// Index into the names added by Database.loadDTUMeterTypeList.
        /// </summary>
        public int ProtocolType;
        public int SchemID;
        public string LastValue; //最后读取的电量数据
        public string LastReadDateTime;
        public string OLDMID;
        public string Comment = "";
        public List<CDTUMeterData> DataList = new List<CDTUMeterData>();

        public string ProductKey;
        public string DeviceName;
        public string DeviceSecret;
        public int PowerStatus;

        public int ReadResult;	//读数是否成功
        public string Error;

        public CDTUMeter()
        {
            DID = "0";
            ProtocolType = 0;
            MID = "1";
            // Copies the padded MID.
            OLDMID = MID;
            Comment = "";
        }

        public override string ToString()
        {
            return m_mid;
        }
    }
    //电表读数数据
    public class CDTUMeterData
    {
        public CDTUMeter Meter;
        public string DID;
        public string MID;
        public string ReadTimeSegment;
        public string ReadDateTime;
        public int ItemID;
        public string ItemName;
        public CReadItem ReadItem;
        public string Error;
        public int ReadResult;	//读数是否成功
        public int Loop;
        public bool TryOK = false;

        /// <summary>
        /// Of these fields, only MID, ReadDateTime, ItemName and DataValue are written by
        /// AddDTUMeterData and read back by GetDTUMeterDataList.
        /// </summary>
        public string DataValue = "";
        public bool Enabled = true;
        public CDTUMeterData(){}
    }
    //数据库访问
    public static class Database
    {
        /// <summary>
        /// Created lazily by DBConnect and set back to null by DBDisconnect, so the next DBConnect
        /// builds a fresh connection.
        /// </summary>
        private static System.Data.OleDb.OleDbConnection m_conn;
        /// <summary>
        /// OLE DB connection string, and also the object every method locks on. Assigning a new
        /// string changes the lock object, so callers holding the old and new strings do not
        /// exclude each other.
        /// </summary>
        public static string DBParam;

        //*****************
        //连接数据库
        //*****************
        public static void DBConnect()
        {
            // The monitor lock is reentrant, so the public methods can call this while already
            // holding the lock. The connection string is set only while the connection is not
            // open.
            lock (DBParam)
            {
                if (m_conn == null)
                {
                    m_conn = new OleDbConnection();
                }
                if (m_conn.State != ConnectionState.Open)
                {
                    m_conn.ConnectionString = DBParam;
                    m_conn.Open();
                }
            }

        }
        //*******************
        //断开数据库连接
        //*******************
        public static void DBDisconnect()
        {
            // Closes and drops the connection. The public methods call this in their catch blocks,
            // so a failed call leaves the next call to reconnect from scratch.
            lock (DBParam)
            {
                if(m_conn!=null) 
                    m_conn.Close();
                m_conn = null;
            }
        }


        //************************
        //读取抄读项列表
        //************************
        public static List<CReadItem> GetReadItemList()
        {
            // Builds the read-item tree starting from the rows with sjjd 0: top-level items go
            // into the returned list and their descendants into each item's Childs.
            lock (DBParam)
            {
                List<CReadItem> list = new List<CReadItem>();

                try
                {
                    DBConnect();
                    loadItem(list, null, "0");
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("GetReadItemList: {0}\r\n {1}", e.Message, e.StackTrace));
                }

                return list;
            }
        }

        /// <summary>
        /// Recursive: pre is the parent id as text, converted to an integer for the query. While
        /// the current row's reader is still open, it queries that row's children, so the sjjd
        /// links must form a tree without cycles. For example, item 5 with sjjd 0 goes into list,
        /// then rows with sjjd 5 are added to item 5's Childs. Column 13 is skipped; every other
        /// column from 0 to 16 must be non-null.
        /// </summary>
        private static void loadItem(List<CReadItem> list, CReadItem ri,string pre)
        {
                OleDbCommand cm = m_conn.CreateCommand();
                cm.CommandText = "select * from dtu_read_item where sjjd=@sjjd order by id";
                cm.Parameters.AddWithValue("@sjjd", Convert.ToInt32(pre));
                OleDbDataReader dr = cm.ExecuteReader();
                while (dr.Read())
                {
                    CReadItem ln = new CReadItem();
                    ln.item_id = dr.GetInt32(0);
                    ln.enname = dr.GetString(1);
                    ln.di1 = dr.GetString(2);
                    ln.di0 = dr.GetString(3);
                    ln.d3 = dr.GetString(4);
                    ln.d2 = dr.GetString(5);
                    ln.d1 = dr.GetString(6);
                    ln.d0 = dr.GetString(7);
                    ln.DI698 = dr.GetString(8);
                    ln.format = dr.GetString(9);
                    ln.format2007 = dr.GetString(10);
                    ln.symbol = dr.GetInt32(11);
                    ln.sjjd = dr.GetInt32(12);
                    ln.units = dr.GetString(14);
                    ln.fl = dr.GetInt16(15);
                    ln.cnname = dr.GetString(16);
                    if(ri==null)
                    {
                        list.Add(ln);
                    }
                    else
                    {
                        ri.Childs.Add(ln);
                    }
                    loadItem(list, ln, ln.item_id.ToString());
                }
                dr.Close();
        }
        //************************
        //读取集中器列表
        //************************
        public static List<CDTU> GetDTUList()
        {
            // Every dtu_info row becomes a CDTU. Columns 1, 3, 5 and 14 may be null and fall back
            // to "" or 0; a null in any other mapped column throws and fails the whole call.
            List<CDTU> list = new List<CDTU>();

            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "select * from dtu_info";
                    cm.CommandText = sql;
                    OleDbDataReader reader = cm.ExecuteReader();

                    while (reader.Read())
                    {
                        CDTU dtu = new CDTU();
                        dtu.DID = reader.GetString(0);
                        // OldDID keeps the stored text without the DID setter's padding or
                        // upper-casing, so updateDTU's where clause matches the row exactly as
                        // stored.
                        dtu.OldDID = reader.GetString(0);
                        if (reader.IsDBNull(1))
                        {
                            dtu.DTUName = "";
                        }
                        else
                        {
                            dtu.DTUName = reader.GetString(1);
                        }
                        dtu.GroupID = reader.GetInt32(2);
                        if (reader.IsDBNull(3))
                        {
                            dtu.Region = "";
                        }
                        else
                        {
                            dtu.Region = reader.GetString(3);
                        }
                        dtu.ServerInfo = reader.GetString(4);
                        if (reader.IsDBNull(5))
                        {
                            dtu.Comment = "";
                        }
                        else
                        {
                            dtu.Comment = reader.GetString(5);
                        }
                        dtu.Attempts = reader.GetInt32(6);
                        dtu.WaitTimeout = reader.GetInt32(7);
                        dtu.RetryWait = reader.GetInt32(8);
                        dtu.Loops = reader.GetInt32(9);
                        dtu.ItemDelay = reader.GetInt32(10);
                        dtu.RetryNoOnLine = reader.GetInt32(11);
                        dtu.WorkState = reader.GetInt32(12);
                        dtu.WorkInterval = reader.GetInt32(13);
                        if (reader.IsDBNull(14))
                        {
                            dtu.UserID = 0;
                        }
                        else
                        {
                            dtu.UserID = reader.GetInt32(14);
                        }
                        list.Add(dtu);
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("GetDTUList: {0}\r\n {1}", e.Message, e.StackTrace));
                }
                return list;
            }
        }
        //载入DTU
        public static void LoadDTU(CDTU dtu)
        {
            // Refills the given object from the row whose dtu_id equals dtu.DID, leaving DID and
            // OldDID unchanged. When no row matches, the object is left as it was; when several
            // match, the last one read wins.
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "select * from dtu_info where dtu_id=@id";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@id", dtu.DID);
                    OleDbDataReader reader = cm.ExecuteReader();
                    while (reader.Read())
                    {

                        if (reader.IsDBNull(1))
                        {
                            dtu.DTUName = "";
                        }
                        else
                        {
                            dtu.DTUName = reader.GetString(1);
                        }
                        dtu.GroupID = reader.GetInt32(2);
                        if (reader.IsDBNull(3))
                        {
                            dtu.Region = "";
                        }
                        else
                        {
                            dtu.Region = reader.GetString(3);
                        }
                        dtu.ServerInfo = reader.GetString(4);
                        if (reader.IsDBNull(5))
                        {
                            dtu.Comment = "";
                        }
                        else
                        {
                            dtu.Comment = reader.GetString(5);
                        }
                        dtu.Attempts = reader.GetInt32(6);
                        dtu.WaitTimeout = reader.GetInt32(7);
                        dtu.RetryWait = reader.GetInt32(8);
                        dtu.Loops = reader.GetInt32(9);
                        dtu.ItemDelay = reader.GetInt32(10);
                        dtu.RetryNoOnLine = reader.GetInt32(11);
                        dtu.WorkState = reader.GetInt32(12);
                        dtu.WorkInterval = reader.GetInt32(13);
                        if (reader.IsDBNull(14))
                        {
                            dtu.UserID = 0;
                        }
                        else
                        {
                            dtu.UserID = reader.GetInt32(14);
                        }
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("LoadDTU = {0}...{1}\r\n {2}", dtu.DID,e.Message, e.StackTrace));
                }
            }
        }
        //************************
        //读取集中器表端列表
        //************************
        public static List<CDTUMeter> GetDTUMeterList()
        {
            // Every meter row is mapped in meter_id order. A null user_id becomes 1, unlike the 0
            // used for DTUs, and a null dtu_id becomes "", which the DID setter pads to 24 zeros.
            // Columns 3 and 6 must be non-null. The DTU reference is not set here.
            List<CDTUMeter> list = new List<CDTUMeter>();

            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    cm.Connection = m_conn;
                    String sql = "select * from dtu_meter order by meter_id";
                    cm.CommandText = sql;
                    OleDbDataReader reader = cm.ExecuteReader();

                    while (reader.Read())
                    {

                        CDTUMeter meter = new CDTUMeter();
                        meter.MID = reader.GetString(0);
                        if (reader.IsDBNull(1))
                        {
                            meter.UserID = 1;
                        }
                        else
                        {
                            meter.UserID = reader.GetInt16(1);
                        }
                        if (reader.IsDBNull(2))
                        {
                            meter.DID = "";
                        }
                        else
                        {
                            meter.DID = reader.GetString(2);
                        }
                        meter.ProtocolType = reader.GetInt16(3);
                        if (reader.IsDBNull(4))
                        {
                            meter.LastValue = "";
                        }
                        else
                        {
                            meter.LastValue = reader.GetString(4);
                        }
                        if (reader.IsDBNull(5))
                        {
                            meter.LastReadDateTime = "";
                        }
                        else
                        {
                            meter.LastReadDateTime = reader.GetString(5);
                        }
                        meter.SchemID = reader.GetInt16(6);
                        if (reader.IsDBNull(7))
                        {
                            meter.ProductKey="";
                        }
                        else
                        {
                            meter.ProductKey = reader.GetString(7);
                        }
                        if (reader.IsDBNull(8))
                        {
                            meter.DeviceName = "";
                        }
                        else
                        {
                            meter.DeviceName = reader.GetString(8);
                        }
                        if (reader.IsDBNull(9))
                        {
                            meter.DeviceSecret = "";
                        }
                        else
                        {
                            meter.DeviceSecret = reader.GetString(9);
                        }
                        list.Add(meter);
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("GetDTUMeterList: {0}\r\n {1}", e.Message, e.StackTrace));
                }
                return list;
            }
        }
        //************************
        //添加表记录
        //************************
        public static void AddDTUMeterData(CDTUMeterData md)
        {
            // Inserts one reading unless a row with the same meter_id, read_datetime and data_name
            // already exists; in that case it returns without any error. The check and the insert
            // run under the same lock, so two calls through this class cannot both insert the same
            // reading.
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "select count(*) as c from dtu_meter_data where meter_id=@mid and read_datetime=@etime and data_name=@dataname";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@mid", md.MID);
                    cm.Parameters.AddWithValue("@etime", md.ReadDateTime);
                    cm.Parameters.AddWithValue("@dataname", md.ItemName);
                    OleDbDataReader reader = cm.ExecuteReader();
                    reader.Read();
                    if (reader.GetInt32(0) > 0)
                    {
                        //这笔记录已经存在，则忽略这笔记录
                        reader.Close();
                        return;
                    }
                    reader.Close();
                    // The insert names no columns, so the four values must match the order of
                    // dtu_meter_data's columns: meter id, read time, item name, value.
                    sql = "insert into dtu_meter_data values(@mid,@etime,@dataname, @datavalue)";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@mid", md.MID);
                    cm.Parameters.AddWithValue("@etime", md.ReadDateTime);
                    cm.Parameters.AddWithValue("@dataname", md.ItemName);
                    cm.Parameters.AddWithValue("@datavalue", md.DataValue);
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("AddDTUMeterData = {0}\r\n {1}", e.Message, e.StackTrace));
                }
            }
        }
        /// <summary>
        /// Returns "" when the table has no meters. Because meter ids are zero-padded to 12
        /// characters, text order matches numeric order for digit-only ids: "000000000100" sorts
        /// above "000000000099".
        /// </summary>
        public static String getMaxDTUMeterID()
        {
            lock (DBParam)
            {
                string mid = "";
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    cm.CommandText = "select max(meter_id) from dtu_meter";
                    OleDbDataReader reader = cm.ExecuteReader();
                    if (reader.Read() && !reader.IsDBNull(0))
                    {
                        mid = reader.GetString(0);
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("getMaxDTUMeterID: {0}\r\n {1}", e.Message, e.StackTrace));
                }
                return mid;
            }
        }
        // The index of each name is the meter's ProtocolType.
        public static void loadDTUMeterTypeList(List<string> list)
        {
            list.Add("DL/T645-1997");
            list.Add("DL/T645-2007");
            list.Add("DL/T698.45");
        }
        //************************
        //删除集中器记录
        //************************
        public static void DelDTU(String did)
        {
            lock (DBParam)
            {
                // The connection is opened and the transaction begun outside the try, so a failure
                // here reaches the caller unwrapped and without the disconnect the catch performs.
                DBConnect();
                OleDbCommand cm = m_conn.CreateCommand();
                // Deleting the DTU row and reassigning its meters share one transaction, so either
                // both changes persist or both are rolled back.
                cm.Transaction = m_conn.BeginTransaction();
                try
                {
                    // The connection is already open at this point, so this call does nothing.
                    DBConnect();
                    cm.CommandText = "delete from dtu_info where dtu_id=@did";
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@did", did);
                    cm.ExecuteNonQuery();
                    // Meters of the deleted DTU are moved to the fixed 24-character id in the
                    // statement rather than deleted.
                    cm.CommandText = "update dtu_meter set dtu_id = \"000000000000000000000000\" where dtu_id=@did";
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@did", did);
                    cm.ExecuteNonQuery();
                    cm.Transaction.Commit();
                }
                catch (Exception e)
                {
                    cm.Transaction.Rollback();
                    DBDisconnect();
                    throw new Exception(string.Format("DelDTU: {0}\r\n {1}", e.Message, e.StackTrace));
                }
            }
        }
        //************
        //添加DTU
        //************
        public static void AddDTU(CDTU dtu)
        {
            // Inserts only dtu_id, comment and user_id; every other dtu_info column takes its
            // table default.
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "insert into dtu_info(dtu_id, comment, user_id) values(@did, @comment, @uid)";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@did", dtu.DID);
                    cm.Parameters.AddWithValue("@comment", dtu.Comment);
                    cm.Parameters.AddWithValue("@uid", dtu.UserID);
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("AddDTU: {0}\r\n {1}", e.Message, e.StackTrace));
                }
                // Runs only after a successful insert, so a later updateDTU looks up the row by
                // the id it was inserted with.
                dtu.OldDID = dtu.DID; 
            }
        }
        public static void updateDTU(CDTU dtu)
        {
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    // The row is found by the id it was loaded or added with.
                    String sql = "update dtu_info set dtu_id=@did, comment=@comment, user_id=@uid where dtu_id=@olddid";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    // OLE DB binds parameters by position, not by name, so the AddWithValue calls
                    // must stay in the same order as the placeholders, with @olddid last. For
                    // example, a DTU loaded as id A and then given DID B updates the row where
                    // dtu_id is A to B; OldDID then becomes B. Meters' dtu_id values are not
                    // changed by this statement.
                    cm.Parameters.AddWithValue("@did", dtu.DID);
                    cm.Parameters.AddWithValue("@comment", dtu.Comment);
                    cm.Parameters.AddWithValue("@uid", dtu.UserID);
                    cm.Parameters.AddWithValue("@olddid", dtu.OldDID);
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("updateDTU: {0}\r\n {1}", e.Message, e.StackTrace));
                }
                dtu.OldDID = dtu.DID;
            }
        }

        /// <summary>
        /// Deletes only the meter row; readings in dtu_meter_data for this meter are not touched by
        /// this statement.
        /// </summary>
        public static void DelDTUMeter(CDTUMeter meter)
        {
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "delete from dtu_meter where meter_id=@mid";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@mid", meter.MID);
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("DelDTUMeter: {0}\r\n {1}", e.Message, e.StackTrace));
                }
            }
        }

        /// <summary>
        /// Inserts five columns; LastValue, LastReadDateTime and the device fields are not written
        /// here and take their table defaults.
        /// </summary>
        public static void AddDTUMeter(CDTUMeter meter)
        {
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "insert into dtu_meter(meter_id, user_id, dtu_id, ptype, schem_id) values(@mid, @uid, @did, @p, @schem)";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@mid", meter.MID);
                    cm.Parameters.AddWithValue("@uid", meter.UserID);
                    cm.Parameters.AddWithValue("@did", meter.DID);
                    cm.Parameters.AddWithValue("@p", meter.ProtocolType);
                    cm.Parameters.AddWithValue("@schem", meter.SchemID);
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("AddMeter: {0}\r\n {1}", e.Message, e.StackTrace));
                }
            }
        }
        /// <summary>
        /// Updates only dtu_id and ptype, keyed by the current MID; it cannot change a meter's id,
        /// and OLDMID is not used.
        /// </summary>
        public static void UpdateDTUMeter(CDTUMeter meter)
        {
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    string sql = "update dtu_meter set dtu_id =@did, ptype =@pType where meter_id=@mid";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@did", meter.DID);
                    cm.Parameters.AddWithValue("@pType", meter.ProtocolType);
                    cm.Parameters.AddWithValue("@mid", meter.MID);
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("UpdateMeter: {0}\r\n {1}", e.Message, e.StackTrace));
                }
            }
        }

        //**********************
        //读取历史电表数据的日期列表
        //**********************
        public static List<string> GetHistoryDateTime()
        {
            // Returns each distinct read time once, as stored text sorted descending; this order
            // is newest first only if the stored format sorts chronologically as text.
            lock (DBParam)
            {
                List<string> list = new List<string>();

                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    string sql = "select read_datetime from dtu_meter_data group by read_datetime order by read_datetime DESC";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    OleDbDataReader reader = cm.ExecuteReader();
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0));
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("GetHistoryDateTime = {0}\r\n {1}", e.Message, e.StackTrace));
                }
                return list;
            }
        }
        //*****************
        //读取历史表端数据
        //*****************
        public static List<CDTUMeterData> GetDTUMeterDataList(string readDateTime)
        {
            // Fills only MID, ReadDateTime, ItemName and DataValue; Meter, ReadItem and the other
            // fields stay at their defaults.
            lock (DBParam)
            {
                List<CDTUMeterData> dataList = new List<CDTUMeterData>();

                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "Select * from DTU_Meter_Data where read_datetime=@readdatetime ";
                    sql += " order by meter_id";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@readdatetime", readDateTime);
                    OleDbDataReader reader = cm.ExecuteReader();

                    while (reader.Read())
                    {
                        CDTUMeterData data = new CDTUMeterData();
                        data.MID = reader.GetString(0);
                        data.ReadDateTime = reader.GetString(1);
                        data.ItemName = reader.GetString(2);
                        data.DataValue= reader.GetString(3);
                        dataList.Add(data);
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("GetDTUMeterDataList = {0}\r\n {1}", e.Message, e.StackTrace));
                }
                return dataList;
            }
        }
        //************************
        //删除历史表端数据
        //************************
        public static void DeleteDTUMeterData(CDTUMeterData md)
        {
            // Deletes every item read for this meter at this time, not just the row for
            // md.ItemName.
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "delete from dtu_meter_data where meter_id=@mid and read_datetime=@etime";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@mid", md.MID);
                    cm.Parameters.AddWithValue("@etime", md.ReadDateTime);
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("DeleteDTUMeterData = {0}\r\n {1}", e.Message, e.StackTrace));
                }
            }
        }
        /// <summary>
        /// Deletes the readings of every meter taken at the given time.
        /// </summary>
        public static void DeleteDTUMeterData(string readDateTime)
        {
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "delete from dtu_meter_data where read_datetime=@etime";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.Parameters.AddWithValue("@etime", readDateTime);
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("DeleteDTUMeterData = {0}\r\n {1}", e.Message, e.StackTrace));
                }
            }
        }
        /// <summary>
        /// Deletes all rows in dtu_meter_data, with no filter.
        /// </summary>
        public static void DeleteDTUMeterData()
        {
            lock (DBParam)
            {
                try
                {
                    DBConnect();
                    OleDbCommand cm = m_conn.CreateCommand();
                    String sql = "delete from dtu_meter_data";
                    cm.CommandText = sql;
                    cm.Parameters.Clear();
                    cm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    DBDisconnect();
                    throw new Exception(string.Format("DeleteDTUMeterData = {0}\r\n {1}", e.Message, e.StackTrace));
                }
            }
        }
    }
}
