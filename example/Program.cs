// Plays the COM client of KGnItmed: dotnet run --project example -- host port user password
using System;
using KGnItmedBD;

var servidor = new KGnItmed();
servidor.Set_Appserver(args[0], args[1]);
int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + error);
// A transport failure also returns 0, with the text in error.
if (login != 0 || error != "")
    return;
Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
servidor.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo INTEGER, nombre TEXT)" }, out object filas, out error);
servidor.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out filas, out error);
servidor.EjecutarSQL(new object[] { "SELECT codigo, nombre FROM clientes" }, out filas, out error);
foreach (object[] fila in (object[])filas)
    Console.WriteLine("EjecutarSQL: " + string.Join(", ", fila));
object parametros = DBNull.Value, owner = null;
var registros = servidor.AS_GetRecords("clientes", -1, out int cuantos, 0, null, ref parametros, ref owner);
foreach (object[] fila in (object[])registros)
    Console.WriteLine("AS_GetRecords: " + string.Join(", ", fila));
servidor.Dispose();
