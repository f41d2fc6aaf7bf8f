// Plays the COM client's part: creates KNmCarco, logs in and calls each member once.
// Usage: mono Example.exe <host> <port> <user> <password>
using System;
using System.Linq;
using KNmCarcoBD;

static class Program
{
    /// <summary>
    /// Arrays print in braces with their items rendered recursively, and null prints as "null". For
    /// example, new object[] { 5, "x" } prints as "{5, x}", and an array inside an array gets its
    /// own braces.
    /// </summary>
    static string Show(object value)
    {
        var items = value as object[];
        return items != null ? "{" + string.Join(", ", items.Select(Show)) + "}" : value == null ? "null" : value.ToString();
    }

    static int Main(string[] args)
    {
        // The same KNmCarco object is used through both interfaces. The provider calls further
        // down run on the object that Set_Appserver and ProgramLogin have already prepared.
        var carco = new KNmCarco();
        IKNmCarco client = carco;
        Midas.IAppServer provider = carco;
        // dataOut is reused as the output of several calls. parameters and ownerData go by ref to
        // the provider calls, so a call may replace them; printing parameters after AS_Execute
        // shows what that call left in it.
        object dataOut, ownerData = "owner", parameters = new object[] { 5, "x" };
        string error;
        int count;

        // args[0] is the host and args[1] the port. This call has to come before ProgramLogin, and
        // fewer than four arguments stop the program with an index exception.
        client.Set_Appserver(args[0], args[1]);
        // The user and password travel as a two-item array. A result of 1 ends the run with exit
        // code 1 after printing error; any other value lets the remaining calls go ahead.
        int login = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + Show(dataOut));
        if (login == 1)
        {
            Console.WriteLine(error);
            return 1;
        }

        Console.WriteLine("Generic: " + client.Generic(new object[] { "a", 1 }, out dataOut) + " " + Show(dataOut));
        Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
        client.ActualizarSalidas("NM001");
        Console.WriteLine("ActualizarSalidas: done");
        client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "U", args[2], out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Show(dataOut));
        Console.WriteLine("GenerarRMT: " + client.GenerarRMT(new object[] { "r1", "r2", "r3" }));
        client.AsignaEmpresa(new object[] { "EMP01" });
        Console.WriteLine("AsignaEmpresa: done");
        Console.WriteLine("EjecutarSQL: " + client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error) + " " + Show(dataOut) + " " + error);

        // Count -1 and Options 0 go through unchanged, and count receives RecsOut.
        Console.WriteLine("AS_GetRecords: " + provider.AS_GetRecords("dspEmpleados", -1, out count, 0, "SELECT * FROM EMPLEADOS", ref parameters, ref ownerData) + " RecsOut=" + count);
        Console.WriteLine("AS_GetParams: " + provider.AS_GetParams("dspEmpleados", ref ownerData));
        // The result goes through Show because it may be null or an array.
        Console.WriteLine("AS_ApplyUpdates: " + Show(provider.AS_ApplyUpdates("dspEmpleados", new byte[] { 1, 2 }, 0, out count, ref ownerData)) + " ErrorCount=" + count);
        Console.WriteLine("AS_DataRequest: " + provider.AS_DataRequest("dspEmpleados", new object[] { "a", "b" }));
        Console.WriteLine("AS_RowRequest: " + provider.AS_RowRequest("dspEmpleados", "row1", 1, ref ownerData));
        provider.AS_Execute("dspEmpleados", "UPDATE EMPLEADOS SET ACTIVO = 1", ref parameters, ref ownerData);
        Console.WriteLine("AS_Execute: Params=" + Show(parameters));
        Console.WriteLine("AS_GetProviderNames: " + provider.AS_GetProviderNames());

        // After Dispose, further calls on carco throw COMException, as Dispose_ReleasesChannel in
        // the tests checks.
        carco.Dispose();
        return 0;
    }
}
