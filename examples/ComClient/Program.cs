using System;
using System.Text;
using AppServerBridge;

namespace ComClient {
    /// <summary>
    /// Does a COM caller's part: connect, log in, read the server date and one provider's records.
    /// Arguments: host port user password provider command-text.
    /// </summary>
    static class Program {
        static void Main(string[] args) {
            ComAppServer server = new ComAppServer();
            server.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);

            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = "";
            object data = server.AS_GetRecords(args[4], -1, out recsOut, 0, args[5], ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])data));

            server.Dispose();
        }
    }
}
