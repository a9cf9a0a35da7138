using System;
using System.Runtime.InteropServices;

namespace KBiHincrBD
{
    /// <summary>
    /// COM-facing contract for the non-provider calls. Its methods are exposed through this
    /// interface, and AutoDual also exposes them on the class.
    /// </summary>
    [ComVisible(true)]
    [Guid("8375F8A6-06D7-49E9-80CE-22F197960155")]
    public interface IKBiHincr
    {
        /// <summary>
        /// host and port (the application server's host name and TCP port) are passed through to
        /// ServiceWrapper to build the channel. Call this before any other method.
        /// </summary>
        void Set_Appserver(string host, string port);

        /// <summary>
        /// A result of 1 means the login failed.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

        Int32 Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);

        Int32 GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }
}
