using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KGnItmedBD
{
    /// <summary>
    /// COM-facing bridge that forwards each call to the service channel and turns every failure
    /// into a COMException, because COM clients only see HRESULT-style errors. Some operations
    /// rebuild the session and repeat the call once after a communication failure or timeout; the
    /// others report the failure straight away.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E3E605A9-2736-4945-BCA8-05CC5961A31C")]
    [ProgId("KGnItmedBD.KGnItmed")]
    public class KGnItmed:IKGnItmed, IAppServer, IDisposable
    {
        /// <summary>
        /// Session-bound channel (the contract requires a session). It is null until Set_Appserver
        /// runs, so any call made earlier fails with a null reference. That failure reaches the
        /// client through the general catch as a COMException.
        /// </summary>
        private ServiceReference.IKGnItmedWCF com;
        /// <summary>
        /// Text appended to timeout and communication errors so the client shows a re-login prompt
        /// instead of the raw transport message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Kept from the last ProgramLogin so InicializaServer can log in again with the same data
        /// after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two endpoint arguments, kept so InicializaServer can rebuild the channel with them.
        /// </summary>
        private string g_host;
        private string g_port;

        public KGnItmed()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the last endpoint values and replays the last login payload,
        /// so Set_Appserver and ProgramLogin must both have run once before any retry path can
        /// work. Only a login result of 1 is treated as failure here. A communication or timeout
        /// failure inside ProgramLogin returns 0 and is not raised, so the retried call that
        /// follows is what surfaces it.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            int result = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (result == 1)
                throw new COMException(g_Txterror);
        }
        /// <summary>
        /// Replaces the channel each time it is called. The previous channel is closed here, or
        /// aborted when it cannot be closed, as after a communication failure.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            var wrapper = new ServiceWrapper<ServiceReference.IKGnItmedWCF>(host, port);
            if (com != null)
            {
                try
                {
                    ((IClientChannel)com).Close();
                }
                catch (System.Exception)
                {
                    ((IClientChannel)com).Abort();
                }
            }
            com = wrapper.Channel;
        }
        /// <summary>
        /// On a communication failure or timeout the update is reconnected and sent again once. A
        /// second failure is not caught and leaves the method as the raw exception. A null reply
        /// becomes DBNull.Value so the COM caller receives an empty variant.
        /// </summary>
        public System.Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref System.Object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref, so a retry sends whatever the failed attempt left in
                // it.
                var res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                var res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        
        /// <summary>
        /// COM hands over a missing string as null and missing parameters as DBNull. Both are
        /// normalised before the call because the contract expects a string and an object[].
        /// </summary>
        public System.Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref System.Object Params, ref System.Object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // A DBNull parameter ends up as the one-element array {""}. Any other non-array value
            // is wrapped the same way, so the value 5 becomes {5}.
            if (Params is System.DBNull)
                Params = "";
            object[] oparams;
            if (Params is object[] && !(Params is System.DBNull))
                oparams = (object[])Params;
            else
            {
                oparams = new object[1];
                oparams[0] = Params;
            }
            try
            {
                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oparams, ref OwnerData);
                // Params is cleared after the call. Values the service returns through oparams are
                // not copied back to the caller.
                Params = "";
                return res;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oparams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oparams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Any Data that is neither DBNull nor an object[] fails the cast with
        /// InvalidCastException. That cast sits outside the try, so it reaches the caller as a
        /// plain .NET exception.
        /// </summary>
        public System.Object AS_DataRequest(string ProviderName, System.Object Data)
        {
            Object[] odata;
            if (!(Data is DBNull))
                odata = (object[])Data;
            else
            {
                odata = new object[1];
                odata[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, odata);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a communication failure is retried. A timeout here is reported with the
                // re-login message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, odata);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Never reconnects. A communication failure is passed on with its own message and no
        /// re-login text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Login failures from the transport do not throw. They return 0, with the exception text
        /// in p_txtError and 0 in p_data_out. The caller must check p_txtError, not only the return
        /// value.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even a payload that fails the cast becomes the one
                // that InicializaServer replays.
                g_data_in = p_data_in;
                // Throws InvalidCastException for any non-array input; the general catch reports
                // only the message, without the type name.
                object[] pin = (object[])p_data_in;
                object[] arrayDataOut;
                var res = com.ProgramLogin(pin, out arrayDataOut, out p_txtError);
                p_data_out = arrayDataOut;
                return res;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (System.TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }
        /// <summary>
        /// DBNull input becomes {""}. Other non-array input throws InvalidCastException outside the
        /// try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pin;
            if (pDataIN is DBNull)
            {
                pin = new object[1];
                pin[0] = "";
            }
            else
                pin = (object[])pDataIN;
            try
            {
                object[] arrayDataOut;
                var res = com.Generic(pin, out arrayDataOut);
                pDataOUT = arrayDataOut;
                return res;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// No retry. Every failure carries the exception type name, two spaces and then the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Inside the try, so a wrong input type is reported as a COMException that starts
                // with the cast exception's type name.
                object[] pin = (object[])pArrPrograma;
                object[] arrayDataOut;
                com.BuscarPathProgramaArreglo(pin, pStParams, pStTipUsua, pStCodUsua, out arrayDataOut);
                pDataOUT = arrayDataOut;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pin = (object[])pDataIN;
                return com.GenerarRMT(pin);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pin = (object[])pDataIN;
                com.AsignaEmpresa(pin);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Like AS_ApplyUpdates, it runs the statement again once after a reconnect. The repeated
        /// cast of pDataIN cannot fail there, because the first cast already succeeded for the
        /// failure to be a transport one.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pin = (object[])pDataIN;
                object[] arrayDataOut;
                var int_res = com.EjecutarSQL(pin, out arrayDataOut, out pStError);
                pDataOUT = arrayDataOut;
                return int_res;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The re-login throws a COMException if the service answers 1. A transport failure
                // during re-login is not raised here and shows up when the repeated call fails.
                InicializaServer();
                object[] pin = (object[])pDataIN;
                object[] arrayDataOut;
                var int_res = com.EjecutarSQL(pin, out arrayDataOut, out pStError);
                pDataOUT = arrayDataOut;
                return int_res;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] pin = (object[])pDataIN;
                object[] arrayDataOut;
                var int_res = com.EjecutarSQL(pin, out arrayDataOut, out pStError);
                pDataOUT = arrayDataOut;
                return int_res;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A faulted WCF channel throws if closed, so it is aborted instead. Earlier channels were
        /// already released by Set_Appserver.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
    }
}
