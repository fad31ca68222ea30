/*
 * Declares the COM-visible contract of the client component. Set_Appserver picks the server
 * address; the login, generic request, server date and SQL members then pass untyped object
 * arguments on to the remote service.
 */
using System;
using System.Runtime.InteropServices;

namespace KsoRcausBD
{

    [ComVisible(true)]
    [Guid("92BDAE65-7F90-44B0-947D-C4AAFEB1AD0E")]
    public interface IKsoRcaus
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(
                object p_data_in,
                out object p_data_out,
                out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
