/*
 * Each test gets a new instance under xUnit, so every test has its own port, host and KBiHincr.
 * Servidor keeps one static in-memory database for the whole process. Restarting the host with
 * Reiniciar therefore drops every server session but keeps every table. The dropped-session tests
 * depend on this: they check what KBiHincr retries after a restart and what it reports as an
 * error.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBiHincrBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server in-process on a free port and goes through
    /// KBiHincr as a COM client does: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class KBiHincrTests : IDisposable
    {
        /// <summary>
        /// Also makes names unique per test, as in the table "t" + port and the program code "P" +
        /// port.
        /// </summary>
        private readonly string puerto;
        private ServiceHost host;
        private readonly KBiHincr kbi = new KBiHincr();
        /// <summary>
        /// Shared out targets for the calls; owner is only passed by ref as OwnerData.
        /// </summary>
        private object datos;
        private string error;
        private object owner;

        public KBiHincrTests()
        {
            // Port 0 makes the OS choose a free loopback port. The listener is stopped at once so
            // that Servidor can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            // Abrir creates the database only on its first call in the process; later hosts reuse
            // it.
            host = AppServer.Servidor.Abrir(puerto);
            kbi.Set_Appserver("localhost", puerto);
        }

        public void Dispose()
        {
            // Abort tears the host and its open sessions down at once, without waiting for
            // clients.
            host.Abort();
        }

        private int Login(string clave = "clave")
        {
            // The server only requires both values to be non-empty strings, so Login("") returns 1
            // and "clave" returns 0.
            return kbi.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
        }

        private void Reiniciar()
        {
            host.Abort();
            // The new host has no logged-in sessions, so KBiHincr's current session is gone, while
            // the data stays.
            host = AppServer.Servidor.Abrir(puerto);
        }

        /// <summary>
        /// Mono's channel reports only the first call after a drop as a transport failure, so each
        /// case of a dropped session starts from a new channel.
        /// </summary>
        private void Caida()
        {
            // A fresh channel, then a login, then a restart, leaves KBiHincr holding a session
            // that no longer exists.
            kbi.Set_Appserver("localhost", puerto);
            Login();
            Reiniciar();
        }

        private object[] Sql(string sql, params object[] valores)
        {
            // The server binds the values after index 0 as @p0, @p1 and so on. For example,
            // Sql("SELECT @p0 + 1, @p1", 2, "x") sends {sql, 2, "x"} and gets back {"3\tx"}.
            object[] entrada = new object[valores.Length + 1];
            entrada[0] = sql;
            valores.CopyTo(entrada, 1);
            // A failing statement fails the test here. Rows come back as tab-joined strings; a
            // statement that returns no rows gives its affected-row count instead.
            Assert.Equal(0, kbi.EjecutarSQL(entrada, out datos, out error));
            return (object[])datos;
        }

        /// <summary>A table of its own for each test, since all share one database.</summary>
        private string Tabla()
        {
            // With port 40123 this gives t40123.
            string tabla = "t" + puerto;
            Sql("CREATE TABLE " + tabla + " (id INTEGER, nombre TEXT)");
            return tabla;
        }

        [Fact]
        public void Login_DevuelveElUsuarioOElError()
        {
            Assert.Equal(0, Login());
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Login(""));
            Assert.Contains("contraseña", error);
        }

        [Fact]
        public void LecturaPorProveedor()
        {
            Login();
            string tabla = Tabla();
            Sql("INSERT INTO " + tabla + " VALUES (1, 'Ana'), (2, 'Luis')");
            Assert.Contains(tabla, ((string)kbi.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("id\tnombre", kbi.AS_GetParams(tabla, ref owner));
            int recs;
            object parametros = DBNull.Value;
            // With Count 1 only the first row comes back. After the call, the DBNull parameter has
            // come back as an empty string.
            Assert.Equal("1\tAna", kbi.AS_GetRecords(tabla, 1, out recs, 0, null, ref parametros, ref owner));
            Assert.Equal(1, recs);
            Assert.Equal("", parametros);
            parametros = 2;
            // A single value passed as Params is bound as @p0.
            Assert.Equal("Luis", kbi.AS_GetRecords(tabla, -1, out recs, 0, "SELECT nombre FROM " + tabla + " WHERE id = @p0", ref parametros, ref owner));
            // The server keeps the rows whose first column, as text, equals Row.
            Assert.Equal("2\tLuis", kbi.AS_RowRequest(tabla, 2, 0, ref owner));
        }

        [Fact]
        public void EscrituraPorProveedor()
        {
            Login();
            string tabla = Tabla();
            int errores;
            // Each line of Delta is one row inserted into the table. Success is expected to arrive
            // as DBNull.Value.
            Assert.Equal(DBNull.Value, kbi.AS_ApplyUpdates(tabla, "1\tAna\n2\tLuis", -1, out errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = 1;
            kbi.AS_Execute(tabla, "DELETE FROM " + tabla + " WHERE id = @p0", ref parametros, ref owner);
            // Row 1 was deleted, so only Luis has id > 0. SQLite's count(*) is 64-bit, hence 1L.
            Assert.Equal(1L, kbi.AS_DataRequest(tabla, new object[] { "SELECT count(*) FROM " + tabla + " WHERE id > @p0", 0 }));
        }

        [Fact]
        public void Generic_DevuelveLaEntrada()
        {
            Login();
            // The server echoes the input and returns its length.
            Assert.Equal(2, kbi.Generic(new object[] { "a", 1 }, out datos));
            Assert.Equal(new object[] { "a", 1 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Login();
            // The server runs on the same machine, so its clock must be within a minute of the
            // local one.
            Assert.InRange(kbi.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalida()
        {
            Login();
            kbi.ActualizarSalidas("P" + puerto);
            // The salidas row records the logged-in user next to the program code.
            Assert.Equal(new object[] { "ana" }, Sql("SELECT usuario FROM salidas WHERE programa = @p0", "P" + puerto));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_LlevaLaEmpresa()
        {
            Login();
            kbi.AsignaEmpresa(new object[] { "E1" });
            kbi.BuscarPathProgramaArreglo(new object[] { "nomina" }, "-x", "A", "ana", out datos);
            // The company set for this session is prefixed to the program name, and ".exe" plus
            // the parameters is appended.
            Assert.Equal(new object[] { "E1/nomina.exe -x" }, datos);
        }

        [Fact]
        public void GenerarRMT_CuentaLosValores()
        {
            Login();
            Assert.Equal(3, kbi.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            Login();
            Assert.Equal(new object[] { "3\tx" }, Sql("SELECT @p0 + 1, @p1", 2, "x"));
            // The misspelled keyword makes EjecutarSQL return 1 with SQLite's own message, not
            // throw.
            Assert.Equal(1, kbi.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login();
            kbi.Dispose();
            // After Dispose, any call is expected to fail as a COMException that mentions
            // "disposed".
            Assert.Contains("disposed", Assert.Throws<COMException>(() => kbi.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void LlamadaSinLogin_LlevaElTextoDelServidor()
        {
            // The server faults any call made before ProgramLogin. Its message must reach the COM
            // caller intact.
            COMException ex = Assert.Throws<COMException>(() => kbi.GenerarRMT(new object[] { 1 }));
            Assert.Contains("ProgramLogin", ex.Message);
        }

        [Fact]
        public void SesionCaida_ReconectaYReintenta()
        {
            Login();
            string tabla = Tabla();
            Sql("INSERT INTO " + tabla + " VALUES (1, 'Ana')");
            Reiniciar();
            int recs;
            object parametros = DBNull.Value;
            // The session was dropped, yet the read is expected to succeed through a transparent
            // reconnect and retry. The row is still there because the database is static.
            Assert.Equal("1\tAna", kbi.AS_GetRecords(tabla, -1, out recs, 0, "", ref parametros, ref owner));
            Reiniciar();
            Assert.Equal(new object[] { "1\tAna" }, Sql("SELECT * FROM " + tabla));
        }

        [Fact]
        public void SesionCaida_SinReintento()
        {
            Login();
            string tabla = Tabla();
            Caida();
            // Unlike the reads above, Generic and BuscarFechaServidor are expected to fail after a
            // drop, with a message about inactivity.
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => kbi.Generic(new object[] { 1 }, out datos)).Message);
            Caida();
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => kbi.BuscarFechaServidor()).Message);
            Caida();
            object parametros = 1;
            Assert.Throws<COMException>(() => kbi.AS_Execute(tabla, "INSERT INTO " + tabla + " VALUES (@p0, 'Ana')", ref parametros, ref owner));
            Caida();
            // A login on a dropped channel is expected to return 1 with a message, not throw.
            Assert.Equal(1, Login());
            Assert.NotEmpty(error);
            kbi.Set_Appserver("localhost", puerto);
            Login();
            // The table is still empty, which shows that the failed AS_Execute insert was never
            // retried.
            Assert.Empty(Sql("SELECT * FROM " + tabla));
        }

        [Fact]
        public void SesionCaida_ReloginFallido_LlevaElTextoDelServidor()
        {
            Login();
            // KBiHincr now holds the empty password from the failed login. The automatic re-login
            // after the restart fails, and the server's password message is expected to come
            // through.
            Login("");
            Reiniciar();
            COMException ex = Assert.Throws<COMException>(() => kbi.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Contains("contraseña", ex.Message);
        }
    }
}
