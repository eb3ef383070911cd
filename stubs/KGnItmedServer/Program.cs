// Stand-in for the application server behind KGnItmed, which is not to be had here. It hosts
// IKGnItmedWCF with Mono's ServiceHost on net.tcp and answers every call from what it receives,
// with one SQLite database in memory behind the data calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KGnItmedBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KGnItmedServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KGnItmedService : IKGnItmedWCF
    {
        private static SqliteConnection db = Abrir();
        private string usuario;
        private string empresa;

        private static SqliteConnection Abrir()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        private static void Log(string texto)
        {
            Console.WriteLine(texto);
        }

        private void Sesion(string operacion)
        {
            Log(operacion + " usuario=" + usuario + " empresa=" + empresa);
            if (usuario == null)
                throw new FaultException("No ha iniciado sesion");
        }

        private static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Runs sql with the values as positional parameters and returns at most max rows
        /// (negative: all), each an object[]; affected gets the rows changed.
        /// </summary>
        private static object[] Ejecutar(string sql, IList<object> valores, int max, out int affected)
        {
            lock (db)
            {
                using (var comando = new SqliteCommand(sql, db))
                {
                    foreach (var valor in valores)
                        comando.Parameters.Add(new SqliteParameter { Value = valor });
                    var filas = new List<object>();
                    using (var lector = comando.ExecuteReader())
                    {
                        while ((max < 0 || filas.Count < max) && lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                                fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                            filas.Add(fila);
                        }
                        lector.Close();
                        affected = lector.RecordsAffected;
                    }
                    return filas.ToArray();
                }
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string clave = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            Log("ProgramLogin " + usuarioIN);
            pDataOUT = null;
            if (usuarioIN == "" || clave == "")
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion("BuscarPathProgramaArreglo");
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pArrPrograma[i] + ".exe");
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion("AsignaEmpresa " + pDataIN[0]);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion("EjecutarSQL " + pDataIN[0]);
            int affected;
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], new ArraySegment<object>(pDataIN, 1, pDataIN.Length - 1), -1, out affected);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion("AS_GetRecords " + ProviderName);
            string sql = CommandText.Length == 0 ? "SELECT * FROM " + Tabla(ProviderName) : CommandText;
            int affected;
            var filas = Ejecutar(sql, new object[0], Count, out affected);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion("AS_ApplyUpdates " + ProviderName);
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    int affected;
                    Ejecutar("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(",", Array.ConvertAll(fila, v => "?")) + ")", fila, 0, out affected);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetProviderNames()
        {
            Sesion("AS_GetProviderNames");
            int affected;
            var filas = Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0], -1, out affected);
            return string.Join(",", Array.ConvertAll(filas, f => (string)((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion("AS_GetParams " + ProviderName);
            int affected;
            var filas = Ejecutar("PRAGMA table_info(" + Tabla(ProviderName) + ")", new object[0], -1, out affected);
            return Array.ConvertAll(filas, f => ((object[])f)[1]);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion("AS_RowRequest " + ProviderName);
            int affected;
            var filas = Ejecutar("SELECT * FROM " + Tabla(ProviderName) + " WHERE rowid = ?", new object[] { Row }, 1, out affected);
            return filas.Length == 0 ? null : filas[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion("AS_Execute " + CommandText);
            int affected;
            Ejecutar(CommandText, (object[])Params, 0, out affected);
            OwnerData = affected;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion("AS_DataRequest " + ProviderName);
            return Data;
        }
    }

    /// <summary>
    /// Mono adds an operation's ServiceKnownType only for async operations; this serializer
    /// behaviour passes them for every operation.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operation.KnownTypes);
        }
    }

    /// <summary>
    /// Mono's fault replies carry no RelatesTo, which the .NET client needs to match them with
    /// the request; this handler builds the fault itself and sets it.
    /// </summary>
    public class FaultHandler : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8090";
            // Mono keeps a pool thread busy for each open session.
            System.Threading.ThreadPool.SetMinThreads(200, 200);
            var host = new ServiceHost(typeof(KGnItmedService));
            var endpoint = host.AddServiceEndpoint(typeof(IKGnItmedWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KGnItmedWCF");
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultHandler());
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentCalls = 1000, MaxConcurrentSessions = 1000, MaxConcurrentInstances = 1000 });
            host.Open();
            Console.WriteLine("KGnItmedServer escuchando en " + endpoint.Address);
            while (Console.ReadLine() != null)
            {
            }
            host.Close();
        }
    }
}
