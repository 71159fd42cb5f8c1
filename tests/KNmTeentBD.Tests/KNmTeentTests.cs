/*
 * Starts the DataBridgeService from KactusServer on a free loopback port and drives it through
 * KNmTeent clients, checking each call's result against what the server keeps in its in-memory
 * SQLite database. The Servidor fixture is built once for the class and shared by every test, so
 * rows written by one test stay visible to the next. Most tests log in first through Ingresar,
 * because the server faults on any call made before ProgramLogin. Other tests restart or abort a
 * private host to check how the client handles a lost session and server faults.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml.Linq;
using KactusServer;
using KNmTeentBD;
using Xunit;

namespace KNmTeentBD.Tests
{
    public class Servidor : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the port is chosen before the host
        /// is started on it.
        /// </summary>
        public readonly int Puerto = PuertoLibre();
        public ServiceHost Host;

        public Servidor()
        {
            Host = DataBridgeService.Iniciar(Puerto);
        }

        static int PuertoLibre()
        {
            // Port 0 makes the system pick a free port; the listener is stopped again so the host
            // can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return puerto;
        }

        public void Dispose()
        {
            // Abort ends the host at once, without waiting for open sessions to close.
            Host.Abort();
        }
    }

    // Los casos comparten una base en memoria: van en una sola clase para correr uno tras otro.
    public class KNmTeentTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public KNmTeentTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Only sets the server address and does not log in, so server calls other than
        /// ProgramLogin fault.
        /// </summary>
        KNmTeent Conectar(int puerto)
        {
            KNmTeent kactus = new KNmTeent();
            kactus.Set_Appserver("localhost", puerto.ToString());
            return kactus;
        }

        KNmTeent Ingresar(int puerto)
        {
            KNmTeent kactus = Conectar(puerto);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out object sesion, out string error));
            return kactus;
        }

        /// <summary>
        /// The server names its tables "Fila", so DataTable.WriteXml writes one "Fila" element per
        /// row; a row that lacks the column gives null.
        /// </summary>
        static string[] Columna(object xml, string nombre)
        {
            return XDocument.Parse((string)xml).Root.Elements("Fila").Select(f => (string)f.Element(nombre)).ToArray();
        }

        static string[] Sql(KNmTeent kactus, string nombre, params object[] datos)
        {
            Assert.Equal(0, kactus.EjecutarSQL(datos, out object filas, out string error));
            return Columna(((object[])filas)[0], nombre);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            KNmTeent kactus = Ingresar(servidor.Puerto);
            kactus.Dispose();
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLogin_acepta_y_rechaza_usuario_vacio()
        {
            KNmTeent kactus = Conectar(servidor.Puerto);
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "", "clave" }, out object sesion, out string error));
            Assert.Equal("Usuario y clave son obligatorios", error);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out sesion, out error));
            Assert.Equal(new object[] { "ana" }, (object[])sesion);
        }

        [Fact]
        public void BuscarFechaServidor_da_la_hora_del_servidor()
        {
            Assert.InRange(Ingresar(servidor.Puerto).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_devuelve_usuario_empresa_y_datos()
        {
            KNmTeent kactus = Ingresar(servidor.Puerto);
            Assert.Equal(0, kactus.Generic(new object[] { "x", 7 }, out object salida));
            // No company has been assigned yet, so the second item is null; the inputs follow the
            // user name and the company.
            Assert.Equal(new object[] { "ana", null, "x", 7 }, (object[])salida);
            kactus.AsignaEmpresa(new object[] { "E01" });
            kactus.Generic(new object[] { "x" }, out salida);
            Assert.Equal(new object[] { "ana", "E01", "x" }, (object[])salida);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_la_ruta_o_vacio()
        {
            KNmTeent kactus = Ingresar(servidor.Puerto);
            // The insert returns no rows, so the column read from its result is empty and is
            // ignored.
            Sql(kactus, "RUTA", "insert into PROGRAMAS values(@p0, @p1)", "NM001", "/kactus/nm001");
            kactus.BuscarPathProgramaArreglo(new object[] { "NM001", "NO" }, "", "", "ana", out object rutas);
            // "NO" has no row in PROGRAMAS, so the server answers "" for it.
            Assert.Equal(new object[] { "/kactus/nm001", "" }, (object[])rutas);
        }

        [Fact]
        public void ActualizarSalidas_registra_la_salida()
        {
            KNmTeent kactus = Ingresar(servidor.Puerto);
            kactus.ActualizarSalidas("NM002");
            Assert.Equal(new[] { "ana" }, Sql(kactus, "USUARIO", "select USUARIO from SALIDAS where PROGRAMA = @p0", "NM002"));
        }

        [Fact]
        public void GenerarRMT_da_numeros_consecutivos()
        {
            KNmTeent kactus = Ingresar(servidor.Puerto);
            int primero = kactus.GenerarRMT(new object[] { "a", 1 });
            // RMT.ID is an integer primary key and nothing else inserts into RMT in between, so
            // the ids are consecutive.
            Assert.Equal(primero + 1, kactus.GenerarRMT(new object[] { "b" }));
            // The server stores the inputs joined with commas, so { "a", 1 } is stored as "a,1".
            Assert.Equal(new[] { "a,1" }, Sql(kactus, "DATOS", "select DATOS from RMT where ID = @p0", primero));
        }

        [Fact]
        public void EjecutarSQL_da_filas_o_el_error()
        {
            KNmTeent kactus = Ingresar(servidor.Puerto);
            Assert.Equal(new[] { "42" }, Sql(kactus, "N", "select @p0 + 1 as N", 41));
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "selec 1" }, out object filas, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Midas_IAppServer_llega_al_servidor()
        {
            // KNmTeent is expected to implement the Midas interface, so the AS_ calls go straight
            // to the server.
            Midas.IAppServer kactus = Ingresar(servidor.Puerto);
            object owner = null;
            object parametros = null;
            kactus.AS_Execute("", "create table MIDAS(CODIGO primary key, NOMBRE)", ref parametros, ref owner);
            parametros = "uno";
            kactus.AS_Execute("MIDAS", "insert into MIDAS values('A', @p0)", ref parametros, ref owner);
            // The server runs the insert with "uno" as @p0 and writes the count of changed rows
            // back into Params.
            Assert.Equal(1, parametros);
            Assert.Contains("MIDAS", ((string)kactus.AS_GetProviderNames()).Split(','));
            Assert.Equal("CODIGO,NOMBRE", kactus.AS_GetParams("MIDAS", ref owner));

            // The second row repeats key A, which is already stored, and has no NOMBRE value.
            string delta = "<DocumentElement><Fila><CODIGO>B</CODIGO><NOMBRE>dos</NOMBRE></Fila><Fila><CODIGO>A</CODIGO></Fila>"
                + "<Fila><CODIGO>C</CODIGO><NOMBRE>tres</NOMBRE></Fila></DocumentElement>";
            // MaxErrors -1 means no limit, so B and C are inserted and only the duplicate A counts
            // as an error; the server returns null, and the test expects it to arrive as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("MIDAS", delta, -1, out int errores, ref owner));
            Assert.Equal(1, errores);

            parametros = DBNull.Value;
            // Count -1 keeps every row, and a null CommandText is expected to read the whole
            // table; rows come back in insert order: A, B, C.
            object filas = kactus.AS_GetRecords("MIDAS", -1, out int cuantas, 0, null, ref parametros, ref owner);
            Assert.Equal(new[] { "uno", "dos", "tres" }, Columna(filas, "NOMBRE"));
            Assert.Equal(3, cuantas);
            // Count 2 makes the server drop rows from the end until two remain.
            kactus.AS_GetRecords("MIDAS", 2, out cuantas, 0, "", ref parametros, ref owner);
            Assert.Equal(2, cuantas);
            parametros = "C";
            filas = kactus.AS_GetRecords("MIDAS", -1, out cuantas, 0, "select NOMBRE from MIDAS where CODIGO = @p0", ref parametros, ref owner);
            Assert.Equal(new[] { "tres" }, Columna(filas, "NOMBRE"));

            Assert.Equal(new[] { "dos" }, Columna(kactus.AS_RowRequest("MIDAS", "B", 0, ref owner), "NOMBRE"));
            Assert.Equal(new[] { "uno" }, Columna(kactus.AS_DataRequest("MIDAS", new object[] { "A" }), "NOMBRE"));
        }

        [Fact]
        public void Reconecta_e_ingresa_de_nuevo_tras_perder_la_sesion()
        {
            // Uses its own host, so aborting it leaves the shared fixture running.
            using (Servidor propio = new Servidor())
            {
                KNmTeent kactus = Ingresar(propio.Puerto);
                propio.Host.Abort();
                // The new host reuses the port and the static database, but it has no session for
                // this client.
                propio.Host = DataBridgeService.Iniciar(propio.Puerto);
                // The call succeeds only if the client reconnects and logs in again on its own.
                Assert.Equal(new[] { "1" }, Sql(kactus, "N", "select 1 as N"));

                propio.Host.Abort();
                propio.Host = DataBridgeService.Iniciar(propio.Puerto);
                object parametros = DBNull.Value;
                object owner = null;
                // Count 0 removes every row, so the count is 0 even if RMT has rows.
                kactus.AS_GetRecords("RMT", 0, out int cuantas, 0, "", ref parametros, ref owner);
                Assert.Equal(0, cuantas);

                propio.Host.Abort();
                // With no host at all, login is expected to fail with return code 1 and a message,
                // not with an exception.
                Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "clave" }, out object sesion, out string error));
                Assert.NotEmpty(error);
            }
        }

        [Fact]
        public void Llamada_sin_ingresar_llega_como_COMException()
        {
            KNmTeent kactus = Conectar(servidor.Puerto);
            // The server's "Debe ingresar al programa" fault is expected to reach the caller as a
            // COMException with the same message.
            COMException e = Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "select 1" }, out object filas, out string error));
            Assert.Equal("Debe ingresar al programa", e.Message);
        }
    }
}
