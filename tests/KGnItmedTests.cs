using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KGnItmedBD.Tests
{
    public class KGnItmedTests : IClassFixture<ServidorFixture>
    {
        /// <summary>
        /// Text expected in the errors of calls that do not reconnect after the server restarts.
        /// </summary>
        private const string Relogin = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly ServidorFixture servidor;

        public KGnItmedTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        private KGnItmed Conectar()
        {
            var cliente = new KGnItmed();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            // Every server call except ProgramLogin and BuscarFechaServidor goes through Sesion,
            // which faults until this session has logged in, so each client logs in first.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out string error));
            Assert.Equal("", error);
            return cliente;
        }

        /// <summary>Creates the table with the rows (1, 'uno') and (2, 'dos').</summary>
        private static void CrearTabla(KGnItmed cliente, string tabla)
        {
            // All sessions share the server's one in-memory database, so each test passes its own
            // table name; creating the same table twice fails.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "CREATE TABLE " + tabla + " (codigo INTEGER, nombre TEXT)" }, out _, out _));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "INSERT INTO " + tabla + " VALUES (?, ?), (?, ?)", 1, "uno", 2, "dos" }, out _, out _));
        }

        [Fact]
        public void Set_AppserverAbreElCanal()
        {
            var cliente = new KGnItmed();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            cliente.Set_Appserver("localhost", servidor.Puerto);
            cliente.BuscarFechaServidor();
        }

        [Fact]
        public void ProgramLoginDevuelveLaSesionORechaza()
        {
            var cliente = new KGnItmed();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out _, out string error));
            Assert.Equal("Usuario o clave vacios", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            // The second value is the session id, which is expected in urn:uuid: form.
            Assert.StartsWith("urn:uuid:", (string)((object[])datos)[1]);
        }

        [Fact]
        public void Generic()
        {
            Assert.Equal(2, Conectar().Generic(new object[] { 1, "a" }, out object salida));
            Assert.Equal(new object[] { 1, "a" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            Conectar().ActualizarSalidas("PROG7");
            // The server logs each operation followed by the session's user and company, so the
            // line shows which login made the call.
            Assert.True(servidor.Registro("ActualizarSalidas PROG7 usuario=ana"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Conectar().BuscarPathProgramaArreglo(new object[] { "NM1", "NM2" }, "", "", "", out object salida);
            Assert.EndsWith("/NM1.exe", (string)((object[])salida)[0]);
            Assert.EndsWith("/NM2.exe", (string)((object[])salida)[1]);
        }

        [Fact]
        public void GenerarRMT()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            Conectar().AsignaEmpresa(new object[] { "EMP9" });
            Assert.True(servidor.Registro("AsignaEmpresa EMP9 usuario=ana"));
        }

        [Fact]
        public void EjecutarSQLDevuelveFilasOElError()
        {
            var cliente = Conectar();
            CrearTabla(cliente, "sql_filas");
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT nombre FROM sql_filas WHERE codigo = ?", 2 }, out object filas, out _));
            Assert.Equal("dos", ((object[])((object[])filas)[0])[0]);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM no_existe" }, out _, out string error));
            Assert.Contains("no_existe", error);
        }

        [Fact]
        public void AS_GetRecordsNormalizaParamsYCommandText()
        {
            var cliente = Conectar();
            CrearTabla(cliente, "registros");
            object parametros = DBNull.Value, owner = null;
            // A null CommandText has to reach the server as an empty string, because the server
            // reads CommandText.Length and an empty text selects the whole table. Count 1 caps the
            // rows at one, and SQLite gives INTEGER back as long, hence 1L.
            var filas = (object[])cliente.AS_GetRecords("registros", 1, out int cuantos, 0, null, ref parametros, ref owner);
            Assert.Equal(1, cuantos);
            Assert.Equal(new object[] { 1L, "uno" }, (object[])filas[0]);
        }

        [Fact]
        public void AS_ApplyUpdatesInsertaYNullSeVuelveDBNull()
        {
            var cliente = Conectar();
            CrearTabla(cliente, "delta");
            object owner = null;
            var delta = new object[] { new object[] { 3, "tres" } };
            // The server returns null when every row went in, and the client is expected to hand
            // that back as DBNull.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("delta", delta, 0, out int errores, ref owner));
            Assert.Equal(0, errores);
            // One value for a two-column table fails inside SQLite; the error comes back in the
            // result instead of being thrown, and the row is skipped.
            var fallos = (object[])cliente.AS_ApplyUpdates("delta", new object[] { new object[] { 4 } }, 0, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("2 columns", (string)fallos[0]);
            cliente.EjecutarSQL(new object[] { "SELECT count(*) FROM delta" }, out object filas, out _);
            // Two rows from CrearTabla plus the one inserted above.
            Assert.Equal(3L, ((object[])((object[])filas)[0])[0]);
        }

        [Fact]
        public void AS_DataRequest()
        {
            Assert.Equal(new object[] { "x", 5 }, (object[])Conectar().AS_DataRequest("p", new object[] { "x", 5 }));
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            var cliente = Conectar();
            CrearTabla(cliente, "proveedor");
            Assert.Contains("proveedor", ((string)cliente.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams()
        {
            var cliente = Conectar();
            CrearTabla(cliente, "parametros");
            object owner = null;
            Assert.Equal(new object[] { "codigo", "nombre" }, (object[])cliente.AS_GetParams("parametros", ref owner));
        }

        [Fact]
        public void AS_RowRequest()
        {
            var cliente = Conectar();
            CrearTabla(cliente, "fila");
            object owner = null;
            // Row is matched against rowid, which here follows insertion order, so 2 is the second
            // row.
            Assert.Equal(new object[] { 2L, "dos" }, (object[])cliente.AS_RowRequest("fila", 2, 0, ref owner));
        }

        [Fact]
        public void AS_Execute()
        {
            var cliente = Conectar();
            CrearTabla(cliente, "ejecutar");
            // codigo > 0 matches both rows, and the server puts the number of rows changed into
            // OwnerData.
            object parametros = new object[] { "otro", 0 }, owner = null;
            cliente.AS_Execute("ejecutar", "UPDATE ejecutar SET nombre = ? WHERE codigo > ?", ref parametros, ref owner);
            Assert.Equal(2, owner);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            var cliente = Conectar();
            cliente.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void FaultExceptionSeVuelveCOMException()
        {
            var cliente = new KGnItmed();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            // This client never logged in, so the server's Sesion faults, and only the fault text
            // reaches the COMException.
            Assert.Equal("No ha iniciado sesion", Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out _)).Message);
        }

        [Fact]
        public void ProgramLoginSinServidorDevuelveCeroYElError()
        {
            var cliente = new KGnItmed();
            // Nothing listens on port 1. Login does not throw: it returns 0, gives 0 as the data
            // and names the endpoint in the error.
            cliente.Set_Appserver("localhost", "1");
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
            Assert.Equal(0, datos);
            Assert.Contains("localhost:1", error);
        }

        [Fact]
        public void EntradasDBNullSeVuelvenCadenaVacia()
        {
            var cliente = Conectar();
            // DBNull as input arrives as a one-element array holding an empty string, so Generic
            // reports length 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out object salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
            Assert.Equal(new object[] { "" }, (object[])cliente.AS_DataRequest("p", DBNull.Value));
        }

        [Fact]
        public void EntradaQueNoEsArreglo()
        {
            var cliente = Conectar();
            // A non-array input surfaces differently per operation: a raw InvalidCastException
            // from Generic, its bare message from ProgramLogin, and the type name plus two spaces
            // from BuscarPathProgramaArreglo.
            var cast = Assert.Throws<InvalidCastException>(() => cliente.Generic("x", out _));
            Assert.Equal(cast.Message, Assert.Throws<COMException>(() => cliente.ProgramLogin("x", out _, out _)).Message);
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => cliente.BuscarPathProgramaArreglo("x", "", "", "", out _)).Message);
        }

        [Fact]
        public void TrasReiniciarElServidor()
        {
            var sql = Conectar();
            var registros = Conectar();
            var actualizar = Conectar();
            var datos = Conectar();
            var nombres = Conectar();
            var parametros = Conectar();
            var fila = Conectar();
            var rechazado = Conectar();
            // This client's last login was rejected, and replaying it after the restart gives 1
            // again.
            Assert.Equal(1, rechazado.ProgramLogin(new object[] { "ana", "" }, out _, out _));
            var generic = Conectar();
            var fecha = Conectar();
            var ejecutar = Conectar();
            var cerrar = Conectar();
            // The restart empties the database and drops every server session, so the table is
            // created anew over a fresh connection.
            servidor.Reiniciar();
            CrearTabla(Conectar(), "reinicio");

            // Calls that reconnect log in again and repeat once.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT count(*) FROM reinicio" }, out object filas, out _));
            Assert.Equal(2L, ((object[])((object[])filas)[0])[0]);
            object nada = DBNull.Value, owner = null;
            Assert.Equal(2, ((object[])registros.AS_GetRecords("reinicio", -1, out _, 0, null, ref nada, ref owner)).Length);
            Assert.Equal(DBNull.Value, actualizar.AS_ApplyUpdates("reinicio", new object[] { new object[] { 3, "tres" } }, 0, out _, ref owner));
            Assert.Equal(new object[] { "d" }, (object[])datos.AS_DataRequest("p", new object[] { "d" }));
            Assert.Contains("reinicio", (string)nombres.AS_GetProviderNames());
            Assert.Equal(2, ((object[])parametros.AS_GetParams("reinicio", ref owner)).Length);
            Assert.Equal(new object[] { 1L, "uno" }, (object[])fila.AS_RowRequest("reinicio", 1, 0, ref owner));
            // A replayed login answered with 1 ends in its error text.
            Assert.Equal("Usuario o clave vacios", Assert.Throws<COMException>(() => rechazado.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _)).Message);

            // Calls that do not reconnect report the type name and the re-login text.
            Assert.Matches("^System\\.ServiceModel\\.\\w+Exception" + Relogin + "$", Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out _)).Message);
            // Unlike Generic above, this message puts two spaces between the type name and the
            // text.
            Assert.Matches("^System\\.ServiceModel\\.\\w+Exception  " + Relogin + "$", Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
            object vacio = new object[0];
            // AS_Execute fails on the dead session with a message that carries neither the type
            // name nor the re-login text.
            Assert.DoesNotMatch("^System\\.|" + Relogin, Assert.Throws<COMException>(() => ejecutar.AS_Execute("reinicio", "SELECT 1", ref vacio, ref owner)).Message);

            // The second failed call faults the channel; Dispose aborts it.
            Assert.Throws<COMException>(() => cerrar.BuscarFechaServidor());
            Assert.Throws<COMException>(() => cerrar.BuscarFechaServidor());
            cerrar.Dispose();
            Assert.Contains("CommunicationObjectAbortedException", Assert.Throws<COMException>(() => cerrar.BuscarFechaServidor()).Message);
        }
    }
}
