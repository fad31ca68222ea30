// Does what a COM caller does: Example.exe HOST PORT USER PASSWORD
using System;
using KsoRcausBD;
using Midas;

class Program
{
    static void Main(string[] args)
    {
        var kso = new KsoRcaus();
        kso.Set_Appserver(args[0], args[1]);
        object dataOut, ownerData = null, param = DBNull.Value;
        string error;
        // ProgramLogin takes user and password as a two-element array and returns 1 when they are
        // rejected, with the reason in error.
        if (kso.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
        {
            Console.WriteLine("Login failed: " + error);
            return;
        }
        kso.AsignaEmpresa(new object[] { "01" });
        kso.EjecutarSQL(new object[] { "create table if not exists clientes (codigo, nombre)" }, out dataOut, out error);
        // Each ? is filled in order from the elements after the SQL text, so this adds the rows
        // (1, Ana) and (2, Luis).
        kso.EjecutarSQL(new object[] { "insert into clientes values (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out dataOut, out error);
        int recsOut;
        // AS_GetRecords is reached through the IAppServer cast; param and ownerData go by ref and
        // may come back changed.
        Console.WriteLine(((IAppServer)kso).AS_GetRecords("clientes", -1, out recsOut, 0, null, ref param, ref ownerData));
        Console.WriteLine("Server date: " + kso.BuscarFechaServidor());
        kso.Dispose();
    }
}
