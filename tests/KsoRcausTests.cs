/*
 * Exercises KsoRcaus end to end against a Server hosted on a loopback net.tcp port chosen once for
 * the class. Each test instance opens its own host and client in its field initializers and closes
 * both in Dispose. The server keeps its in-memory database in a static field, so tables outlive a
 * host, and the tests that create tables give each one a distinct name. Every server call except
 * ProgramLogin faults without a session, so most tests log in first. ConnectAndDropSession
 * restarts the host after a login, and the last tests check which calls recover from that and
 * which report the inactivity message.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading.Tasks;
using KsoRcausBD;
using KsoRcausServer;
using Midas;
using Xunit;

public class KsoRcausTests : IDisposable
{
    const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    /// <summary>
    /// Because the port is static, every test and every host reopened by ConnectAndDropSession
    /// binds the same port, and Dispose closes the host before the next test opens it again.
    /// </summary>
    static readonly int port = FreePort();
    ServiceHost host = Server.Open(port, "admin", "secret");
    KsoRcaus kso = new KsoRcaus();
    object owner, dataOut;
    string error;
    int count;

    /// <summary>
    /// Binding to port 0 makes the system pick a free port; the listener is stopped before
    /// returning so Server.Open can bind that port.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    public KsoRcausTests()
    {
        kso.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        kso.Dispose();
        host.Close();
    }

    void Login()
    {
        Assert.Equal(0, kso.ProgramLogin(new object[] { "admin", "secret" }, out dataOut, out error));
    }

    /// <summary>
    /// The SQL goes first and the parameters after it, the layout EjecutarSQL reads: Sql("select ?
    /// + 1, ?", 1, "b") sends {"select ? + 1, ?", 1, "b"}.
    /// </summary>
    object[] Sql(string sql, params object[] values)
    {
        var input = new object[values.Length + 1];
        input[0] = sql;
        values.CopyTo(input, 1);
        Assert.Equal(0, kso.EjecutarSQL(input, out dataOut, out error));
        return (object[])dataOut;
    }

    // The server drops every session: the next call on the old channel fails with a timeout.
    void ConnectAndDropSession()
    {
        // After the new channel logs in, the host restarts: the per-session Server instance
        // holding this user is gone, while the static database keeps its tables and rows.
        kso.Set_Appserver("localhost", port.ToString());
        Login();
        host.Close();
        host = Server.Open(port, "admin", "secret");
    }

    /// <summary>
    /// param is a local copy, so whatever the call writes back into it is dropped; count receives
    /// RecsOut.
    /// </summary>
    object GetRecords(string provider, int max, string sql, object param)
    {
        return ((IAppServer)kso).AS_GetRecords(provider, max, out count, 0, sql, ref param, ref owner);
    }

    [Fact]
    public void LoginChecksUserAndPassword()
    {
        Assert.Equal(1, kso.ProgramLogin(new object[] { "admin", "wrong" }, out dataOut, out error));
        Assert.Equal("Invalid user or password", error);
        Login();
        Assert.Equal(new object[] { "admin" }, dataOut);
        // Set_Appserver drops the channel it replaces, a logged-in one and then an unused one.
        // The server waits for the first message of each connection before it takes the next,
        // so an unused channel left open would keep the last login from being served.
        var reconnects = Task.Run(() =>
        {
            kso.Set_Appserver("localhost", port.ToString());
            kso.Set_Appserver("localhost", port.ToString());
            Login();
        });
        Assert.True(reconnects.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(new object[] { "admin" }, dataOut);
    }

    [Fact]
    public void ProviderNamesAndParams()
    {
        Login();
        Sql("create table prov (a, b)");
        Assert.Contains("prov", ((string)kso.AS_GetProviderNames()).Split('\n'));
        Assert.Equal("a\tb", kso.AS_GetParams("prov", ref owner));
    }

    [Fact]
    public void GetRecordsAndRowRequest()
    {
        Login();
        Sql("create table rec (k, v)");
        Sql("insert into rec values (1, 'x'), (2, 'y'), (3, 'z')");
        object param = DBNull.Value;
        Assert.Equal("1\tx\n2\ty\n3\tz", ((IAppServer)kso).AS_GetRecords("rec", -1, out count, 0, null, ref param, ref owner));
        Assert.Equal(3, count);
        Assert.Equal("", param);
        // k > 1 matches (2, y) and (3, z), and Count 1 keeps the first, so the packet is y and
        // count is 1.
        Assert.Equal("y", GetRecords("rec", 1, "select v from rec where k > ?", 1));
        Assert.Equal(1, count);
        // Row is compared with the first column as text, so 2 finds (2, y).
        Assert.Equal("2\ty", kso.AS_RowRequest("rec", 2, 0, ref owner));
    }

    [Fact]
    public void ApplyUpdatesCountsAndReturnsFailedRows()
    {
        Login();
        Sql("create table upd (k primary key, v)");
        // Both lines insert, so the server returns null, which the test expects to arrive as
        // DBNull.Value, with no errors.
        Assert.Equal(DBNull.Value, kso.AS_ApplyUpdates("upd", "1\ta\n2\tb", 0, out count, ref owner));
        Assert.Equal(0, count);
        // Row 3 inserts but row 1 breaks the primary key; only the failing line comes back, and
        // (3, c) stays, as the read below shows.
        Assert.Equal("1\tdup", kso.AS_ApplyUpdates("upd", "3\tc\n1\tdup", 0, out count, ref owner));
        Assert.Equal(1, count);
        Assert.Equal("1\ta\n2\tb\n3\tc", GetRecords("upd", -1, null, DBNull.Value));
    }

    [Fact]
    public void ExecuteAndDataRequest()
    {
        Login();
        Sql("create table ex (v)");
        object param = "x";
        // The server uses param as the single parameter and writes the number of changed rows back
        // into it.
        kso.AS_Execute("ex", "insert into ex values (?)", ref param, ref owner);
        Assert.Equal(1, param);
        Assert.Equal(1L, kso.AS_DataRequest("ex", DBNull.Value));
    }

    [Fact]
    public void EjecutarSQLReturnsRowsOrError()
    {
        Login();
        // The server flattens all result rows into one array: ? + 1 with 1 gives 2L, followed by
        // b.
        Assert.Equal(new object[] { 2L, "b" }, Sql("select ? + 1, ?", 1, "b"));
        Assert.Equal(1, kso.EjecutarSQL(new object[] { "select * from missing" }, out dataOut, out error));
        Assert.Empty((object[])dataOut);
        Assert.Contains("missing", error);
    }

    [Fact]
    public void AsignaEmpresaIsSeenByGeneric()
    {
        Login();
        kso.AsignaEmpresa(new object[] { "07" });
        // The server puts user and company ahead of the input; the test expects the DBNull
        // argument to arrive as one empty string, so the count is 1.
        Assert.Equal(1, kso.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "admin", "07", "" }, dataOut);
    }

    [Fact]
    public void BuscarFechaServidor()
    {
        Login();
        Assert.InRange(kso.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas()
    {
        Login();
        kso.ActualizarSalidas("SAL1");
        Assert.Equal(new object[] { "admin" }, Sql("select usuario from salidas where programa = 'SAL1'"));
    }

    [Fact]
    public void BuscarPathProgramaArreglo()
    {
        Login();
        Sql("insert into programas values ('P1', '/bin/p1')");
        kso.BuscarPathProgramaArreglo(new object[] { "P1", "NONE" }, "", "", "", out dataOut);
        Assert.Equal(new object[] { "/bin/p1", "" }, dataOut);
    }

    [Fact]
    public void GenerarRMT()
    {
        Login();
        int id = kso.GenerarRMT(new object[] { "a", "b" });
        Assert.Equal(new object[] { "admin", "a\tb" }, Sql("select usuario, datos from rmt where id = ?", id));
    }

    [Fact]
    public void ServerFaultIsAComErrorAndNotRetried()
    {
        // With no login, the server's CheckLogin fault is expected to surface as a COMException
        // with the same message.
        var ex = Assert.Throws<COMException>(() => kso.AS_GetProviderNames());
        Assert.Equal("No session: call ProgramLogin first", ex.Message);
    }

    [Fact]
    public void DroppedSessionIsRestoredAndRetried()
    {
        Login();
        Sql("create table dr (k primary key)");
        ConnectAndDropSession();
        // Each call follows a dropped session; the test expects the client to log in again and
        // complete the call, and dr persists across the restarts.
        Assert.Equal(DBNull.Value, kso.AS_ApplyUpdates("dr", "1", 0, out count, ref owner));
        ConnectAndDropSession();
        Assert.Equal("1", GetRecords("dr", -1, null, DBNull.Value));
        ConnectAndDropSession();
        Assert.Equal(new object[] { 1L }, Sql("select count(*) from dr"));
    }

    [Fact]
    public void DroppedSessionGivesInactivityMessage()
    {
        Action[] calls =
        {
            () => kso.Generic(DBNull.Value, out dataOut),
            () => kso.BuscarFechaServidor(),
            () => { object p = null; kso.AS_Execute("salidas", "select 1", ref p, ref owner); },
            () => kso.AS_DataRequest("salidas", DBNull.Value),
        };
        Login();
        foreach (Action call in calls)
        {
            ConnectAndDropSession();
            Assert.Contains(Inactivity, Assert.Throws<COMException>(call).Message);
        }
        ConnectAndDropSession();
        // After a drop, ProgramLogin is expected to return 0 while reporting 0 in dataOut and a
        // non-empty error.
        Assert.Equal(0, kso.ProgramLogin(new object[] { "admin", "secret" }, out dataOut, out error));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        new KsoRcaus().Dispose();
        Login();
        kso.Dispose();
        Assert.Throws<COMException>(() => kso.BuscarFechaServidor());
    }
}
