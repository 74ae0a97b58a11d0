// Stand-in for the Jet OLE DB provider (System.Data.OleDb): Mono does not implement OleDb and no
// Jet engine exists off Windows, so these classes keep the names and members that
// Database.Access.cs uses and hand the work on to SQLite through Mono.Data.Sqlite. The file named
// by "Data Source=" is the SQLite database; when it does not exist it is made from the .sql file of
// the same name beside it. DTUSystem compiles this only where the OS is not Windows.
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection Sqlite;

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; }
        }

        public void Open()
        {
            string file = "";
            foreach (string part in ConnectionString.Split(';'))
            {
                int i = part.IndexOf('=');
                if (i > 0 && part.Substring(0, i).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    file = part.Substring(i + 1).Trim();
            }
            // Jet reads backslashes as directory separators.
            file = file.Replace('\\', Path.DirectorySeparatorChar);
            string schema = File.Exists(file) ? null : File.ReadAllText(Path.ChangeExtension(file, ".sql"));

            Sqlite = new SqliteConnection("Data Source=" + file);
            Sqlite.Open();
            if (schema != null)
            {
                using (SqliteCommand cm = Sqlite.CreateCommand())
                {
                    cm.CommandText = schema;
                    cm.ExecuteNonQuery();
                }
            }
        }

        public void Close()
        {
            if (Sqlite != null)
                Sqlite.Close();
            Sqlite = null;
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand { Connection = this };
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction { Sqlite = Sqlite.BeginTransaction() };
        }
    }

    public class OleDbTransaction
    {
        internal SqliteTransaction Sqlite;

        public void Commit()
        {
            Sqlite.Commit();
        }

        public void Rollback()
        {
            Sqlite.Rollback();
        }
    }

    public class OleDbParameterCollection
    {
        internal List<object> Values = new List<object>();

        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }

        public void Clear()
        {
            Values.Clear();
        }
    }

    public class OleDbCommand
    {
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// Jet binds parameters by position: the n-th placeholder, whatever its name, takes the
        /// n-th value added.
        /// </summary>
        private SqliteCommand build()
        {
            SqliteCommand cm = Connection.Sqlite.CreateCommand();
            if (Transaction != null)
                cm.Transaction = Transaction.Sqlite;
            int n = 0;
            cm.CommandText = Regex.Replace(CommandText, @"@\w+", m => "@p" + (n++));
            for (int i = 0; i < Parameters.Values.Count; i++)
                cm.Parameters.AddWithValue("@p" + i, Parameters.Values[i]);
            return cm;
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader { Sqlite = build().ExecuteReader() };
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cm = build())
                return cm.ExecuteNonQuery();
        }
    }

    public class OleDbDataReader
    {
        internal SqliteDataReader Sqlite;

        public bool Read()
        {
            return Sqlite.Read();
        }

        public string GetString(int i)
        {
            return Convert.ToString(Sqlite.GetValue(i));
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(Sqlite.GetValue(i));
        }

        public short GetInt16(int i)
        {
            return Convert.ToInt16(Sqlite.GetValue(i));
        }

        public bool IsDBNull(int i)
        {
            return Sqlite.IsDBNull(i);
        }

        public void Close()
        {
            Sqlite.Close();
        }
    }
}
