// Stand-in for the back-end application server, a whole host program that is not rebuilt here.
// It hosts IKNmCarcoWCF at net.tcp://localhost:<port>/, prints one line per call served and
// answers from each call's own arguments; it keeps only the session's user and company.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmCarcoBD.ServiceReference;

namespace AppServer
{
    // Mono passes a FaultException's reason on to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmCarcoWCF
    {
        static Dictionary<string, string> users;
        static TextWriter log;
        string user;
        object company;
        readonly List<string> providers = new List<string>();

        // Usage: AppServer.exe <port> <user>=<password> ...
        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args.Skip(1), Console.Out);
            Console.WriteLine("AppServer listening on net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Hosts the service; each of userPairs is "user=password".</summary>
        public static ServiceHost Start(int port, IEnumerable<string> userPairs, TextWriter output)
        {
            users = userPairs.Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            log = TextWriter.Synchronized(output);
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmCarcoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            var items = value as object[];
            return items != null ? "{" + string.Join(",", items.Select(Show)) + "}" : value == null ? "null" : value.ToString();
        }

        void Served(string operation, params object[] args)
        {
            log.WriteLine(operation + " " + string.Join(" ", args.Select(Show)));
        }

        void Provider(string operation, string providerName, params object[] args)
        {
            Served(operation, new object[] { providerName }.Concat(args).ToArray());
            if (string.IsNullOrEmpty(providerName))
                throw new FaultException("Proveedor no indicado");
            if (!providers.Contains(providerName))
                providers.Add(providerName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Served("ProgramLogin", (object)pDataIN);
            string password;
            if (pDataIN != null && pDataIN.Length > 1
                && users.TryGetValue(Convert.ToString(pDataIN[0]), out password) && password == Convert.ToString(pDataIN[1]))
            {
                user = Convert.ToString(pDataIN[0]);
                pDataOUT = new object[] { user, DateTime.Now };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Served("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Served("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Served("ActualizarSalidas", user, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Served("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Served("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Served("AsignaEmpresa", (object)pDataIN);
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Served("EjecutarSQL", (object)pDataIN);
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], company };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return ProviderName + "|" + CommandText + "|" + string.Join(",", Params.Select(p => p == null ? "null" : p.GetType().Name + ":" + p));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider("AS_DataRequest", ProviderName, (object)Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Served("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }
    }
}
