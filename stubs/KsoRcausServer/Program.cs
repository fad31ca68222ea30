// Stand-in for the application server: hosts IKsoRcausWCF over net.tcp on one in-memory SQLite
// database. A provider is the table of that name; a set of rows travels as a packet, a string
// with one line per row and fields separated by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KsoRcausBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KsoRcausServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Server : IKsoRcausWCF
    {
        static SqliteConnection db;
        static string validUser, validPassword;
        string user, company = "";

        public static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine(host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port, string usuario, string password)
        {
            validUser = usuario;
            validPassword = password;
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Query("create table salidas (usuario, programa); create table programas (codigo, ruta);" +
                    " create table rmt (id integer primary key, usuario, datos)");
            }
            var host = new ServiceHost(typeof(Server), new Uri("net.tcp://localhost:" + port + "/IKsoRcausWCF"));
            host.AddServiceEndpoint(typeof(IKsoRcausWCF), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            return host;
        }

        static List<object[]> Query(string sql, params object[] values)
        {
            return Query(sql, values, out _);
        }

        static List<object[]> Query(string sql, object[] values, out int changed)
        {
            lock (db)
                using (var cmd = new SqliteCommand(sql, db))
                {
                    foreach (object v in values) cmd.Parameters.Add(new SqliteParameter { Value = v });
                    using (var reader = cmd.ExecuteReader())
                    {
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            rows.Add(row);
                        }
                        changed = reader.FieldCount > 0 ? -1 : reader.RecordsAffected;
                        return rows;
                    }
                }
        }

        static string Packet(IEnumerable<object[]> rows)
        {
            return string.Join("\n", rows.Select(r => string.Join("\t", r)));
        }

        static string Table(string provider)
        {
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        void CheckLogin()
        {
            if (user == null) throw new FaultException("No session: call ProgramLogin first");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length == 2 && validUser.Equals(pDataIN[0]) && validPassword.Equals(pDataIN[1]))
            {
                user = validUser;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Invalid user or password";
            return 1;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return Packet(Query("select name from sqlite_master where type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return string.Join("\t", Query("pragma table_info(" + Table(ProviderName) + ")").Select(r => r[1]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            string sql = CommandText == "" ? "select * from " + Table(ProviderName) : CommandText;
            List<object[]> rows = Query(sql, Params.Take(sql.Count(c => c == '?')).ToArray());
            if (Count != -1) rows = rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Packet(Query("select * from " + Table(ProviderName)).Where(r => Equals(r[0]?.ToString(), Row?.ToString())).Take(1));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            var failed = new List<string>();
            foreach (string line in ((string)Delta).Split('\n'))
            {
                string[] fields = line.Split('\t');
                try
                {
                    Query("insert into " + Table(ProviderName) + " values (" + string.Join(", ", fields.Select(f => "?")) + ")", fields);
                }
                catch (SqliteException)
                {
                    failed.Add(line);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : string.Join("\n", failed);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            int changed;
            Query(CommandText, Params == null ? new object[0] : new[] { Params }, out changed);
            Params = changed;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Query("select count(*) from " + Table(ProviderName))[0][0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                int changed;
                List<object[]> rows = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out changed);
                pDataOUT = changed < 0 ? rows.SelectMany(r => r).ToArray() : new object[] { changed };
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = (string)pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Query("insert into salidas values (?, ?)", user, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(c => Query("select ruta from programas where codigo = ?", c).Select(r => r[0]).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return (int)(long)Query("insert into rmt (usuario, datos) values (?, ?); select last_insert_rowid()", user, string.Join("\t", pDataIN))[0][0];
        }
    }
}
