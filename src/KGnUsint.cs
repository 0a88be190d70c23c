/*
 * Exposes a remote WCF service to COM clients by forwarding each interface call over one session
 * channel held in a single field. Set_Appserver must run before anything else, and ProgramLogin
 * then records the login data. When the connection drops, several methods call InicializaServer to
 * rebuild the channel from the stored address and service name, repeat the login with the stored
 * data, and retry the call once. Most failures reach the COM caller as a COMException. A fault
 * raised by the service keeps its own text, while connection and timeout failures get the fixed
 * inactivity text after the exception's type name.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;

namespace KGnUsintBD
{
    /// <summary>
    /// AutoDual publishes every public member to COM for both early and late binding. Implementing
    /// IAppServer as well lets the same object act as the remote provider for data-set clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A55E4CBB-8FBC-4ADF-A9A2-3DE351B0B1E0")]
    [ProgId("KGnUsintBD.KGnUsint")]
    public class KGnUsint : IKGnUsint, IAppServer, System.IDisposable
    {

        /// <summary>
        /// Null until Set_Appserver runs, so a call made earlier fails inside its own try block.
        /// Set_Appserver and Dispose treat it as an IClientChannel.
        /// </summary>
        ServiceReference.IKGnUsintWCF com = null;

        #region IAppServer Members

        /// <summary>
        /// Converts a null service result into DBNull.Value, so the COM caller receives a database
        /// null instead of a null reference. Both communication failures and timeouts are retried
        /// once.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objRet;

            try
            {
                // FaultException derives from CommunicationException, so its handler must stay
                // first. Otherwise a fault reported by the service would be treated as a lost
                // connection and the call would run again.
                objRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRet == null)
                    return System.DBNull.Value;
                else
                    return (objRet);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the retried call fails too, its exception comes from inside this catch block.
                // The handlers below do not catch it, so it leaves the method unwrapped rather
                // than as a COMException.
                InicializaServer();

                objRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (objRet == null)
                    return System.DBNull.Value;
                else
                    return (objRet);
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                objRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (objRet == null)
                    return System.DBNull.Value;
                else
                    return (objRet);
            }
            catch (System.Exception ErrorClient)
            {
                // Type name and message are joined with no separator. For example, a timeout would
                // read "System.TimeoutException" immediately followed by its text.
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + ErrorClient.Message);
            }
        }

        /// <summary>
        /// Before calling the service, normalises the loosely typed COM arguments into the object[]
        /// shape that the contract requires. Communication failures and timeouts are each retried
        /// once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract takes a string, so a missing command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // A DBNull parameter becomes "" here and is then wrapped by the branch below. DBNull
            // therefore travels as {""}.
            if (Params is DBNull)
                Params = "";
            object[] DataInArreglo;
            // An array is sent unchanged, and any other value is wrapped as a single element. For
            // example, Params = 5 is sent as {5}.
            if ((Params is object[]) && !(Params is DBNull))
                DataInArreglo = (object[])Params;
            else
            {
                DataInArreglo = new object[1];
                DataInArreglo[0] = Params;
            }
            object OBJ_RETURN;
            try
            {
                OBJ_RETURN = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataInArreglo, ref OwnerData);
                // The caller's Params always comes back as "". Whatever the service wrote into the
                // ref array is dropped.
                Params = "";
                return (OBJ_RETURN);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                OBJ_RETURN = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataInArreglo, ref OwnerData);

                Params = "";

                return (OBJ_RETURN);
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                OBJ_RETURN = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataInArreglo, ref OwnerData);

                Params = "";

                return (OBJ_RETURN);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + ErrorClient.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // A DBNull argument is sent as {""}. Any other value must already be an object[].
            object[] DataInArreglo;
            // This cast sits outside the try block. A non-array argument therefore raises
            // InvalidCastException itself rather than a COMException.
            if (!(Data is System.DBNull))
                DataInArreglo = (object[])Data;
            else
            {
                DataInArreglo = new object[1];
                DataInArreglo[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataInArreglo);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures are retried; a timeout is reported with the
                // inactivity text.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, DataInArreglo);
            }
            catch (System.TimeoutException ErrorClient)
            {
                // The text added after the type name is the fixed inactivity message, not the text
                // of the exception.
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + ErrorClient.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Like AS_GetParams and AS_RowRequest below, this method retries only after a
                // communication failure. A timeout is reported with the inactivity text and is not
                // retried.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + ErrorClient.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + ErrorClient.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + ErrorClient.Message);
            }
        }

        /// <summary>
        /// This method never retries. A communication failure is reported with its own message, and
        /// a timeout with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + ErrorClient.Message);
            }
        }

        #endregion // IAppServer

        /// <summary>
        /// Fixed user-facing Spanish text. It is placed after the exception's type name in place of
        /// the exception's own message when a connection fails or times out.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// g_data_in holds the input of the last ProgramLogin so InicializaServer can repeat the
        /// login. The other two fields only receive that repeated login's outputs.
        /// </summary>
        object g_data_in, g_data_out;
        string g_Txterror;
        /// <summary>
        /// Written by Set_Appserver and read back by InicializaServer to rebuild the channel after
        /// a failure.
        /// </summary>
        string g_ServerAddress;
        string g_ServiceName;

        public KGnUsint()
        {

        }

        /// <summary>
        /// Reconnects by recreating the channel and logging in again with the saved input. Only a
        /// login result of 1 is treated as failure and thrown. ProgramLogin returns 0 when the
        /// connection fails, so in that case the caller's retry still runs on the new channel.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_ServerAddress, g_ServiceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);

        }

        #region IKGnUsint Members
        /// <summary>
        /// Every call replaces the channel. The old channel is aborted first, so its connection is
        /// released even when it is already broken.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_ServerAddress = valueA;
            g_ServiceName = valueB;
            if (com != null)
                ((System.ServiceModel.IClientChannel)(com)).Abort();
            com = new ServiceWrapper<ServiceReference.IKGnUsintWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Returns the service's login code and passes its output and error text through.
        /// Connection and timeout failures are not retried here, because InicializaServer itself
        /// calls this method.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so it is stored even if this login fails.
                // Later reconnections replay it.
                g_data_in = p_data_in;
                object[] DataOutArreglo;
                int intRet = com.ProgramLogin((object[])p_data_in, out DataOutArreglo, out p_txtError);
                p_data_out = DataOutArreglo;
                return intRet;
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException ErrorClient)
            {
                // On connection loss the output is a boxed 0 rather than an array. The exception
                // text is passed back as the error, and the call returns 0 instead of throwing.
                p_data_out = 0;
                p_txtError = ErrorClient.Message;
                return 0;
            }
            catch (System.TimeoutException ErrorClient)
            {
                p_data_out = 0;
                p_txtError = ErrorClient.Message;
                return 0;
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as {""}, and any other input is cast to object[] outside the try
        /// block. This method does not retry. Communication failures and timeouts are both reported
        /// with the inactivity text, joined to the type name without a separator.
        /// </summary>
        public int Generic(object pDataIN, out Object pDataOUT)
        {
            object[] DataInArreglo;
            if (pDataIN is System.DBNull)
            {
                DataInArreglo = new object[1];
                DataInArreglo[0] = "";
            }
            else
                DataInArreglo = (object[])pDataIN;

            try
            {
                object[] DataOutArreglo;
                int intRet = com.Generic(DataInArreglo, out DataOutArreglo);
                pDataOUT = DataOutArreglo;
                return intRet;
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + InactivityMessage);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + ErrorClient.Message);
            }
        }

        /// <summary>
        /// Like the three methods that follow, this one never retries. Every message built from a
        /// type name uses two spaces as the separator, for example "System.TimeoutException"
        /// followed by two spaces and the inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + ErrorClient.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + ErrorClient.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] DataOutArreglo;
                // This cast sits inside the try block, so a non-array argument arrives as a
                // COMException that starts with "System.InvalidCastException".
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out DataOutArreglo);
                pDataOUT = DataOutArreglo;
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + ErrorClient.Message);
            }
        }

        /// <summary>
        /// Casts the input to object[] inside the try block and returns the service's integer
        /// result unchanged. Failures are reported the same way as in BuscarFechaServidor, with no
        /// retry.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + ErrorClient.Message);
            }
        }

        /// <summary>
        /// Forwards the input array and returns nothing. Communication and timeout failures use the
        /// inactivity text with the two-space separator and are not retried.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + ErrorClient.Message);
            }
        }

        /// <summary>
        /// Communication failures and timeouts are each retried once after reconnecting. This
        /// matches AS_ApplyUpdates, but messages use the two-space separator.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            object[] DataInArreglo;
            object[] DataOutArreglo;
            int intRet;

            try
            {
                // The cast happens inside the try block, so a non-array input ends up in the last
                // handler. The retry paths below repeat the same cast.
                DataInArreglo = (object[])pDataIN;
                intRet = com.EjecutarSQL(DataInArreglo, out DataOutArreglo, out pStError);
                pDataOUT = DataOutArreglo;
                return intRet;
            }
            catch (System.ServiceModel.FaultException ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // InicializaServer throws a COMException if the repeated login returns 1. In that
                // case the statement is never run again.
                InicializaServer();

                DataInArreglo = (object[])pDataIN;
                intRet = com.EjecutarSQL(DataInArreglo, out DataOutArreglo, out pStError);
                pDataOUT = DataOutArreglo;

                return intRet;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                DataInArreglo = (object[])pDataIN;
                intRet = com.EjecutarSQL(DataInArreglo, out DataOutArreglo, out pStError);
                pDataOUT = DataOutArreglo;

                return intRet;
            }
            catch (System.Exception ErrorClient)
            {
                throw new System.Runtime.InteropServices.COMException(ErrorClient.GetType().FullName + "  " + ErrorClient.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Aborts a faulted channel, because calling Close on a faulted WCF channel throws. A
        /// healthy channel is closed normally so that its session ends cleanly.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)(com)).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)(com)).Abort();
                else
                    ((System.ServiceModel.IClientChannel)(com)).Close();
            }
        }

        #endregion // IKGnUsint
    }
}
