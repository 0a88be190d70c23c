using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KGnUsintBD;
using Xunit;

namespace KGnUsintTests
{
    /// <summary>
    /// Each test that needs a server starts the stand-in app server as its own process on a free
    /// port and uses KGnUsint as a caller does.
    /// </summary>
    public class KGnUsintTests : IDisposable
    {
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        int puerto;
        Process servidor;
        KGnUsint cliente = new KGnUsint();

        void Iniciar()
        {
            // The port is chosen only on the first start, so a restart keeps the address the
            // client already holds. A listener on port 0 gets a free port, and it is stopped at
            // once so the server can bind that port.
            if (puerto == 0)
            {
                TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
                libre.Start();
                puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
                libre.Stop();
            }
            // AppServer.exe must sit beside the test assembly. CodeBase is a URI, so it is turned
            // into a local path first.
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(KGnUsintTests).Assembly.CodeBase).LocalPath), "AppServer.exe");
            servidor = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + puerto) { UseShellExecute = false, RedirectStandardOutput = true });
            // The server prints its line only after host.Open returns, so this read waits until
            // the endpoint accepts connections. A null line means the process ended first.
            Assert.NotNull(servidor.StandardOutput.ReadLine());
        }

        void Detener()
        {
            // Waiting for the exit frees the port before a following Iniciar starts a server on it
            // again.
            servidor.Kill();
            servidor.WaitForExit();
        }

        void Conectar()
        {
            Iniciar();
            Entrar(cliente);
        }

        void Entrar(KGnUsint cliente)
        {
            // Iniciar passes only the port, so the service name must match the server's default
            // name.
            cliente.Set_Appserver("localhost:" + puerto, "KGnUsintWCF");
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
        }

        /// <summary>
        /// The statement goes first and its values follow, the layout EjecutarSQL expects. A
        /// non-zero return fails the test instead of handing back the error.
        /// </summary>
        object[] Sql(string sql, params object[] valores)
        {
            object[] entrada = new object[valores.Length + 1];
            entrada[0] = sql;
            valores.CopyTo(entrada, 1);
            object filas;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(entrada, out filas, out error));
            return (object[])filas;
        }

        public void Dispose()
        {
            // servidor is null in tests that never start a server, and HasExited skips a server
            // the test already killed.
            if (servidor != null && !servidor.HasExited)
                Detener();
        }

        [Fact]
        public void CallBeforeSet_AppserverIsCOMException()
        {
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void LoginAcceptsAUserAndRefusesAnEmptyPassword()
        {
            Iniciar();
            cliente.Set_Appserver("localhost:" + puerto, "KGnUsintWCF");
            // Before login the server refuses the call with "Debe iniciar sesión", and that text
            // is expected as the COMException message.
            COMException antes = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("Debe iniciar sesión", antes.Message);

            object datos;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Debe indicar la contraseña", error);
            // Logging in on the same client shows that a refused login does not block a later one.
            Entrar(cliente);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerDate()
        {
            Conectar();
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQLRunsStatementsWithValuesAndReportsErrors()
        {
            Conectar();
            Sql("CREATE TABLE T (A, B)");
            Sql("INSERT INTO T VALUES (?, ?)", 7, "siete");
            object[] filas = Sql("SELECT A, B FROM T");
            Assert.Single(filas);
            // SQLite gives integers back as long, so 7 is compared as 7L.
            Assert.Equal(new object[] { 7L, "siete" }, (object[])filas[0]);

            object salida;
            string error;
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELEC 1" }, out salida, out error));
            // A SQL error comes back as return value 1 with SQLite's message in error, not as an
            // exception.
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_ExecuteAndAS_GetRecordsPassParamsAsTheServerExpects()
        {
            Conectar();
            object owner = null;
            object parametros = new object[] { 1, "uno" };
            // owner, which is null, serves as Params here, so the CREATE runs with no values.
            cliente.AS_Execute("T", "CREATE TABLE T (A, B)", ref owner, ref owner);
            cliente.AS_Execute("T", "INSERT INTO T VALUES (?, ?)", ref parametros, ref owner);
            parametros = new object[] { 2, "dos" };
            cliente.AS_Execute("T", "INSERT INTO T VALUES (?, ?)", ref parametros, ref owner);

            int cuantas;
            // A single non-array value is accepted as Params. The assertions below expect one
            // matching row and parametros left as "" after the call.
            parametros = 2;
            object[] filas = (object[])cliente.AS_GetRecords("T", -1, out cuantas, 0, "SELECT B FROM T WHERE A = ?", ref parametros, ref owner);
            Assert.Equal(1, cuantas);
            Assert.Equal("dos", ((object[])filas[0])[0]);
            Assert.Equal("", parametros);

            // With DBNull Params and a null CommandText, the provider's whole table is read, and
            // Count 1 keeps one of its two rows.
            parametros = DBNull.Value;
            filas = (object[])cliente.AS_GetRecords("T", 1, out cuantas, 0, null, ref parametros, ref owner);
            Assert.Equal(1, cuantas);
            Assert.Single(filas);
        }

        [Fact]
        public void AS_ApplyUpdatesAndProviderQueries()
        {
            Conectar();
            Sql("CREATE TABLE T (A, B)");
            object owner = null;
            int errores;
            // When no row fails, the server returns null, and the client is expected to hand that
            // back as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("T", new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            // The one-value row {3} cannot go into the two-column table, so ErrorCount is 1 with
            // one message. Row 4 is still inserted.
            object[] mensajes = (object[])cliente.AS_ApplyUpdates("T", new object[] { new object[] { 3 }, new object[] { 4, "cuatro" } }, 0, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Single(mensajes);

            // The three tables the server creates at start are listed, then T.
            Assert.Equal("SALIDAS,PROGRAMAS,RMT,T", cliente.AS_GetProviderNames());
            Assert.Equal(new object[] { "A", "B" }, (object[])cliente.AS_GetParams("T", ref owner));
            // The server matches Row against the first column, A.
            Assert.Equal(new object[] { 2L, "dos" }, (object[])cliente.AS_RowRequest("T", 2, 0, ref owner));
            Assert.Null(cliente.AS_RowRequest("T", 9, 0, ref owner));
            // DBNull Data reads the whole of T: rows with A = 1, 2 and 4, so three in all.
            Assert.Equal(3, ((object[])cliente.AS_DataRequest("T", DBNull.Value)).Length);
        }

        [Fact]
        public void GenericSendsDBNullAsAnEmptyString()
        {
            Conectar();
            object salida;
            // The server's Generic returns the length of what it received. A result of 1 with { ""
            // } shows that DBNull went out as a one-element array holding an empty string.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void CompanyCallsReachTheDatabase()
        {
            Conectar();
            // ActualizarSalidas and GenerarRMT both store the session's empresa, so AsignaEmpresa
            // must come first. "ana" in SALIDAS comes from the login.
            Sql("INSERT INTO PROGRAMAS VALUES ('NOM', 'nomina.exe')");
            cliente.AsignaEmpresa(new object[] { "E1" });
            cliente.ActualizarSalidas("NOM");
            Assert.Equal(new object[] { "ana", "E1", "NOM" }, (object[])Sql("SELECT * FROM SALIDAS")[0]);

            // GenerarRMT returns the rowid of the new RMT row, and DATOS holds the values joined
            // with "|": { "a", 2 } gives "a|2".
            int id = cliente.GenerarRMT(new object[] { "a", 2 });
            Assert.Equal(new object[] { "E1", "a|2" }, (object[])Sql("SELECT EMPRESA, DATOS FROM RMT WHERE rowid = ?", id)[0]);

            object rutas;
            cliente.BuscarPathProgramaArreglo(new object[] { "NOM", "OTRO" }, "/p", "A", "ana", out rutas);
            // A known code gets its RUTA plus a space and pStParams. An unknown code gets "".
            Assert.Equal(new object[] { "nomina.exe /p", "" }, (object[])rutas);
        }

        [Fact]
        public void ABrokenChannelIsRebuiltWhereTheCallRetries()
        {
            Conectar();
            KGnUsint otro = new KGnUsint();
            Entrar(otro);

            // The restarted server holds no session, so this call succeeds only if the client
            // rebuilds its channel and signs in again before retrying.
            Detener();
            Iniciar();
            object owner = null, parametros = DBNull.Value;
            int cuantas;
            cliente.AS_GetRecords("SALIDAS", -1, out cuantas, 0, "", ref parametros, ref owner);
            Assert.Equal(0, cuantas);

            Detener();
            Iniciar();
            Assert.Equal(new object[] { 1L }, (object[])Sql("SELECT 1")[0]);

            Detener();
            // With the server down, Generic gives up with a COMException. Its message begins with
            // an exception type name and ends with the inactivity text.
            COMException generic = Assert.Throws<COMException>(() => { object salida; cliente.Generic(new object[] { 1 }, out salida); });
            Assert.StartsWith("System.", generic.Message);
            Assert.EndsWith(Inactividad, generic.Message);
            object datos;
            string error;
            // A login with the server down still returns 0, but datos is 0 and error is not empty,
            // so a caller has to check error as well.
            Assert.Equal(0, otro.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Conectar();
            cliente.Dispose();
            // After Dispose the channel is closed, so any later call throws COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
