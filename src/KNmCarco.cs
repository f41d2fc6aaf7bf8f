/*
 * Exposes a remote WCF service to COM callers by forwarding each call through the channel that
 * Set_Appserver builds and keeps in com. Methods turn COM variants into the object arrays the
 * contract expects, then wrap every caught error in a COMException. Server faults pass through
 * with their message as is. For several methods a communication error triggers InicializaServer,
 * which rebuilds the channel from the saved host and port, replays the login data last given to
 * ProgramLogin, and then repeats the call once. Set_Appserver therefore has to run before any
 * other call, and ProgramLogin before a reconnect can log in again. Dispose closes the channel, or
 * aborts it when it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmCarcoBD.ServiceReference;
using KactusDiscovery;

namespace KNmCarcoBD
{
    /// <summary>
    /// COM clients create this class by its ProgId or Guid; AutoDual exposes every public method,
    /// the AS_ methods of Midas.IAppServer included, for both early and late binding.
    /// </summary>
    [ComVisible(true)]
    [Guid("63FAF62E-0D18-4B66-A364-40BD52B8267F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCarcoBD.KNmCarco")]
    public class KNmCarco : IKNmCarco, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced by a new channel on each reconnect.
        /// </summary>
        IKNmCarcoWCF com;
        /// <summary>
        /// Login input last passed to ProgramLogin; InicializaServer sends it again on reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the most recent reconnect login; InicializaServer reads its type to detect a
        /// login that failed without throwing.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from that login, used as the COMException message when the reconnect fails.
        /// </summary>
        private string g_Txterror;
        private string g_host;
        private string g_port;

        /// <summary>
        /// Shown to COM callers in place of the exception text for timeouts and, in several
        /// methods, for communication errors.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// COM activation needs a public parameterless constructor; nothing is set up until
        /// Set_Appserver is called.
        /// </summary>
        public KNmCarco()
        {

        }

        /// <summary>
        /// Runs only from catch blocks, to restore a session before a retry or after a timeout.
        /// </summary>
        private void InicializaServer()
        {
            // The channel is replaced first because ProgramLogin sends through com, and the login
            // has to run on the new session.
            this.Set_Appserver(g_host, g_port);

            // A result of 1 is a failed login. When ProgramLogin swallows a communication or
            // timeout error it returns 0 with the int 0 as its data out, which is failed too.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // Throwing here also cancels the caller's retry, so the caller sees this login
                // error rather than the original communication error.
                throw new COMException(g_Txterror);
            }

        }

        /// <summary>
        /// The two values are kept so InicializaServer can rebuild the channel after a fault. The
        /// channel built here replaces com, and the previous one is aborted.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort tears the old channel down at once and does not throw on a faulted channel,
            // which Close would.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmCarcoWCF>(host, port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sends a delta to the server and returns its result; a null result becomes DBNull.Value,
        /// so COM receives a null variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;

            // FaultException is caught before CommunicationException because it derives from it;
            // in the other order a server fault would trigger a reconnect.
            try
            {

                // The communication-fault catch block repeats the call once with the same
                // arguments. A second failure is not caught by this try and reaches the COM caller
                // as a plain .NET exception.
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (ret == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ret;
                }

            }
            catch (FaultException e)
            {
                //se lanza excepcion para presentar el error de la conexion generado
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                //se inicializa nueva conexion
                this.InicializaServer();
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (ret == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ret;
                }

            }
            catch (TimeoutException exT)
            {
                //en caso de haber tiempo de inactividad, inicializa
                //una nueva conexion
                this.InicializaServer();
                // The server may have applied the delta before the timeout, so it is not sent again.
                throw new COMException(exT.GetType().FullName + exT.Message);
            }
            catch (Exception exR)
            {
                // The full type name and the message are joined with no separator between them.
                throw new COMException(exR.GetType().FullName + exR.Message);
            }

        }

        /// <summary>
        /// Adapts the COM arguments to the contract, which takes a string and an object array, then
        /// fetches records; unlike the other provider methods it reconnects and retries after a
        /// timeout too.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // The contract is sent an empty string in place of a null command.
            if (CommandText == null)
                CommandText = "";


            // DBNull first becomes an empty string, so it is later wrapped as a one-element array
            // holding "".
            if (Params is DBNull)
                Params = "";


            object[] arraydatos;
            object ret;

            // An existing array goes through unchanged; any other single value is wrapped, so
            // Params = 5 is sent as a one-element array holding 5.
            if (Params is object[])
                arraydatos = (object[])Params;
            else
            {
                arraydatos = new object[1];
                arraydatos[0] = Params;
            }

            // The caller gets an empty string back in Params, and any array the server returns
            // through arraydatos is not passed on.
            Params = "";

            try
            {
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arraydatos, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (FaultException e)
            {
                //se lanza excepcion para presentar el error de la conexion generado
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                //se inicializa nueva conexion
                this.InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arraydatos, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                //en caso de haber tiempo de inactividad, inicializa
                //una nueva conexion y reintenta la operacion
                this.InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arraydatos, ref OwnerData);
                Params = "";
                return ret;

            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + exR.Message);
            }


        }

        /// <summary>
        /// Asks the provider for data; a communication error reconnects and retries once, while a
        /// timeout gives the inactivity notice without a retry.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arraydatos;

            // This cast sits before the try, so a Data value that is neither DBNull nor an object
            // array reaches the caller as an InvalidCastException, not wrapped in a COMException.
            if (!(Data is DBNull))
            {
                arraydatos = (object[])Data;

            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                arraydatos = new object[1];
                arraydatos[0] = "";

            }


            try
            {
                return com.AS_DataRequest(ProviderName, arraydatos);
            }
            catch (FaultException e)
            {
                //se lanza excepcion para presentar el error de la conexion generado
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                //se inicializa nueva conexion y se vuelve a llamar la funcion
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, arraydatos);


            }
            catch (TimeoutException exT)
            {
                // The user is shown the fixed inactivity notice, not the exception text.
                throw new COMException(exT.GetType().FullName + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + exR.Message);
            }

        }

        /// <summary>
        /// Error handling is the same as in AS_DataRequest: one reconnect and retry after a
        /// communication error, and the inactivity notice for a timeout.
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
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + exR.Message);
            }

        }

        /// <summary>
        /// OwnerData goes by ref, so whatever the server sets comes back to the caller; errors are
        /// handled as in AS_GetProviderNames.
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
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + exR.Message);
            }

        }

        /// <summary>
        /// Row is sent as given, with no DBNull or array conversion; errors are handled as in
        /// AS_GetProviderNames.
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
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + exR.Message);
            }

        }

        /// <summary>
        /// Unlike the other provider methods, neither a communication error nor a timeout leads to
        /// a reconnect or a retry here.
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
                //se lanza excepcion para presentar el error de la conexion generado
                throw new COMException(e.Message);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + exR.Message);
            }

        }

        /// <summary>
        /// Logs in over the current channel and returns the server's result code, with its output
        /// in p_data_out and any error text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so InicializaServer replays this data even
                // if the login then fails.
                this.g_data_in = p_data_in;
                // Inside the try, so an input that is not an object array ends as a COMException
                // carrying the cast error.
                object[] arrdatain = (object[])p_data_in;
                object[] arrdataout;

                int result = com.ProgramLogin(arrdatain, out arrdataout, out p_txtError);
                p_data_out = arrdataout;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection and timeout failures are reported through the out values, with a 0
                // result and no exception. InicializaServer tells this case apart by the int 0 in
                // p_data_out.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException exT)
            {
                p_data_out = 0;
                p_txtError = exT.Message;
                return 0;
            }
            catch (Exception exR)
            {
                throw new COMException(exR.Message);
            }

        }

        /// <summary>
        /// Sends a request to the server's general entry point; communication errors and timeouts
        /// both give the inactivity notice, with no reconnect or retry.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrdatain;
            // DBNull becomes a one-element array holding an empty string; any other input has to
            // be an object array, cast here before the try.
            if (pDataIN is System.DBNull)
            {
                arrdatain = new object[1];
                arrdatain[0] = "";
            }
            else
            {
                arrdatain = (object[])pDataIN;
            }

            try
            {
                object[] arrdataout;

                int result = com.Generic(arrdatain, out arrdataout);
                pDataOUT = arrdataout;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                //se lanza excepcion para presentar el error de la conexion generado
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + exR.Message);
            }
        }

        /// <summary>
        /// Returns the server's clock; none of its error paths reconnects, and its messages put two
        /// spaces between the type name and the text.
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
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + "  " + exR.Message);
            }
        }

        /// <summary>
        /// Same error mapping as BuscarFechaServidor, for a call with no result.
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
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + "  " + exR.Message);
            }



        }

        /// <summary>
        /// The program array is cast inside the try, so input that is not an object array ends as a
        /// COMException naming the cast error.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] ArrayAsobjeto = (object[])pArrPrograma;
                object[] arrdataout;
                com.BuscarPathProgramaArreglo(ArrayAsobjeto, pStParams, pStTipUsua, pStCodUsua, out arrdataout);
                pDataOUT = arrdataout;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + "  " + exR.Message);
            }
        }

        /// <summary>
        /// Returns the server's result code; input is cast and errors are mapped as in
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] ArrayAsobjeto = (object[])pDataIN;
                return com.GenerarRMT(ArrayAsobjeto);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + "  " + exR.Message);
            }
        }

        /// <summary>
        /// Sends the array with no result; errors are mapped as in BuscarPathProgramaArreglo.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] ArrayAsobjeto = (object[])pDataIN;
                com.AsignaEmpresa(ArrayAsobjeto);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + "  " + exR.Message);
            }

        }

        /// <summary>
        /// Runs a statement and returns the server's result code, with any rows in pDataOUT and
        /// error text in pStError; a communication error reconnects and runs it once more.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] arrdataout;

            try
            {
                object[] arrdatain = (object[])pDataIN;
                int result = com.EjecutarSQL(arrdatain, out arrdataout, out pStError);
                pDataOUT = arrdataout;
                return result;
            }
            catch (FaultException e)
            {
                //se lanza excepcion para presentar el error de la conexion generado
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                //abrir canal
                this.InicializaServer();

                // The input is cast again because the first array variable belongs to the try
                // block.
                object[] arrdatain = (object[])pDataIN;
                int result = com.EjecutarSQL(arrdatain, out arrdataout, out pStError);
                pDataOUT = arrdataout;
                return result;
            }
            catch (TimeoutException exT)
            {
                //abrir canal
                this.InicializaServer();
                // The server may have run the statement before the timeout, so it is not sent again.
                throw new COMException(exT.GetType().FullName + "  " + exT.Message);
            }
            catch (Exception exR)
            {
                throw new COMException(exR.GetType().FullName + "  " + exR.Message);
            }
        }

        //Limpiar los objetos
        public void Dispose()
        {
            // Does nothing if Set_Appserver never ran; a faulted channel is aborted because Close
            // would throw on it.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

    }
}
