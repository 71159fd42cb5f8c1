// Stand-in for the Kactus application server, which can't be had: it hosts
// ServiceReference.IDataBridgeService over net.tcp and computes each answer from what it is
// sent, keeping its data in one in-memory SQLite database shared by all sessions.
// Start: mono KactusServer.exe [port]   (8090 when none is given)
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmTeentBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class DataBridgeService : IDataBridgeService
    {
        static readonly SqliteConnection db = AbrirBase();
        string usuario;
        string empresa;

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            Iniciar(puerto);
            Console.WriteLine("net.tcp://localhost:" + puerto + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(DataBridgeService));
            host.AddServiceEndpoint(typeof(IDataBridgeService), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + puerto + "/");
            host.Open();
            return host;
        }

        static SqliteConnection AbrirBase()
        {
            SqliteConnection c = new SqliteConnection("Data Source=:memory:");
            c.Open();
            using (SqliteCommand cmd = new SqliteCommand("create table PROGRAMAS(CODIGO, RUTA); create table SALIDAS(USUARIO, PROGRAMA, FECHA);"
                + " create table RMT(ID integer primary key, USUARIO, EMPRESA, DATOS)", c))
                cmd.ExecuteNonQuery();
            return c;
        }

        static SqliteCommand Comando(string sql, object[] args, int desde)
        {
            SqliteCommand cmd = new SqliteCommand(sql, db);
            for (int i = desde; args != null && i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + (i - desde), args[i] ?? DBNull.Value);
            return cmd;
        }

        static DataTable Consultar(string sql, object[] args, int desde = 0)
        {
            lock (db)
                using (SqliteCommand cmd = Comando(sql, args, desde))
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    DataTable t = new DataTable("Fila");
                    t.Load(r);
                    return t;
                }
        }

        static int Ejecutar(string sql, params object[] args)
        {
            lock (db)
                using (SqliteCommand cmd = Comando(sql, args, 0))
                    return cmd.ExecuteNonQuery();
        }

        static string Xml(DataTable t)
        {
            StringWriter w = new StringWriter();
            t.WriteXml(w);
            return w.ToString();
        }

        // Las filas del proveedor cuya primera columna es igual a valor
        static string Filas(string proveedor, object valor)
        {
            DataTable t = Consultar("select * from " + proveedor, null);
            foreach (DataRow r in t.Select())
                if (Convert.ToString(r[0]) != Convert.ToString(valor))
                    t.Rows.Remove(r);
            return Xml(t);
        }

        void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Debe ingresar al programa");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Ejecutar("insert into SALIDAS(USUARIO, PROGRAMA, FECHA) values(@p0, @p1, @p2)", usuario, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(codigo => Consultar("select RUTA from PROGRAMAS where CODIGO = @p0", new[] { codigo }).Rows
                .Cast<DataRow>().Select(r => (object)Convert.ToString(r[0])).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return Convert.ToInt32(Consultar("insert into RMT(USUARIO, EMPRESA, DATOS) values(@p0, @p1, @p2); select last_insert_rowid()",
                new object[] { usuario, empresa, string.Join(",", pDataIN) }).Rows[0][0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = new object[] { Xml(Consultar((string)pDataIN[0], pDataIN, 1)) };
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Consultar("select name from sqlite_master where type = 'table'", null).Rows.Cast<DataRow>().Select(r => r[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return string.Join(",", Consultar("select * from " + ProviderName + " limit 0", null).Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            DataTable t = Consultar(CommandText == "" ? "select * from " + ProviderName : CommandText, Params);
            while (Count >= 0 && t.Rows.Count > Count)
                t.Rows.RemoveAt(t.Rows.Count - 1);
            RecsOut = t.Rows.Count;
            return Xml(t);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Filas(ProviderName, Row);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Filas(ProviderName, Data[0]);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            DataSet d = new DataSet();
            d.ReadXml(new StringReader((string)Delta));
            DataTable t = d.Tables[0];
            string[] columnas = t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string sql = "insert into " + ProviderName + "(" + string.Join(", ", columnas) + ") values("
                + string.Join(", ", columnas.Select((c, i) => "@p" + i)) + ")";
            ErrorCount = 0;
            foreach (DataRow r in t.Rows)
            {
                if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                    break;
                try
                {
                    Ejecutar(sql, r.ItemArray);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Params = Ejecutar(CommandText, Params);
        }
    }
}
