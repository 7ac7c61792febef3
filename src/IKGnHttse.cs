/*
 * Declares the COM-visible contract, with fixed GUID, through which COM clients reach the service
 * proxy. Most members take and return object so that COM variants can carry arrays. KGnHttse
 * implements it and converts those to object[].
 */
using System;
using System.Runtime.InteropServices;

namespace KGnHttseBD
{
    [Guid("0198EBC7-E6FD-4EC1-B8C0-AEC06B990012"), ComVisible(true)]
    public interface IKGnHttse
    {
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
