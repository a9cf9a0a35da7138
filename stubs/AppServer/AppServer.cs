// Stand-in for the application server that KBiHincr talks to, which can't be had here. It keeps
// its data in one in-memory SQLite database shared by all sessions; rows travel as text, one
// string of tab-separated values a row.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiHincrBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKBiHincrWCF
    {
        private static SqliteConnection db;
        private string usuario;
        private string empresa;

        static void Main(string[] args)
        {
            string puerto = args.Length > 0 ? args[0] : "8523";
            Abrir(puerto);
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://localhost:" + puerto + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(string puerto)
        {
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Filas("CREATE TABLE salidas (usuario, programa, fecha)", new object[0]);
            }
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKBiHincrWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
            host.Open();
            return host;
        }

        /// <summary>
        /// Runs sql with valores bound as @p0, @p1, ... and returns its rows; afectadas is the
        /// number of rows changed by a statement that returns none, else -1.
        /// </summary>
        private static List<object[]> Consultar(string sql, IEnumerable<object> valores, out int afectadas)
        {
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    int i = 0;
                    foreach (object valor in valores)
                        cmd.Parameters.AddWithValue("@p" + i++, valor);
                    List<object[]> filas = new List<object[]>();
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object[] fila = new object[reader.FieldCount];
                            reader.GetValues(fila);
                            filas.Add(fila);
                        }
                        afectadas = reader.FieldCount == 0 ? reader.RecordsAffected : -1;
                    }
                    return filas;
                }
            }
        }

        private static List<string> Filas(string sql, IEnumerable<object> valores)
        {
            int afectadas;
            return Consultar(sql, valores, out afectadas).Select(f => string.Join("\t", f)).ToList();
        }

        private void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("La sesión no ha iniciado, ingrese primero con ProgramLogin");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            List<string> errores = new List<string>();
            foreach (string fila in ((string)Delta).Split('\n'))
            {
                string[] valores = fila.Split('\t');
                try
                {
                    Filas("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", valores.Select((v, i) => "@p" + i)) + ")", valores);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            List<string> filas = Filas(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count != -1)
                filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            int afectadas;
            List<object[]> filas = Consultar((string)Data[0], Data.Skip(1), out afectadas);
            return filas.Count == 0 ? null : filas[0][0];
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return string.Join("\n", Filas("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return string.Join("\t", Filas("SELECT name FROM pragma_table_info(@p0)", new object[] { ProviderName }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return string.Join("\n", Filas("SELECT * FROM " + ProviderName, new object[0]).Where(f => f.Split('\t')[0] == Row.ToString()));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Filas(CommandText, new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario y contraseña son obligatorios";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Filas("INSERT INTO salidas VALUES (@p0, @p1, @p2)", new object[] { usuario, pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)(empresa + "/" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = pDataIN[0].ToString();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = null;
            pStError = "";
            try
            {
                int afectadas;
                List<object[]> filas = Consultar((string)pDataIN[0], pDataIN.Skip(1), out afectadas);
                pDataOUT = afectadas < 0 ? filas.Select(f => (object)string.Join("\t", f)).ToArray() : new object[] { afectadas };
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
