/*
 * xUnit tests drive a KGnHttse client against an AppServer host that one Server fixture starts on
 * loopback and shares across the class, with a fresh client per test. The server faults every call
 * except sign-in until a session has signed in, so most tests call Login first. All hosts share
 * one static in-memory database that outlives restarts, so each test creates tables under names of
 * its own. Server faults are expected to reach the caller as COMException.
 */
using KGnHttseBD;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stand-in application server of stubs/AppServer on one loopback port, for the whole class.
    /// </summary>
    public class Server : IDisposable
    {
        public const int Port = 18090;
        /// <summary>
        /// Started when xUnit builds the fixture, which happens once for the whole class.
        /// </summary>
        public ServiceHost Host = AppServer.AppServer.Start(Port);

        public void Restart()
        {
            // Abort drops every open session without a graceful close. The new host on the same
            // port sees the same static database, so tables survive, but no session is signed in.
            Host.Abort();
            Host = AppServer.AppServer.Start(Port);
        }

        public void Dispose()
        {
            Host.Abort();
        }
    }

    public class KGnHttseTests : IClassFixture<Server>, IDisposable
    {
        readonly Server server;
        readonly KGnHttse kgn = new KGnHttse();
        /// <summary>
        /// Passed as OwnerData to every provider call; no test inspects what comes back in it.
        /// </summary>
        object owner;

        public KGnHttseTests(Server server)
        {
            this.server = server;
            kgn.Set_Appserver("localhost", Server.Port.ToString());
        }

        public void Dispose()
        {
            kgn.Dispose();
        }

        int Login(string password, out object dataOut, out string error)
        {
            return kgn.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
        }

        /// <summary>
        /// Asserts a 0 return and casts the output to its rows, so a failing statement fails the
        /// test here.
        /// </summary>
        object[] Sql(params object[] dataIn)
        {
            object dataOut;
            string error;
            Assert.Equal(0, kgn.EjecutarSQL(dataIn, out dataOut, out error));
            return (object[])dataOut;
        }

        /// <summary>
        /// Copies param into a local so that it can be passed by ref; Options is always 0.
        /// </summary>
        object[] GetRecords(string provider, int count, out int recsOut, string commandText, object param)
        {
            return (object[])kgn.AS_GetRecords(provider, count, out recsOut, 0, commandText, ref param, ref owner);
        }

        [Fact]
        public void LogsInAndReadsTheServerDate()
        {
            object dataOut;
            string error;
            // The server rejects an empty password with 1 and this text. A good sign-in returns 0
            // and echoes the user as the only element.
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Usuario o clave vacios", error);
            Assert.Equal(0, Login("clave", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            // Server and test share the machine clock, so a one-minute margin is enough.
            Assert.True((DateTime.Now - kgn.BuscarFechaServidor()).Duration() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void CallBeforeLoginThrowsTheServerFault()
        {
            // A fresh client has not signed in, so the server's "Sesion no iniciada" fault must
            // surface as the COMException message.
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => kgn.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void EjecutarSQLRunsStatementsWithValues()
        {
            Login();
            Sql("create table NOTAS (id, texto)");
            Sql("insert into NOTAS values (@p1, @p2)", 1, "uno");
            // SQLite hands integers back as 64-bit values, so the 1 that was inserted reads back
            // as 1L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql("select id, texto from NOTAS"));
            object dataOut;
            string error;
            // A misspelled keyword gives a return of 1, with SQLite's message in error.
            Assert.Equal(1, kgn.EjecutarSQL(new object[] { "selec 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ApplyUpdatesThenGetRecords()
        {
            Login();
            Sql("create table CLIENTES (id, nombre)");
            int errors, recsOut;
            object delta = new object[] { new object[] { 1, "ana" }, new object[] { 2, "luis" } };
            // MaxErrors -1 never stops early. When no row fails, the server returns null, which
            // the client is expected to turn into DBNull.Value.
            Assert.Equal(DBNull.Value, kgn.AS_ApplyUpdates("CLIENTES", delta, -1, out errors, ref owner));
            Assert.Equal(0, errors);

            // Both an empty and a null commandText make the server read "select * from CLIENTES".
            // Count 1 cuts that to one row, while -1 keeps all.
            Assert.Single(GetRecords("CLIENTES", 1, out recsOut, "", DBNull.Value));
            Assert.Equal(1, recsOut);
            Assert.Equal(2, GetRecords("CLIENTES", -1, out recsOut, null, DBNull.Value).Length);
            Assert.Equal(new object[] { new object[] { "luis" } }, GetRecords("CLIENTES", -1, out recsOut, "select nombre from CLIENTES where id = @p1", 2));

            // Three values into a two-column table make the insert fail, giving one message and an
            // ErrorCount of 1.
            delta = new object[] { new object[] { 3, "eva", "sobra" } };
            Assert.Single((object[])kgn.AS_ApplyUpdates("CLIENTES", delta, -1, out errors, ref owner));
            Assert.Equal(1, errors);
        }

        [Fact]
        public void ProviderNamesParamsRowRequestAndExecute()
        {
            Login();
            Sql("create table CIUDADES (nombre)");
            Sql("insert into CIUDADES values ('Cali')");
            // Names are every table in the shared database, so other tests' tables and SALIDAS
            // appear too; hence Contains, not Equal.
            Assert.Contains("CIUDADES", ((string)kgn.AS_GetProviderNames()).Split(','));

            int recsOut;
            GetRecords("CIUDADES", -1, out recsOut, "select * from CIUDADES where nombre = @p1", "Cali");
            // The server keeps the Params of the latest GetRecords or Execute per provider. The
            // single value "Cali" is expected back as a one-element array.
            Assert.Equal(new object[] { "Cali" }, kgn.AS_GetParams("CIUDADES", ref owner));

            object param = new object[] { "Pasto" };
            kgn.AS_Execute("CIUDADES", "update CIUDADES set nombre = @p1 where rowid = 1", ref param, ref owner);
            Assert.Equal(new object[] { "Pasto" }, kgn.AS_GetParams("CIUDADES", ref owner));
            // Row 1 is fetched by rowid after the update, so it reads Pasto as a one-column row.
            Assert.Equal(new object[] { "Pasto" }, kgn.AS_RowRequest("CIUDADES", 1, 0, ref owner));
        }

        [Fact]
        public void DataRequestAndGenericSendDBNullAsOneEmptyString()
        {
            Login();
            // DBNull.Value is expected to reach the server as one empty string, and AS_DataRequest
            // echoes its data unchanged.
            Assert.Equal(new object[] { "" }, kgn.AS_DataRequest("P", DBNull.Value));
            Assert.Equal(new object[] { 1, "x" }, kgn.AS_DataRequest("P", new object[] { 1, "x" }));

            object dataOut;
            // Generic returns the element count, so DBNull sent as one element gives 1.
            Assert.Equal(1, kgn.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(3, kgn.Generic(new object[] { "a", 2, 3.5 }, out dataOut));
            Assert.Equal(new object[] { "a", 2, 3.5 }, dataOut);
        }

        [Fact]
        public void ProgramPathsAndRMT()
        {
            Login();
            object paths;
            kgn.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "", "U", "ana", out paths);
            // The server appends .exe to each program code, and GenerarRMT returns how many items
            // it got.
            Assert.Equal(new object[] { "NOM01.exe", "NOM02.exe" }, paths);
            Assert.Equal(2, kgn.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void ActualizarSalidasRecordsUserCompanyAndProgram()
        {
            Login();
            kgn.AsignaEmpresa(new object[] { "EMP1" });
            kgn.ActualizarSalidas("NOM77");
            // The row carries the signed-in user and the company set just before. The program code
            // NOM77 is used by no other test, so exactly one row matches.
            Assert.Equal(new object[] { new object[] { "ana", "EMP1" } }, Sql("select usuario, empresa from SALIDAS where programa = @p1", "NOM77"));
        }

        [Fact]
        public void ReconnectsAndLogsInAgainAfterALostSession()
        {
            Login();
            Sql("create table PAISES (nombre)");
            Sql("insert into PAISES values ('Peru')");
            int recsOut;
            // The restart loses the session, but the read is expected to succeed, so the client
            // must reconnect and sign in again by itself.
            server.Restart();
            Assert.Single(GetRecords("PAISES", -1, out recsOut, "", DBNull.Value));
            server.Restart();
            object param = DBNull.Value;
            // After a second restart, the write is expected to throw rather than be resent. The
            // later read still finding the row shows the delete never ran.
            Assert.Throws<COMException>(() => kgn.AS_Execute("PAISES", "delete from PAISES", ref param, ref owner));
            Assert.Single(GetRecords("PAISES", -1, out recsOut, "", DBNull.Value));
        }

        [Fact]
        public void WritesAreNotSentAgainAfterATimeout()
        {
            // A host of its own: under Mono a host stops taking connections once a dropped
            // channel's unread reply is discarded, or while a channel that has sent nothing is open.
            var host = AppServer.AppServer.Start(Server.Port + 1);
            // The client is reused after Dispose, pointed at the separate host on Port + 1.
            kgn.Dispose();
            kgn.Set_Appserver("localhost", (Server.Port + 1).ToString());
            Login();
            Sql("create table N (x)");
            // Fills N with 1 to 300 through a recursive CTE.
            Sql("with recursive c(x) as (select 1 union all select x + 1 from c where x < 300) insert into N select x from c");
            Sql("create table PEDIDOS (id)");
            // Every insert into PEDIDOS then scans 300 × 300 × 300 = 27,000,000 row combinations,
            // which outlasts a 0.5 s reply timeout.
            Sql("create trigger PEDIDOS_LENTO after insert on PEDIDOS begin select count(*) from N a, N b, N c where a.x + b.x = c.x * 7; end");
            object dataOut;
            string error;
            // Set again before each write, because the setting belongs to whichever channel the
            // client holds at that moment.
            ShortTimeout();
            Assert.Throws<COMException>(() => kgn.EjecutarSQL(new object[] { "insert into PEDIDOS values (1)" }, out dataOut, out error));
            ShortTimeout();
            int errors;
            object delta = new object[] { new object[] { 2 } };
            Assert.Throws<COMException>(() => kgn.AS_ApplyUpdates("PEDIDOS", delta, -1, out errors, ref owner));
            // The server finished both timed-out inserts, and each id appears once, so neither was
            // sent again. This select waits on the server's connection lock until both inserts are
            // done.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, Sql("select id from PEDIDOS"));
            host.Abort();
        }

        /// <summary>
        /// Shortens the current channel's reply timeout, so that a slow statement times out after
        /// the server has taken it.
        /// </summary>
        void ShortTimeout()
        {
            // Reaches the client's private channel field "com" by reflection, since the client
            // exposes no timeout setting.
            var channel = (IContextChannel)typeof(KGnHttse).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kgn);
            channel.OperationTimeout = TimeSpan.FromSeconds(0.5);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            kgn.Dispose();
            // After Dispose, the closed channel is expected to make any call fail as COMException.
            Assert.Throws<COMException>(() => kgn.BuscarFechaServidor());
        }
    }
}
