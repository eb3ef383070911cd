using System;
using System.Runtime.InteropServices;

namespace KGnItmedBD
{
    /// <summary>
    /// The late-bound COM surface. AutoDual on the class also exposes the IAppServer members.
    /// </summary>
    [ComVisible(true)]
    [Guid("18D41C64-354C-45E4-ACEA-F59F337C9C6F")]
    public interface IKGnItmed
    {
        /// <summary>
        /// Must be called first and again whenever the endpoint changes. Every other member depends
        /// on the channel it creates.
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
