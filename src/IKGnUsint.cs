using System;
using System.Runtime.InteropServices;

namespace KGnUsintBD
{
    /// <summary>
    /// COM interface for the methods that are not part of IAppServer; the GUID identifies it to COM
    /// clients, so changing it breaks existing callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("F4AFE083-ADB8-496C-A725-12D85319AF04")]
    public interface IKGnUsint
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that all of them
        /// use: valueA is the app server's address (host:port) and valueB the service's name.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
