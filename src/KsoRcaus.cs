/*
 * Exposes a remote WCF service to COM clients. Each public method casts its variant arguments to
 * the arrays the service contract expects, forwards the call over one shared channel and turns
 * failures into COMException. Set_Appserver must run first to build that channel. ProgramLogin
 * stores its input so InicializaServer can rebuild the channel and log in again. Server faults are
 * never retried; some methods reconnect and retry once after a communication error or timeout,
 * while other paths report the error. Dispose closes the channel, or aborts it once it has
 * faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

using Midas;
using KsoRcausBD.ServiceReference;

namespace KsoRcausBD
{
    /// <summary>
    /// Registered with a fixed class GUID and ProgId. AutoDual gives COM callers a dual class
    /// interface next to IKsoRcaus and IAppServer.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("51676BBF-8B57-40E9-A0A0-6FE3234584CF")]
    [ProgId("KsoRcausBD.KsoRcaus")]
    public class KsoRcaus : IKsoRcaus, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy channel shared by every remote call. It is null until Set_Appserver runs and is
        /// replaced each time InicializaServer reconnects.
        /// </summary>
        private IKsoRcausWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can replay the login on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of a replayed login; g_txtError becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_txtError;
        /// <summary>
        /// Last host and port given to Set_Appserver, reused on reconnect.
        /// </summary>
        private string g_host;
        private string g_port;

        //Mensaje, en caso que ocurra el timeout del servidor
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// COM activation needs a public parameterless constructor; no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KsoRcaus() { }

        /// <summary>
        /// Rebuilds the session after a transport failure: a new channel to the saved address, then
        /// the saved login, so the retried call runs in a logged-in session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A return of 1 counts as a failed login. ProgramLogin returns 0 on communication
            // errors and timeouts instead of throwing, so an unreachable server does not throw
            // here and the caller's retry meets the error itself.
            if (ProgramLogin(g_data_in, out g_data_out, out g_txtError) == 1)
                throw new COMException(g_txtError);
        }

        /// <summary>
        /// Each call aborts the previous channel, replaces it and keeps the arguments, which
        /// InicializaServer reuses when it reconnects.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort rather than Close, because the old channel may already be faulted and Close
            // throws on a faulted channel.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKsoRcausWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Retries once, after a reconnect, on either a communication error or a timeout.
        /// FaultException derives from CommunicationException, so catching it first keeps server
        /// faults from being retried.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object oRetorno;
            try
            {
                oRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop hands to the caller as a
                // Null variant rather than Empty.
                if (oRetorno == null) oRetorno = DBNull.Value;
                return oRetorno;
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                // An exception thrown by the reconnect or by the retried call leaves the method
                // unwrapped, since sibling catch clauses do not cover code inside a catch block.
                InicializaServer();
                oRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (oRetorno == null) oRetorno = DBNull.Value;
                return oRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                oRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (oRetorno == null) oRetorno = DBNull.Value;
                return oRetorno;
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator, so the COM caller sees the
                // exception's full type name run directly into its text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the variant arguments, retries once after a reconnect on a communication
        /// error or timeout, and on success hands back "" in Params whatever the service returned.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object oRetorno;
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            // The contract takes object[], so a lone value is wrapped. A DBNull Params becomes ""
            // and then { "" }, an int 5 becomes { 5 }, and an existing array passes through
            // unchanged.
            object[] sParams = Params is object[] ? (object[])Params : new object[] { Params };

            try
            {
                oRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                // The service's ref update of sParams is dropped; the caller's Params is reset to
                // an empty string.
                Params = "";
                return oRetorno;
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                oRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return oRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                oRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return oRetorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull becomes a one-element { "" } array; any other value must already be an
            // object[]. The cast runs before the try, so a mismatch escapes as
            // InvalidCastException, not COMException.
            object[] sData = !(Data is DBNull) ? (object[])Data : new object[] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, sData);
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, sData);
            }
            catch (TimeoutException FEx)
            {
                // Unlike AS_ApplyUpdates, a timeout here is not retried; the caller gets the
                // exception type name followed by the inactivity message.
                throw new COMException(FEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_GetParams and AS_RowRequest, reconnects and retries only on a communication
        /// error; timeouts and server faults are reported without a retry.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication error is reported with its own message instead of the
        /// inactivity text, and the channel is left as it was.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even input that fails the object[] cast replaces the
                // saved login data.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                // An out argument must match its parameter type exactly, so the service's object[]
                // lands in a local and is then assigned to the object parameter.
                object[] pDataOUT;
                int iRetorno = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return iRetorno;
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport errors and timeouts are not thrown. The caller gets 0, the boxed int 0
                // in p_data_out and the exception text in p_txtError, so a 0 return alone does not
                // show whether the server was reached.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this message leaves out the exception type name.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull maps to { "" }; anything else is cast to object[] before the try, as in
            // AS_DataRequest.
            object[] sData = pDataIN is DBNull ? new object[] { "" } : (object[])pDataIN;
            try
            {
                object[] myData;
                int iRetorno = com.Generic(sData, out myData);
                pDataOUT = myData;
                return iRetorno;
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException FEx)
            {
                // No reconnect here: communication errors and timeouts both report the exception
                // type name followed by the inactivity message.
                throw new COMException(FEx.GetType().FullName + Message);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the ones after it through AsignaEmpresa never reconnect. Communication
        /// errors and timeouts both become the type name, two spaces and the inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (Exception oError)
            {
                throw new COMException(oError.GetType().FullName + "  " + oError.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (Exception oError)
            {
                throw new COMException(oError.GetType().FullName + "  " + oError.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array argument becomes a COMException
                // carrying the InvalidCastException type name.
                object[] pDataInput = (object[])pArrPrograma;
                object[] myData;
                com.BuscarPathProgramaArreglo(pDataInput, pStParams, pStTipUsua, pStCodUsua, out myData);
                pDataOUT = myData;
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (Exception oError)
            {
                throw new COMException(oError.GetType().FullName + "  " + oError.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDataInput = (object[])pDataIN;
                return com.GenerarRMT(pDataInput);
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (Exception oError)
            {
                throw new COMException(oError.GetType().FullName + "  " + oError.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataInput = (object[])pDataIN;
                com.AsignaEmpresa(pDataInput);
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException FEx)
            {
                throw new COMException(FEx.GetType().FullName + "  " + Message);
            }
            catch (Exception oError)
            {
                throw new COMException(oError.GetType().FullName + "  " + oError.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataInput = (object[])pDataIN;
                object[] myData;
                int iRetorno = com.EjecutarSQL(pDataInput, out myData, out pStError);
                pDataOUT = myData;
                return iRetorno;
            }
            catch (FaultException FEx)
            {
                throw new COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Each retry repeats the cast and declares fresh locals, because the try block's
                // locals are out of scope in a catch clause.
                object[] pDataInput = (object[])pDataIN;
                object[] myData;

                int iRetorno = com.EjecutarSQL(pDataInput, out myData, out pStError);
                pDataOUT = myData;
                return iRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDataInput = (object[])pDataIN;
                object[] myData;

                int iRetorno = com.EjecutarSQL(pDataInput, out myData, out pStError);
                pDataOUT = myData;
                return iRetorno;
            }
            catch (Exception ex)
            {
                 throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region "IDisposable Members"

        /// <summary>
        /// A faulted channel cannot be closed gracefully, so it is aborted; otherwise Close ends
        /// the session with the service. Nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }

        #endregion


    }
}
