// Plain stand-in for the application server, which can't be had here: it answers the contract
// IKGnHttseWCF over net.tcp on loopback from one in-memory SQLite database, and its sign-in
// accepts any non-empty user and password.
using KactusDiscovery;
using KGnHttseBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKGnHttseWCF
    {
        static readonly SqliteConnection db = OpenDatabase();
        string usuario;
        object empresa;
        readonly Dictionary<string, object> providerParams = new Dictionary<string, object>();

        public static void Main(string[] args)
        {
            var host = Start(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port)
        {
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IKGnHttseWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKGnHttseWCF");
            KnownTypesSerializerBehavior.Apply(endpoint);
            host.Open();
            return host;
        }

        static SqliteConnection OpenDatabase()
        {
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            Query(connection, "create table SALIDAS (usuario, empresa, programa, fecha)", null, -1);
            return connection;
        }

        /// <summary>
        /// Runs sql with values bound as @p1, @p2, … and returns at most count rows (all when count
        /// is negative), each an object[] with null for SQL NULL.
        /// </summary>
        static object[] Query(SqliteConnection connection, string sql, object[] values, int count)
        {
            lock (connection)
            {
                using (var command = new SqliteCommand(sql, connection))
                {
                    for (int i = 0; values != null && i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    }
                    var rows = new List<object>();
                    using (var reader = command.ExecuteReader())
                    {
                        while ((count < 0 || rows.Count < count) && reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        void CheckSession()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesion no iniciada");
            }
        }

        object[] Query(string sql, object[] values, int count = -1)
        {
            CheckSession();
            return Query(db, sql, values, count);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckSession();
            empresa = pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            CheckSession();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("insert into SALIDAS values (@p1, @p2, @p3, @p4)", new object[] { usuario, empresa, pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckSession();
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckSession();
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckSession();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query("select name from sqlite_master where type = 'table' order by name", null).Select(row => ((object[])row)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Query(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params, Count);
            providerParams[ProviderName] = Params;
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("insert into " + ProviderName + " values (" + string.Join(", ", row.Select((v, i) => "@p" + (i + 1))) + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                    if (++ErrorCount > MaxErrors && MaxErrors >= 0)
                    {
                        break;
                    }
                }
            }
            return ErrorCount == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params as object[] ?? new[] { Params });
            providerParams[ProviderName] = Params;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckSession();
            object value;
            return providerParams.TryGetValue(ProviderName, out value) ? value : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Query("select * from " + ProviderName + " where rowid = @p1", new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckSession();
            return Data;
        }
    }
}
