/*
 * Runs ComAppServer against an AppServerService host in the same process, so each test checks what
 * crosses the channel by reading it back from the server's echo. xUnit builds a new instance of
 * this class for each test, so every test gets its own host, port and ComAppServer, and Dispose
 * aborts that host afterwards. Most tests call Login first, because the service faults any session
 * without a user. RestartHost replaces the host on the same port, which drops the session and lets
 * the later tests check how the bridge reconnects.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using Xunit;

namespace AppServerBridge.Tests {
    /// <summary>
    /// Each test opens the stand-in server on its own loopback port and connects a ComAppServer to it.
    /// </summary>
    public class ComAppServerTests : IDisposable {

        /// <summary>
        /// Kept after the constructor so RestartHost can reopen the host at the same address that
        /// Set_Appserver already gave the bridge.
        /// </summary>
        readonly int port;
        ServiceHost host;
        readonly ComAppServer server = new ComAppServer();

        public ComAppServerTests() {
            // Port 0 makes the OS choose a free loopback port. The listener is stopped at once so
            // that AppServerService.Open can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServerService.Open(port);
            server.Set_Appserver("127.0.0.1", port.ToString());
        }

        public void Dispose() {
            // Abort ends the host and its sessions at once, without waiting for open channels to
            // close.
            host.Abort();
        }

        int Login(string password, out object dataOut, out string error) {
            // The user is always "ana", and the service echoes it back in pDataOUT and later in
            // each OwnerData.
            return server.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        void Login() {
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
        }

        /// <summary>Drops every session, as a server restart or an inactivity timeout does.</summary>
        void RestartHost() {
            // A new host creates new per-session service objects whose user and company are null,
            // so the bridge's existing session no longer answers.
            host.Abort();
            host = AppServerService.Open(port);
        }

        object GetRecords() {
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = "";
            return server.AS_GetRecords("dspClientes", -1, out recsOut, 0, "", ref parameters, ref ownerData);
        }

        static string Text(object packet) {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        // The jobs

        [Fact]
        public void ProgramLogin_AnswersUserOrServerError() {
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);

            // An empty password takes the service's refusal branch, which returns 1 with its error
            // text.
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAsArray() {
            Login();
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = "x";
            object data = server.AS_GetRecords("dspClientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            // DBNull Params reaches the server as a one-element array with an empty element, which
            // gives RecsOut 1. A null CommandText also renders as empty, so the fields are -1, 0,
            // "", "" and then the OwnerData "x".
            Assert.Equal("AS_GetRecords|dspClientes|-1|0|||x", Text(data));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            Assert.Equal("ana", ownerData);

            parameters = new object[] { "a", 2 };
            // ownerData now holds "ana" from the first call, so the packet ends in "ana", and the
            // two flattened Params give RecsOut 2.
            data = server.AS_GetRecords("dspClientes", 10, out recsOut, 0, "select", ref parameters, ref ownerData);
            Assert.Equal("AS_GetRecords|dspClientes|10|0|select|a|2|ana", Text(data));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AS_GetParams_RowRequest_GetProviderNames() {
            Login();
            object ownerData = "x";
            Assert.Equal("AS_GetParams|dspA|x", Text(server.AS_GetParams("dspA", ref ownerData)));
            Assert.Equal("ana", ownerData);
            // Row 7 and RequestType 2 are echoed, followed by the "ana" that AS_GetParams put into
            // ownerData.
            Assert.Equal("AS_RowRequest|dspB|7|2|ana", Text(server.AS_RowRequest("dspB", 7, 2, ref ownerData)));

            string[] names = ((string)server.AS_GetProviderNames()).Split(',');
            // ProviderNames is static and shared by every host and test in the process, so other
            // tests' names can appear too. That is why the test checks containment rather than the
            // whole list.
            Assert.Contains("dspA", names);
            Assert.Contains("dspB", names);
        }

        [Fact]
        public void AS_ApplyUpdates_NullResultBecomesDBNull() {
            Login();
            int errorCount;
            object ownerData = "x";
            // The service returns null here, and the bridge hands the caller DBNull.Value instead.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("dspClientes", "delta", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("ana", ownerData);
        }

        [Fact]
        public void AS_Execute_ReturnsParams() {
            Login();
            object parameters = 5;
            object ownerData = "x";
            server.AS_Execute("dspClientes", "delete", ref parameters, ref ownerData);
            // The service puts its packet into Params, so the ref argument itself carries the
            // result back.
            Assert.Equal("AS_Execute|dspClientes|delete|5|x", Text(parameters));
            Assert.Equal("ana", ownerData);
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsEmptyString() {
            Login();
            // The trailing '|' shows that DBNull was sent as one empty element. An empty array
            // would leave no separator after the provider name.
            Assert.Equal("AS_DataRequest|dspClientes|", Text(server.AS_DataRequest("dspClientes", DBNull.Value)));
            Assert.Equal("AS_DataRequest|dspClientes|a|b", Text(server.AS_DataRequest("dspClientes", new object[] { "a", "b" })));
        }

        [Fact]
        public void Generic_SendsDBNullAsEmptyString() {
            Login();
            object dataOut;
            // The service echoes pDataIN and returns its length, so DBNull arrives as a
            // one-element array holding "".
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Equal(2, server.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate() {
            // No login is needed, because this service method checks no session. The one-minute
            // window allows for the time taken by the call.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_IsSeenByEjecutarSQL() {
            Login();
            server.AsignaEmpresa(new object[] { "E01" });
            object dataOut;
            string error;
            // The company set by AsignaEmpresa stays in the session and is placed ahead of the
            // input, so the service returns 1, the input's length.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "E01", "select 1" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ActualizarSalidas_ReachesServer() {
            // Before login the server refuses the call with a fault, which arrives as COMException.
            COMException ex = Assert.Throws<COMException>(() => server.ActualizarSalidas("PRG01"));
            // The fault's own text becomes the exception message unchanged.
            Assert.Equal("Sesión no iniciada", ex.Message);
            Login();
            server.ActualizarSalidas("PRG01");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_SendsArrayAndStrings() {
            Login();
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "params", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "P1", "P2", "params", "A", "ana" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerResult() {
            Login();
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void Dispose_ClosesChannel() {
            Login();
            server.Dispose();
            // After Dispose the call fails as COMException and does not reach the server.
            Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "a" }));
        }

        [Fact]
        public void Set_Appserver_AgainReleasesPreviousChannel() {
            // Reads the private field com by reflection to keep the channel that the second
            // Set_Appserver replaces.
            ICommunicationObject previous = (ICommunicationObject)typeof(ComAppServer)
                .GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            server.Set_Appserver("127.0.0.1", port.ToString());
            // The replaced channel must be closed, and the new one must still allow a login.
            Assert.Equal(CommunicationState.Closed, previous.State);
            Login();
        }

        // The error paths

        [Fact]
        public void ServiceFault_ReachesCallerAsCOMException() {
            // No login has been made, so the session fault surfaces as COMException with the
            // service's text.
            COMException ex = Assert.Throws<COMException>(() => GetRecords());
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void DroppedSession_RetriedCallsReconnectAndReplayLogin() {
            Login();
            RestartHost();
            // A reply without a fault shows that the bridge opened a new channel and logged in
            // again with "ana", because a new session without a user would fault. The packet ends
            // with the empty OwnerData that was sent.
            Assert.Equal("AS_GetRecords|dspClientes|-1|0|||", Text(GetRecords()));

            RestartHost();
            object dataOut;
            string error;
            Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            // Only index 1 is checked, since index 0 holds the new session's company.
            Assert.Equal("select 1", ((object[])dataOut)[1]);
        }

        [Fact]
        public void DroppedSession_AS_ExecuteIsNotRetried() {
            Login();
            RestartHost();
            object parameters = "";
            object ownerData = "";
            // After the drop, AS_Execute fails, unlike AS_GetRecords and EjecutarSQL, which
            // recover.
            Assert.Throws<COMException>(() => server.AS_Execute("dspClientes", "delete", ref parameters, ref ownerData));
        }

        [Fact]
        public void DroppedSession_GenericThrowsInactivityMessage() {
            Login();
            RestartHost();
            object dataOut;
            COMException ex = Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out dataOut));
            // Generic reports the dropped session with the inactivity text and does not recover.
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void DroppedSession_RefusedReplayThrowsServerText() {
            Login();
            object dataOut;
            string error;
            // The last login attempt used an empty password and was refused. After the restart,
            // the replay sends those same credentials and receives the service's refusal text.
            Assert.Equal(1, Login("", out dataOut, out error));
            RestartHost();
            COMException ex = Assert.Throws<COMException>(() => GetRecords());
            Assert.Equal("Usuario o clave no válidos", ex.Message);
        }

        [Fact]
        public void DroppedSession_ProgramLoginReturnsErrorText() {
            Login();
            RestartHost();
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
            // After a drop, ProgramLogin still returns 0, but dataOut is the integer 0 and error
            // carries text.
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void AS_DataRequest_NonArrayThrowsInvalidCast() {
            // Nothing logs in here, and a call that reached the server would fault as
            // COMException. InvalidCastException therefore shows that a non-array Data is rejected
            // before any call is made.
            Assert.Throws<InvalidCastException>(() => server.AS_DataRequest("dspClientes", 5));
        }
    }
}
