/*
 * Puts a COM-visible front on a WCF service channel. Each method forwards to the same-named
 * operation, converting COM variants (object) to the contract's object[] and back, and turns WCF
 * exceptions into COMException. Set_Appserver must run first to create the channel. ProgramLogin
 * records its input so that InicializaServer can reopen the channel with the saved host and port
 * and log in again. Every AS_ method except AS_Execute, plus EjecutarSQL, reconnects and retries
 * once after a communication failure; the other methods only report it. Dispose closes the
 * channel, or aborts it if it has faulted.
 */
using KactusDiscovery;
using KGnHttseBD.ServiceReference;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KGnHttseBD
{
    [ComVisible(true), Guid("F9A8EA0E-985C-49A0-8828-DEB60F0B69EF"),
    ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KGnHttseBD.KGnHttse")]
    public class KGnHttse : IKGnHttse, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel every call goes through. It is null until Set_Appserver runs, so any earlier
        /// call fails inside its try block and surfaces as a COMException. Each Set_Appserver call
        /// replaces it, including the calls InicializaServer makes during a reconnect.
        /// </summary>
        private IKGnHttseWCF com;
        /// <summary>
        /// The last ProgramLogin input, kept so that InicializaServer can log in again with the
        /// same data after reopening the channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of the re-login done in InicializaServer. The error
        /// text becomes the COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to open a
        /// fresh channel.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// On a communication failure, reconnects, logs in again and retries once. A second failure
        /// escapes without being converted to a COMException. On a timeout the server may already
        /// have applied the updates, so it reconnects and logs in again but does not send them again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is turned into DBNull.Value, so the COM caller receives a database
                // null rather than a nil object.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException ex)
            {
                // FaultException is caught before CommunicationException because it derives from
                // it. In the other order, a fault raised by the service would trigger a reconnect
                // and retry instead of being reported with its own message.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                // The message is the type name followed directly by InactivityMessage, with no
                // separator: for example "System.TimeoutException" immediately followed by the
                // text.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other methods, this one also reconnects and retries once on a timeout. Each
        /// retry sits outside any try, so a second failure escapes as the raw exception.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string, and a DBNull Params is first replaced
            // by an empty string so the next step wraps it.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params == DBNull.Value)
            {
                Params = "";
            }

            object[] oParams;
            // An object[] is passed as is; any other value, including null, becomes a one-element
            // array. For example, Params = 5 gives {5}, DBNull gives {""} and null gives {null}.
            if ((Params is object[]) && (Params != DBNull.Value))
            {
                oParams = (object[])Params;
            }
            else
            {
                oParams = new object[1] { Params };
            }


            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                // Params is reset to an empty string for the caller, so whatever the service wrote
                // back into oParams is not returned.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] oParams;
            // A DBNull Data becomes a one-element array holding an empty string. Any other value
            // must already be an object[], since it is cast directly.
            if (Data != DBNull.Value)
            {
                oParams = (object[])Data;
            }
            else
            {
                oParams = new object[1] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, oParams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry runs on the channel InicializaServer just opened. It is outside the
                // try, so if it fails too, the WCF exception reaches the caller unconverted.
                return com.AS_DataRequest(ProviderName, oParams);
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported without reconnecting, so the next call still goes through
                // the same channel.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments and follows the same reconnect-and-retry-once path as AS_DataRequest.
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by ref, so the value the service sets is handed back to the COM
        /// caller.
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through as a plain object, without the object[] conversion some other
        /// methods apply.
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The only AS_ method with no reconnect. A communication failure becomes a COMException
        /// carrying only its message. Params and OwnerData come back by ref.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel. InicializaServer also calls it, right after
        /// Set_Appserver, to re-establish a session.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed login replaces the data a
                // later reconnect will send.
                g_data_in = p_data_in;
                // p_data_in must be an object[] or null. Any other value makes the cast throw, and
                // the final catch turns that into a COMException with just the message.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int ret = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure or timeout is returned as result 1 with the error text
                // rather than thrown, so InicializaServer stops there.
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] oParams;
            // A DBNull input becomes a one-element array holding an empty string; any other input
            // must be an object[].
            if (pDataIN is DBNull)
            {
                oParams = new object[1] { "" };
            }
            else
            {
                oParams = (object[])pDataIN;
            }
            try
            {
                object[] oData;
                int ret = com.Generic(oParams, out oData);
                pDataOUT = oData;
                return ret;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Nothing is retried here: a communication failure is reported with the same
                // inactivity text as a timeout.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the service's DateTime unchanged. Apart from faults, which carry only the fault
        /// message, every failure's text starts with the exception type name and two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns nothing. Errors are wrapped in the same way as in BuscarFechaServidor, and
        /// nothing is retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                object[] aData;
                // pArrPrograma is cast inside the try, so a non-array argument surfaces as a
                // COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out aData);
                pDataOUT = aData;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {

            try
            {
                // Returns the service's integer result unchanged. The argument must be an
                // object[]; otherwise the cast fails and is reported as a COMException.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                // Sends the array to the service and returns nothing. Failures are reported like
                // in GenerarRMT, with no reconnect.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Among the methods outside the AS_ set, the only one that reconnects and retries after a
        /// communication failure. The retry is outside the try, so its own failure escapes
        /// unconverted.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                object[] pDataOUT2;
                int ret = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                // The contract's object[] output is handed back as a plain object, which COM
                // receives as a variant array.
                pDataOUT = pDataOUT2;

                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataOUT2;
                int ret2 = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;

                return ret2;
            }
            catch (TimeoutException ex)
            {
                // The statement may already have run on the server, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The text appended to exception type names for most timeouts and for the communication
        /// failures reported by the methods that do not retry, except AS_Execute.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves the object without a channel, so Set_Appserver has to be called before any
        /// service method.
        /// </summary>
        public KGnHttse()
        {
        }

        /// <summary>
        /// Opens a new channel with the saved host and port, then logs in again with the saved
        /// login data. Only a login result of 1 throws; any other value lets the calling catch
        /// block go on to its retry. Because the catch blocks call this before retrying, an
        /// exception thrown here leaves the catch block and the retry never happens.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Aborts the old channel if it has faulted, as it has after a lost connection or a timeout,
        /// before opening a new one. An old channel that is still open is simply dropped.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null && ((IClientChannel)com).State == CommunicationState.Faulted)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKGnHttseWCF>(host, port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because calling Close on a faulted WCF channel
                // throws. Otherwise Close ends the session normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }
}
