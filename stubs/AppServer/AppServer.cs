// Stand-in for the app server behind IKGnUsintWCF, which can't be had here. It keeps its data in one
// SQLite database in memory for the life of the process. Sign-in is not rebuilt: any user with a
// password is let in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KactusDiscovery;
using KGnUsintBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKGnUsintWCF
    {
        static SqliteConnection Db;

        /// <summary>
        /// Set by ProgramLogin and AsignaEmpresa for this session.
        /// </summary>
        string usuario;
        object empresa;

        /// <summary>
        /// AppServer.exe [port] [name]: serves net.tcp://localhost:{port}/{name} until killed.
        /// </summary>
        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8733") + "/" + (args.Length > 1 ? args[1] : "KGnUsintWCF");
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            Rows("CREATE TABLE SALIDAS (USUARIO, EMPRESA, PROGRAMA); CREATE TABLE PROGRAMAS (CODIGO, RUTA); CREATE TABLE RMT (EMPRESA, DATOS)", null, -1);
            ServiceHost host = new ServiceHost(typeof(AppServer));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKGnUsintWCF), new NetTcpBinding(SecurityMode.None), address));
            host.Open();
            Console.WriteLine("Servidor de aplicaciones escuchando en " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs sql with the values bound in order and returns its rows (each an object[]), at most
        /// count of them when count >= 0. A SQLite error becomes a fault with its message.
        /// </summary>
        static object[] Rows(string sql, object[] values, int count)
        {
            lock (Db)
            {
                try
                {
                    using (SqliteCommand command = new SqliteCommand(sql, Db))
                    {
                        foreach (object value in values ?? new object[0])
                            command.Parameters.Add(new SqliteParameter { Value = value });
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            List<object> rows = new List<object>();
                            while ((count < 0 || rows.Count < count) && reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                            }
                            return rows.ToArray();
                        }
                    }
                }
                catch (SqliteException e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        static string Name(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Rows of CommandText, or all rows of the provider's table when it is empty.
        /// </summary>
        static object[] Records(string ProviderName, string CommandText, object[] values, int count)
        {
            return Rows(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Name(ProviderName) : CommandText, values, count);
        }

        void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Debe iniciar sesión");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            List<object> errores = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Rows("INSERT INTO " + Name(ProviderName) + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row, -1);
                }
                catch (FaultException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            object[] rows = Records(ProviderName, CommandText, Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Records(ProviderName, (string)Data[0], Data.Skip(1).ToArray(), -1);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return ((object[])Rows("SELECT group_concat(name) FROM sqlite_master WHERE type = 'table'", null, 1)[0])[0];
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Array.ConvertAll(Rows("SELECT name FROM pragma_table_info(?)", new object[] { ProviderName }, -1), r => ((object[])r)[0]);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] columns = (object[])AS_GetParams(ProviderName, ref OwnerData);
            object[] rows = Rows("SELECT * FROM " + Name(ProviderName) + " WHERE " + Name((string)columns[0]) + " = ?", new object[] { Row }, 1);
            return rows.Length == 0 ? null : rows[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Rows(CommandText, Params is object[] ? (object[])Params : Params == null || Params is DBNull ? null : new object[] { Params }, -1);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = new object[0];
            pStError = string.IsNullOrEmpty(user) ? "Debe indicar el usuario" : string.IsNullOrEmpty(password) ? "Debe indicar la contraseña" : "";
            if (pStError != "")
                return 1;
            usuario = user;
            pDataOUT = new object[] { user, DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Rows("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { usuario, empresa, pStCodProg }, -1);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = Array.ConvertAll<object, object>(pArrPrograma, codigo =>
            {
                object[] rows = Rows("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", new object[] { codigo }, 1);
                return rows.Length == 0 ? "" : ((object[])rows[0])[0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
            });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            object[] rows = Rows("INSERT INTO RMT VALUES (?, ?); SELECT last_insert_rowid()", new object[] { empresa, string.Join("|", pDataIN) }, 1);
            return Convert.ToInt32(((object[])rows[0])[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = new object[0];
            try
            {
                pDataOUT = Rows((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (FaultException e)
            {
                pStError = e.Message;
                return 1;
            }
        }
    }
}
