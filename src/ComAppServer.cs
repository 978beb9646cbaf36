/*
 * Adapts calls from COM clients to a session-based WCF service, holding the service channel in a
 * single field and forwarding each public method to the operation of the same name. Set_Appserver
 * builds the channel and remembers its two arguments, and ProgramLogin remembers its login input;
 * InicializaServer replays both to rebuild the channel and log in again. Several methods use it to
 * retry a call once after a CommunicationException or TimeoutException. COM variants are turned
 * into object arrays before forwarding, and service faults and other exceptions reach COM callers
 * as COMException. The expected order is Set_Appserver, then ProgramLogin, then the other calls,
 * with Dispose last.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace AppServerBridge {
    /// <summary>
    /// Exposes the class to COM with a dual class interface built from its public members,
    /// registered under the given Guid and ProgId, so late-bound clients can create it by ProgId.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("B335A8DE-4895-4D3C-916F-DC5612E15006"), ProgId("KBiPaEnDBD.KBiPaEnD")]
    public class ComAppServer : IComAppServer, Midas.IAppServer, IDisposable {

        /// <summary>
        /// Stays null until Set_Appserver runs, so any forwarding call made before then hits a
        /// NullReferenceException, which the general catch turns into a COMException.
        /// </summary>
        private ServiceReference.IAppServerService com = null;
        /// <summary>
        /// Fixed text that some methods append to the exception type name after a communication
        /// error or timeout; the caller then sees this text instead of the original exception
        /// message.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Reconnect state: ProgramLogin sets g_data_in and Set_Appserver sets the two values, and
        /// InicializaServer reads all three; the out fields only receive the replayed login's
        /// results so its error text can be thrown.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;


        /// <summary>
        /// Creates no channel, so Set_Appserver must be called before any other member is used.
        /// </summary>
        public ComAppServer() {
        }

        /// <summary>
        /// Rebuilds the channel from the stored Set_Appserver arguments and replays the stored
        /// login input on it. Any exception from either step reaches the caller of the failed
        /// operation without conversion.
        /// </summary>
        private void InicializaServer () {
            Set_Appserver(g_valueA, g_valueB);
            // Only a result of 1 counts as failure here. ProgramLogin returns 0 when its own call
            // hits a communication error or timeout, so in that case execution goes on to the
            // retry.
            if(this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Implementation

        /// <summary>
        /// Retries once through InicializaServer after a communication error or timeout, and either
        /// attempt maps a null result to DBNull.Value.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {

            try {

                object Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // DBNull.Value reaches a COM client as a Null variant, whereas a plain null would
                // arrive as Empty.
                if (Data == null) {
                    return DBNull.Value;
                }
                else {
                    return Data;
                }

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {

                // The retry sits outside any try, so a second failure or a login error reaches the
                // COM caller as the raw exception.
                InicializaServer();
                object Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Data == null) {
                    return DBNull.Value;
                }
                else {
                    return Data;
                }
            }
            catch (System.TimeoutException) {

                InicializaServer();
                object Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Data == null) {
                    return DBNull.Value;
                }
                else {
                    return Data;
                }
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Normalises COM variants before forwarding: a null CommandText becomes an empty string,
        /// and Params is wrapped in a one-element array unless it already is an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {

            if (CommandText == null) {
                CommandText = "";
            }

            // DBNull is replaced first, so it ends up as the array {""}. An array of three values
            // passes through unchanged, and a single string "x" becomes {"x"}.
            if (Params is DBNull) {
                Params = "";
            }

            object[] paramsObj;
            if (Params is object[] && !(Params is DBNull)) {
                paramsObj = (object[])Params;
            }
            else {
                paramsObj = new object[1];
                paramsObj[0] = Params;
            }

            try {

                object Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsObj, ref OwnerData);

                // Params is set to an empty string after every successful call. Any values the
                // service returns through paramsObj are not handed back to the caller.
                Params = "";
                return Data;
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {

                InicializaServer();
                object Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsObj, ref OwnerData);

                Params = "";
                return Data;

            }
            catch (TimeoutException) {

                InicializaServer();
                object Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsObj, ref OwnerData);

                Params = "";
                return Data;
                
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// The cast happens before the try, so a Data value that is neither DBNull nor an object
        /// array throws InvalidCastException directly rather than a COMException. DBNull becomes
        /// {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data) {

            object[] dataObj;
            if (!(Data is DBNull)) {
                dataObj = (object[])Data;
            }
            else {
                dataObj = new object[1];
                dataObj[0] = "";
            }

            try {

                return com.AS_DataRequest(ProviderName, dataObj);

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {

                InicializaServer();
                return com.AS_DataRequest(ProviderName, dataObj);
                
            }
            catch (TimeoutException ex) {
                // Timeouts are not retried here, unlike communication errors; the caller gets the
                // type name followed by the fixed inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_GetProviderNames() {

            try {

                return com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {

                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// OwnerData is passed by reference on both the first attempt and the retry, so the caller
        /// receives whatever value the attempt that succeeds leaves in it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) {

            try {

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {

                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {

            try {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {

                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Unlike the other provider methods, this one never reconnects. A communication error
        /// passes its own message through, and a timeout gets the fixed text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {

            try {

                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        #endregion

        /// <summary>
        /// Returns the service's result code. On a communication error or timeout it instead
        /// returns 0, sets p_data_out to 0 and puts the exception message in p_txtError, without
        /// throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {
            try {
                // Stored before the call, so it is kept even when the login fails, and a later
                // reconnect replays exactly this input.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int Result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return Result;

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {

                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex) {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes {""} and anything else must already be an object array; that cast runs
        /// before the try. Communication errors and timeouts both end in the fixed text, with no
        /// retry.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT) {

            object[] pData;
            if (pDataIN is DBNull) {
                pData = new object[1];
                pData[0] = "";
            }
            else {
                pData = (object[])pDataIN;
            }

            try {

                object[] pDataResponse;

                int Result = com.Generic(pData, out pDataResponse);
                pDataOUT = pDataResponse;
                return Result;

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {

                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// This method and the ones after it, apart from EjecutarSQL, never reconnect. They put two
        /// spaces between the exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor() {

            try {

                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg) {

            try {

                com.ActualizarSalidas(pStCodProg);

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        /// <summary>
        /// Here the cast runs inside the try, so an argument that is not an object array becomes a
        /// COMException carrying the InvalidCastException type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                object[] pArrProgramaP = (object[])pArrPrograma;
                object[] pDataResponse;
                com.BuscarPathProgramaArreglo(pArrProgramaP, pStParams, pStTipUsua, pStCodUsua, out pDataResponse);
                pDataOUT = pDataResponse;

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN) {
            try {
                object[] pData = (object[])pDataIN;

                return com.GenerarRMT(pData);
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN) {
            try {
                object[] pData = (object[])pDataIN;
                com.AsignaEmpresa(pData);

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once, after a reconnect, on a communication error or a timeout. The error text
        /// comes from the service through pStError rather than from an exception.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError) {

            try {
                object[] pData;

                pData = (object[])pDataIN;

                object[] pDataResponse;
                int Result = com.EjecutarSQL(pData, out pDataResponse, out pStError);
                pDataOUT = pDataResponse;
                
                return Result;
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {
                // The retry repeats the cast and the call in full; an exception raised here
                // reaches the COM caller without conversion.
                InicializaServer();

                object[] pData;

                pData = (object[])pDataIN;

                object[] pDataResponse;
                int Result = com.EjecutarSQL(pData, out pDataResponse, out pStError);
                pDataOUT = pDataResponse;

                return Result;
            }
            catch (TimeoutException) {

                InicializaServer();

                object[] pData;

                pData = (object[])pDataIN;

                object[] pDataResponse;
                int Result = com.EjecutarSQL(pData, out pDataResponse, out pStError);
                pDataOUT = pDataResponse;

                return Result;
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }


        /// <summary>
        /// Creates a fresh channel each call and aborts the old one, which after a communication
        /// failure can no longer be closed cleanly. The arguments are kept for reconnects.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB) {
            g_valueA = valueA;
            g_valueB = valueB;

            if (com != null) {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<ServiceReference.IAppServerService>(valueA, valueB).Channel;

        }

        void OnChannelFaulted(object sender, EventArgs e) {
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted channel throws if it is closed, so it is aborted instead; otherwise Close ends
        /// the session normally. The field keeps its reference afterward.
        /// </summary>
        public void Dispose() {

            if (com != null) {

                if (((IClientChannel)com).State == CommunicationState.Faulted) {
                    ((IClientChannel)com).Abort();
                }
                else {
                    ((IClientChannel)com).Close();
                }

            }

        }

        #endregion
    }
}
