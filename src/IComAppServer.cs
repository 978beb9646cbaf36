/*
 * Declares the COM-visible interface, under its own Guid, for the non-provider operations; every
 * member matches a public method on ComAppServer, which forwards it over the service channel.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    [ComVisible(true), Guid("F3F3E398-2A8F-4F84-9A10-FECED12245FF")]
    public interface IComAppServer
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
