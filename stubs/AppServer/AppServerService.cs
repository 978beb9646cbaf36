// Stand-in for the outside application server behind ServiceReference.IAppServerService, which
// can't be had here. It answers each call from what it received, so that a caller sees what
// crossed; it keeps per session only the logged-in user and the company.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AppServerBridge.ServiceReference;

namespace AppServer {
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService {

        static readonly SortedSet<string> ProviderNames = new SortedSet<string>();
        string user;
        string company;

        static void Main(string[] args) {
            Open(int.Parse(args[0]));
            Console.WriteLine("AppServer stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the host at net.tcp://127.0.0.1:{port}/KBiPaEnDWCF.</summary>
        public static ServiceHost Open(int port) {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/KBiPaEnDWCF");
            host.Open();
            return host;
        }

        /// <summary>Prints the call with the user and refuses it on a session that is not logged in.</summary>
        void Call(string line, string providerName = null) {
            Console.WriteLine(line + " user=" + user + (providerName == null ? "" : " provider=" + providerName));
            if (user == null) {
                throw new FaultException("Sesión no iniciada");
            }
            if (providerName != null) {
                lock (ProviderNames) {
                    ProviderNames.Add(providerName);
                }
            }
        }

        /// <summary>The data packet stand-in: the name and the arguments joined with '|', arrays flattened.</summary>
        static byte[] Packet(string name, params object[] args) {
            IEnumerable<object> values = args.SelectMany(a => a is object[] ? (object[])a : new[] { a });
            return Encoding.UTF8.GetBytes(name + "|" + string.Join("|", values));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            Call("AS_ApplyUpdates", ProviderName);
            ErrorCount = 0;
            OwnerData = user;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            Call("AS_GetRecords", ProviderName);
            RecsOut = Params.Length;
            byte[] packet = Packet("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            OwnerData = user;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            Call("AS_DataRequest", ProviderName);
            return Packet("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames() {
            Call("AS_GetProviderNames");
            lock (ProviderNames) {
                return string.Join(",", ProviderNames);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            Call("AS_GetParams", ProviderName);
            byte[] packet = Packet("AS_GetParams", ProviderName, OwnerData);
            OwnerData = user;
            return packet;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            Call("AS_RowRequest", ProviderName);
            byte[] packet = Packet("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            OwnerData = user;
            return packet;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            Call("AS_Execute", ProviderName);
            Params = Packet("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = user;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Console.WriteLine("ProgramLogin user=" + pDataIN[0]);
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1]))) {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            Call("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() {
            Console.WriteLine("BuscarFechaServidor user=" + user);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            Call("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            Call("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) {
            Call("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            Call("AsignaEmpresa");
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Call("EjecutarSQL");
            pDataOUT = new object[] { company }.Concat(pDataIN).ToArray();
            pStError = "";
            return pDataIN.Length;
        }
    }
}
