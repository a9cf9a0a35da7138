/*
 * Forwards calls from a COM client to a session-based WCF service. Each method turns COM-style
 * Object arguments into the Object[] shapes the contract needs, calls the shared channel in com,
 * and converts WCF errors into COMException. Set_Appserver must run first and ProgramLogin next:
 * the host, port and login input are kept in fields so that InicializaServer can later rebuild the
 * channel and replay the login. Some methods handle a transport failure by reconnecting and
 * retrying once, while the rest rethrow with the inactivity text. Dispose shuts down the newest
 * channel.
 */
using System;
using System.Runtime.InteropServices;
//Para interface COM
using System.ServiceModel;
using KactusDiscovery;

namespace KBiHincrBD
{
    /// <summary>
    /// AutoDual exposes the class's own members to COM callers as well as the interfaces, and the
    /// fixed Guid and ProgId keep the COM registration stable across builds.
    /// </summary>
    [Guid("D434AAE0-CEB3-4861-B8EB-85AFFB651C6C")]
    [ProgId("KBiHincrBD.KBiHincr")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiHincr : IKBiHincr , Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The exception type name is put in front of this text when a transport failure or timeout
        /// is not retried. The Midas methods join them with no separator, giving
        /// "System.TimeoutException" followed directly by the text, while the later methods put two
        /// spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// This stays null until Set_Appserver runs. Any forwarding call before that fails inside
        /// its try and reaches the caller as a COMException.
        /// </summary>
        private ServiceReference.IKBiHincrWCF com;
        /// <summary>
        /// This holds the input of the most recent ProgramLogin, so that InicializaServer can send
        /// the same login again after a reconnect.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// These receive the outputs of a replayed login. Only the error text is read, to build the
        /// exception when the replay fails.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// The host and port are kept so that a reconnect can build an identical channel without
        /// the caller supplying them again.
        /// </summary>
        private string g_host;
        private string g_port;
        
        /// <summary>
        /// COM activation needs a public parameterless constructor. No channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KBiHincr()
        {
        }


        /// <summary>
        /// The contract requires a session, so a new channel means a new server session without the
        /// earlier login. For that reason the saved login is replayed before the failed call is
        /// retried. It assumes ProgramLogin has already run at least once.
        /// </summary>
        private void InicializaServer()
        {
            // Rebuilding from the saved fields also aborts the broken channel, so the retry that
            // follows uses only the new one.
            Set_Appserver(g_host, g_port);
            // Only a return value of 1 counts as a failed login, and ProgramLogin itself returns 1
            // on a transport failure or timeout. The exception message is then the server's error
            // text or the transport exception's message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }


        public void Set_Appserver(string host, string port)
        {
            // The host and port are stored before the channel is built, so they are saved even if
            // building the channel throws.
            g_host = host;
            g_port = port;
            // The previous channel is aborted once the new one stands, so a reconnect leaves none
            // open. Later calls and Dispose only ever touch the newest channel.
            IClientChannel anterior = com as IClientChannel;
            com = new ServiceWrapper<ServiceReference.IKBiHincrWCF>(host, port).Channel;
            if (anterior != null)
                anterior.Abort();
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // com is null when Set_Appserver was never called, and then there is nothing to close.
            if (com != null)
            {
                // A faulted channel cannot be closed gracefully, because Close would throw. Abort
                // is the only clean shutdown in that state, and also when Close itself fails.
                if ((com as IClientChannel).State == CommunicationState.Faulted)
                    (com as IClientChannel).Abort();

                else
                {
                    try
                    {
                        (com as IClientChannel).Close();
                    }
                    catch (System.Exception)
                    {
                        (com as IClientChannel).Abort();
                    }
                }
            }
        }

        #region Midas implement  
        
        /// <summary>
        /// A null result is replaced with DBNull.Value so that the COM caller receives a Null
        /// variant rather than an empty one. On a transport failure or timeout the channel is
        /// rebuilt and the call is sent once more.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // ErrorCount and OwnerData are filled in directly by the server call.
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null? DBNull.Value : resultado;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first. It carries the server's own error and is rethrown without a retry.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The retried call is outside any try, so a second failure reaches the COM caller
                // as the exception it actually is, without being wrapped.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (System.Exception ex)
            {
                // Other errors put the type name directly before the message, for example
                // "System.InvalidCastException" followed by the cast message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The contract takes Params as ref Object[], so the COM value is normalized first.
        /// Whatever the server writes back into the array is not copied to the caller.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string before it is sent.
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes an empty string first, so the wrapping step below turns it into the
            // array {""}.
            if (Params is System.DBNull)
                Params = "";
            Object[] arrParams;
            // An existing array is passed as it is. Any other single value, such as 5, is wrapped
            // as {5}.
            if (Params is object[])
                arrParams = (object[])Params;
            else
            {
                arrParams = new Object[1];
                arrParams[0] = Params;
            }


            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params is reset to an empty string on every successful path, so the caller never
                // sees the ref array that came back from the server.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] arrData;
            // Anything that is not DBNull must already be an Object[]. This cast sits outside the
            // try, so a wrong type throws InvalidCastException without being wrapped. DBNull is
            // sent as {""}.
            if (!(Data is System.DBNull))
                arrData = (object[])Data;
            else
            {
                arrData = new Object[1];
                arrData[0] = "";
            }


            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Here only a transport failure leads to a reconnect and retry. A timeout is
                // reported with the inactivity text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The call takes no arguments. A transport failure triggers a reconnect and one retry, and
        /// a timeout is rethrown.
        /// </summary>
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref, so the server can replace it for the caller, including on
        /// the retried call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Row is forwarded unconverted, because the contract types it as Object and not as an
        /// array.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method never reconnects, not even on a transport failure, and Params is forwarded
        /// without the normalization that AS_GetRecords applies.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try{
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A transport failure is rethrown with its own message, not with the inactivity
                // text.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
 
        #endregion


        /// <summary>
        /// The server's return code is passed through unchanged, and InicializaServer reads 1 as a
        /// failed login.
        /// </summary>
        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                // The input is saved before the cast, so the most recent call is recorded even
                // when its input is not an Object[].
                g_data_in = p_data_in;
                // A value that is not an Object[] throws InvalidCastException here. The general
                // catch below turns it into a COMException carrying only the message.
                Object[] arg_data_in = (Object[])p_data_in;
                Object[] arg_data_out;
                Int32 resultado= com.ProgramLogin(arg_data_in, out arg_data_out, out p_txtError);
                p_data_out = arg_data_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A transport failure or timeout is reported as a failed login: the method returns 1
                // with the exception text in p_txtError and p_data_out set to 0, so a reconnect
                // during a network outage stops in InicializaServer instead of retrying.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.Exception ex)
            {
                // Unlike the other methods, this one leaves the exception type name out of the COM
                // message.
                throw new COMException(ex.Message);
            }
        }


        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] arg_data_in;
            // The DBNull handling here matches AS_DataRequest, and so does the cast: it sits
            // outside the try, so a bad type throws InvalidCastException without being wrapped.
            if (!(pDataIN is System.DBNull))
                arg_data_in = (Object[])pDataIN;
            else
            {
                // DBNull becomes a one-element array holding an empty string, the same as in
                // AS_DataRequest.
                arg_data_in = new Object[1];
                arg_data_in[0] = "";
            }
            try
            {
                Object[] arg_data_out;
                // Neither a transport failure nor a timeout is retried here. Both become a
                // COMException with the type name followed by the inactivity text.
                Int32 resultado = com.Generic(arg_data_in, out arg_data_out);
                pDataOUT = arg_data_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The DateTime is the value returned by the service, not the local clock.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // This method and the ones after it, up to EjecutarSQL, never reconnect. The caller
                // has to call Set_Appserver and ProgramLogin again itself.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                // From this method on, the type name and the message are separated by two spaces,
                // for example "System.InvalidOperationException  " followed by the message.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                // The string is forwarded unchanged, and nothing comes back.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // This cast is inside the try, unlike the one in Generic, so an argument that is
                // not an Object[] becomes a COMException that carries the type name.
                Object[] arg_pArrPrograma = (Object[])pArrPrograma;
                Object[] arg_pDataOUT;
                // The three strings go through untouched. The returned array is handed back to COM
                // typed as Object.
                com.BuscarPathProgramaArreglo(arg_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arg_pDataOUT);
                pDataOUT = arg_pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                // Here too the cast is inside the try, so a bad argument type is wrapped like any
                // other error.
                Object[] arg_data_in = (Object[])pDataIN;
                return com.GenerarRMT(arg_data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // A wrong argument type is reported through the general catch, with the type name
                // and two spaces in front of the message.
                Object[] arg_data_in = (Object[])pDataIN;
                com.AsignaEmpresa(arg_data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// After ProgramLogin, this is the only method that reconnects and retries on both a
        /// transport failure and a timeout.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                Object[] arg_data_in = (Object[])pDataIN;
                Object[] arg_data_out;
                Int32 resultado = com.EjecutarSQL(arg_data_in, out arg_data_out, out pStError);
                pDataOUT = arg_data_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the replayed login fails, InicializaServer throws a COMException and the
                // retry is never sent.
                InicializaServer();
                // The input is cast again because variables declared in the try block are out of
                // scope in a catch block.
                Object[] arg_data_in = (Object[])pDataIN;
                Object[] arg_data_out;
                Int32 resultado = com.EjecutarSQL(arg_data_in, out arg_data_out, out pStError);
                pDataOUT = arg_data_out;
                return resultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                Object[] arg_data_in = (Object[])pDataIN;
                Object[] arg_data_out;
                Int32 resultado = com.EjecutarSQL(arg_data_in, out arg_data_out, out pStError);
                pDataOUT = arg_data_out;
                return resultado;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
