// Stands in for the Jet engine's compaction (JRO.JetEngine.CompactDatabase, a COM object Mono cannot create):
// copies the SQLite file named by the source connection string, compacted, to the file named by the target one.
using System;
using System.Data.OleDb;
using System.IO;
using Mono.Data.Sqlite;

namespace JRO
{
    public class JetEngine
    {
        public void CompactDatabase(string sourceConnection, string destConnection)
        {
            string source = new OleDbConnection(sourceConnection).DataSource;
            string dest = new OleDbConnection(destConnection).DataSource;
            if (File.Exists(dest)) throw new IOException("Database '" + dest + "' already exists.");
            using (SqliteConnection con = new SqliteConnection("Data Source=" + source + ";Version=3;Enlist=N")) {
                con.Open();
                using (SqliteCommand cmd = con.CreateCommand()) {
                    cmd.CommandText = "VACUUM INTO @dest";
                    cmd.Parameters.Add(new SqliteParameter("@dest", Path.GetFullPath(dest)));
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
