/*
 * Drives KNmCarco end to end against the AppServer host running in the same process. For each
 * xUnit test, the constructor finds a free loopback port, starts a host that knows one user and
 * points carco at it; Dispose then disposes carco and aborts the host. Most tests log in and
 * compare answers with what AppServer computes from the call's own arguments, or search the server
 * log kept in served. RestartHost and AnswerNextCallLate drop the server session or delay a reply,
 * which tests re-login, the absence of retries and timeouts. Failures on the client side surface
 * as COMException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmCarcoBD;
using Xunit;

// Each test hosts the stand-in server in-process on a free loopback port and drives KNmCarco as
// a COM client does: Set_Appserver, ProgramLogin, then the call.
public class KNmCarcoTests : IDisposable
{
    readonly int port;
    /// <summary>
    /// The host writes one line per call it serves into this writer, and tests read it back with
    /// ToString. Setting its stall delays the server's next call.
    /// </summary>
    readonly StallingWriter served = new StallingWriter();
    ServiceHost host;
    readonly KNmCarco carco = new KNmCarco();
    object dataOut;
    string error;

    public KNmCarcoTests()
    {
        // Listening on port 0 lets the system pick a free port; the listener stops at once so that
        // the host can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        StartHost();
        carco.Set_Appserver("localhost", port.ToString());
    }

    void StartHost()
    {
        host = AppServer.AppServer.Start(port, new[] { "luis=secreto" }, served);
    }

    void RestartHost()
    {
        // Abort drops the host together with its sessions. The new host on the same port starts
        // without the logged-in user, company or provider list, so the client's session is gone.
        host.Abort();
        StartHost();
    }

    // The server runs the next call but answers it after the client has timed out.
    void AnswerNextCallLate()
    {
        // Reads the private channel field "com" by reflection and shortens its timeout to 1 s.
        // This only works while that field exists and holds an IContextChannel.
        var channel = (IContextChannel)typeof(KNmCarco).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(carco);
        channel.OperationTimeout = TimeSpan.FromSeconds(1);
        // The server logs in Served before doing any work, so the call still runs, but its reply
        // comes after 2000 ms, past the 1 s timeout.
        served.StallMilliseconds = 2000;
    }

    int Login(string password = "secreto")
    {
        return carco.ProgramLogin(new object[] { "luis", password }, out dataOut, out error);
    }

    public void Dispose()
    {
        carco.Dispose();
        host.Abort();
    }

    [Fact]
    public void ProgramLogin_AnswersUserOrRefusesWrongPassword()
    {
        Assert.Equal(0, Login());
        Assert.Equal("luis", ((object[])dataOut)[0]);
        Assert.Equal(1, Login("mala"));
        Assert.Equal("Usuario o clave no válidos", error);
    }

    [Fact]
    public void BuscarFechaServidor_GivesServerClock()
    {
        Login();
        // The server runs in this process, so both clocks are the same and one minute either way
        // is enough.
        Assert.InRange(carco.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_ReachesServer()
    {
        Login();
        carco.ActualizarSalidas("NM001");
        // The server logs the session user, "luis", which was set by Login.
        Assert.Contains("ActualizarSalidas luis NM001", served.ToString());
    }

    [Fact]
    public void BuscarPathProgramaArreglo_GivesOnePathPerProgram()
    {
        Login();
        carco.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-a", "U", "luis", out dataOut);
        Assert.Equal(new object[] { "NM001.exe -a", "NM002.exe -a" }, dataOut);
    }

    [Fact]
    public void GenerarRMT_AnswersItemCount()
    {
        Login();
        Assert.Equal(3, carco.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void AsignaEmpresa_SetsSessionCompany()
    {
        Login();
        carco.AsignaEmpresa(new object[] { "EMP07" });
        carco.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
        Assert.Equal("EMP07", ((object[])dataOut)[1]);
    }

    [Fact]
    public void Generic_ReturnsItemsAndSendsDBNullAsEmptyString()
    {
        Login();
        Assert.Equal(2, carco.Generic(new object[] { "a", 4 }, out dataOut));
        Assert.Equal(new object[] { "a", 4 }, dataOut);
        // Passing DBNull.Value instead of an array reaches the server as a one-item array holding
        // an empty string.
        carco.Generic(DBNull.Value, out dataOut);
        Assert.Equal(new object[] { "" }, dataOut);
    }

    [Fact]
    public void EjecutarSQL_RunsStatementOrReportsEmptyOne()
    {
        Login();
        Assert.Equal(0, carco.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal("SELECT 1", ((object[])dataOut)[0]);
        Assert.Equal(1, carco.EjecutarSQL(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Sentencia SQL vacía", error);
    }

    [Fact]
    public void ProviderReads_ReachProvider()
    {
        Login();
        Midas.IAppServer provider = carco;
        object owner = "own", parameters = new object[] { 5, "x" };
        int recsOut;
        // Each parameter is shown as TypeName:value, and RecsOut is the parameter count, here 2.
        Assert.Equal("dsp|SELECT 1|Int32:5,String:x", provider.AS_GetRecords("dsp", -1, out recsOut, 0, "SELECT 1", ref parameters, ref owner));
        Assert.Equal(2, recsOut);
        Assert.Equal("own", provider.AS_GetParams("dsp2", ref owner));
        // Provider names are listed in the order this session first used them: dsp from
        // AS_GetRecords, then dsp2.
        Assert.Equal("dsp,dsp2", provider.AS_GetProviderNames());
    }

    [Fact]
    public void ProviderWrites_ReachProvider()
    {
        Login();
        Midas.IAppServer provider = carco;
        object owner = "own", parameters = "p";
        int errors;
        // The server returns null, and the caller receives DBNull.Value instead.
        Assert.Equal(DBNull.Value, provider.AS_ApplyUpdates("dsp", new byte[] { 1 }, 0, out errors, ref owner));
        provider.AS_Execute("dsp", "UPDATE T", ref parameters, ref owner);
        Assert.Equal("UPDATE T", parameters);
        Assert.Equal("row", provider.AS_RowRequest("dsp", "row", 1, ref owner));
        Assert.Equal("a,b", provider.AS_DataRequest("dsp", new object[] { "a", "b" }));
        // DBNull.Value arrives as a single empty string, so the joined result is empty.
        Assert.Equal("", provider.AS_DataRequest("dsp", DBNull.Value));
    }

    [Fact]
    public void AS_GetRecords_LogsInAgainAfterServerRestart()
    {
        Login();
        RestartHost();
        object owner = null, parameters = 5;
        int recsOut;
        // The restarted host has no session, yet the call succeeds. KNmCarco logs in again and
        // repeats AS_GetRecords, and the lone value 5 reaches the server as a one-item array.
        Assert.Equal("dsp|SELECT 1|Int32:5", carco.AS_GetRecords("dsp", -1, out recsOut, 0, "SELECT 1", ref parameters, ref owner));
    }

    [Fact]
    public void Writes_AreNotSentAgainAfterTimeout()
    {
        Login();
        AnswerNextCallLate();
        Assert.Throws<COMException>(() => carco.EjecutarSQL(new object[] { "UPDATE T" }, out dataOut, out error));
        object owner = null;
        int errors;
        AnswerNextCallLate();
        Assert.Throws<COMException>(() => carco.AS_ApplyUpdates("dsp", new byte[] { 1 }, 0, out errors, ref owner));
        // After both timeouts the same channel still serves calls.
        Assert.Equal(0, carco.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        var lines = served.ToString().Split('\n');
        // Each write appears once in the server log, which shows it ran once and was not sent
        // again after the timeout.
        Assert.Single(lines, l => l.StartsWith("EjecutarSQL {UPDATE T}"));
        Assert.Single(lines, l => l.StartsWith("AS_ApplyUpdates dsp"));
    }

    [Fact]
    public void Dispose_ReleasesChannel()
    {
        Login();
        carco.Dispose();
        Assert.Throws<COMException>(() => carco.BuscarFechaServidor());
    }

    [Fact]
    public void AS_GetRecords_ConvertsCommandTextAndParams()
    {
        Login();
        Midas.IAppServer provider = carco;
        object owner = null, parameters = 5;
        int recsOut;
        // A null CommandText reaches the server as an empty string, and parameters comes back
        // holding an empty string.
        Assert.Equal("dsp||Int32:5", provider.AS_GetRecords("dsp", -1, out recsOut, 0, null, ref parameters, ref owner));
        Assert.Equal("", parameters);
    }

    [Fact]
    public void ServerFault_ReachesCallerAsComException()
    {
        Login();
        object owner = null;
        // The server's FaultException reason becomes the COMException message.
        Assert.Equal("Proveedor no indicado", Assert.Throws<COMException>(() => carco.AS_GetParams("", ref owner)).Message);
    }

    [Fact]
    public void CallsNotRetried_FailAfterServerRestart()
    {
        Login();
        RestartHost();
        // Without a session on the new host, these calls are not repeated and fail with a
        // COMException carrying this text.
        Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => carco.AS_GetProviderNames()).Message);
        object parameters = null, owner = null;
        Assert.Throws<COMException>(() => carco.AS_Execute("dsp", "UPDATE T", ref parameters, ref owner));
    }

    [Fact]
    public void ProgramLogin_RejectsInputThatIsNotAnArray()
    {
        // A plain string where an array of user and password is expected ends in COMException.
        Assert.Throws<COMException>(() => carco.ProgramLogin("luis", out dataOut, out error));
    }
}

// Logs what the server serves; after StallMilliseconds is set, the next line holds its call that long.
class StallingWriter : StringWriter
{
    /// <summary>
    /// Stall time in milliseconds for the next logged line; 0 means no stall.
    /// </summary>
    public int StallMilliseconds;

    public override void WriteLine(string value)
    {
        base.WriteLine(value);
        // Exchange reads the value and resets it to 0 in one step, so only the first line after
        // setting the stall sleeps, and later lines sleep 0.
        Thread.Sleep(Interlocked.Exchange(ref StallMilliseconds, 0));
    }
}
