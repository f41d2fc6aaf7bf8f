/*
 * Declares the COM-visible contract for a client component that forwards login, generic data
 * requests, SQL execution and server-time queries to a remote service.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmCarcoBD
{
    [ComVisible(true)]
    [Guid("9D0A8130-3FFE-4D0E-8BB7-59B711ABE968")]

    public interface IKNmCarco
    {
        /// <summary>
        /// Must come first: the implementing class builds its channel only here.
        /// </summary>
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
