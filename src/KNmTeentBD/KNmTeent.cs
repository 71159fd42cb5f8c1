/*
 * Exposes a COM object that forwards each IKNmTeent and Midas.IAppServer call to a WCF
 * IDataBridgeService channel, turning the COM-side object values into the object arrays the
 * service expects. Set_Appserver must run first, since it creates the channel every other member
 * uses and records server and port; ProgramLogin then records the login data. When a call fails
 * with a CommunicationException or TimeoutException, some methods call InicializaServer to rebuild
 * the channel and replay the login before retrying once, while others report the inactivity
 * message instead. Service faults and other errors reach COM as COMException.
 */
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmTeentBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("62801CE5-471E-4C9C-82B1-7BC40602C19C")]
    [ProgId("KNmTeentBD.KNmTeent")]
    public class KNmTeent : IKNmTeent, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy channel to the remote service; null until Set_Appserver runs, and replaced each
        /// time the channel is rebuilt.
        /// </summary>
        ServiceReference.IDataBridgeService com;
        /// <summary>
        /// Last login input, kept so InicializaServer can repeat the login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of a replayed login; only the error text is read, to build
        /// the exception when the replay fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Text reported to COM instead of the original message when some methods hit a
        /// communication error or timeout; it says the inactivity time has been exceeded and asks
        /// the user to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel; the caller must call Set_Appserver before any remote call.
        /// </summary>
        public KNmTeent()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored server and port, then repeats ProgramLogin with the
        /// stored input. ProgramLogin returns 1 on a communication error or timeout, so a reconnect
        /// that still cannot reach the service surfaces here as a COMException carrying that error
        /// text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// FaultException comes before CommunicationException because it derives from it; swapping
        /// them would make service faults trigger a reconnect and retry. A null result is returned
        /// as DBNull.Value so COM receives a null variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object t = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (t == null)
                    return DBNull.Value;
                else
                    return t;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once, reusing the same Delta and OwnerData.
                InicializaServer();
                object t = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (t == null)
                    return DBNull.Value;
                else
                    return t;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object t = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (t == null)
                    return DBNull.Value;
                else
                    return t;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Prepares arguments for the service, which needs a string command and an object array of
        /// parameters: a null CommandText becomes an empty string, a DBNull Params becomes an empty
        /// string, and any non-array value is wrapped in a one-element array. For example, Params =
        /// 5 is sent as { 5 } and DBNull is sent as { "" }.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] data;
            if (Params is object[])
            {
                data = (object[])Params;
            }
            else
            {
                data = new object[1] { Params };
            }
            try
            {
                object t= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                // Params is reset to an empty string after every successful call, so the array the
                // service hands back by reference is not returned to the caller.
                Params = "";
                return t;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object t = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return t;                
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object t = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return t;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A non-DBNull Data is cast to object[] before the try, so a value that is not an array
        /// raises InvalidCastException without conversion to COMException; DBNull is sent as { ""
        /// }. A communication error reconnects and retries once, while a timeout only reports the
        /// inactivity message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] t;
            if (!(Data is DBNull))
            {
                t = (object[])Data;
            }
           
            else
            {
                t = new object[1];
                t[0] = "";
            }
                
            try
            {
                return com.AS_DataRequest(ProviderName, t);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, t);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A communication error reconnects and retries once; a timeout reports the inactivity
        /// message without retrying.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_GetProviderNames, passing OwnerData by reference both on the
        /// first call and on the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_GetProviderNames; Row is passed to the service unchanged.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication error is reported with its own message and a timeout
        /// with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Stores server and port for InicializaServer, then replaces com with the channel of a new
        /// ServiceWrapper built from them.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            com = new ServiceWrapper<ServiceReference.IDataBridgeService>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel is aborted because Close on a faulted channel throws; otherwise
        /// Close ends the session gracefully. The cast relies on the proxy channel also
        /// implementing IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

        /// <summary>
        /// Returns the service's result code, with 1 also used here for a communication error or
        /// timeout, where the output is the boxed integer 0 and the error text is the exception
        /// message. Other failures, including an input that is not an object array, are thrown as
        /// COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                //Guardando datos para poder iniciar Channel si se cae.
                g_data_in = p_data_in;

                object[] data = (object[])p_data_in;
                int x = com.ProgramLogin(data, out object[] t, out p_txtError);
                p_data_out = t;
                return x;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as { "" }; any other value is cast to object[] before the try, so
        /// a non-array raises InvalidCastException directly. No failure reconnects: communication
        /// errors and timeouts both report the exception type name followed directly by the
        /// inactivity message, with no separator.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            if (pDataIN is DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
            {
                data = (object[])pDataIN;
            }
            
            try
            {
                int x = com.Generic(data, out object[] t);
                pDataOUT = t;
                return x;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Does not reconnect; the type name and message are joined by two spaces in every
        /// non-fault error.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same error mapping as BuscarFechaServidor, with no return value.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// The array the service returns is handed back through pDataOUT; a pArrPrograma that is
        /// not an object array fails the cast and is reported as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] data = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(data, pStParams, pStTipUsua, pStCodUsua, out object[] t);
                pDataOUT = t;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// Same error mapping as BuscarFechaServidor; the service's integer result is returned as
        /// is.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                return com.GenerarRMT(data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// Same error mapping as BuscarFechaServidor; the cast of pDataIN happens inside the try,
        /// so a non-array input is reported as a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;

                com.AsignaEmpresa(data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// Both a communication error and a timeout reconnect and retry once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data = (object[])pDataIN;
                int x = com.EjecutarSQL(data, out object[] t, out pStError);
                pDataOUT = t;
                return x;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // data is declared inside the try block and is out of scope here, so the input is
                // cast again.
                object[] data = (object[])pDataIN;
                int y = com.EjecutarSQL(data, out object[] h, out pStError);
                pDataOUT = h;
                return y;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data = (object[])pDataIN;
                int y = com.EjecutarSQL(data, out object[] h, out pStError);
                pDataOUT = h;
                return y;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
    }
}
