using System;
using System.ServiceModel;

namespace KGnItmedBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKGnItmedWCF", SessionMode = SessionMode.Required)]
    public interface IKGnItmedWCF
    {
        [OperationContract(Action = "http://kactus/IKGnItmedWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKGnItmedWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/AS_GetRecords", ReplyAction = "http://kactus/IKGnItmedWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/AS_DataRequest", ReplyAction = "http://kactus/IKGnItmedWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKGnItmedWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/AS_GetParams", ReplyAction = "http://kactus/IKGnItmedWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/AS_RowRequest", ReplyAction = "http://kactus/IKGnItmedWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/AS_Execute", ReplyAction = "http://kactus/IKGnItmedWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/ProgramLogin", ReplyAction = "http://kactus/IKGnItmedWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/Generic", ReplyAction = "http://kactus/IKGnItmedWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKGnItmedWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKGnItmedWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKGnItmedWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/GenerarRMT", ReplyAction = "http://kactus/IKGnItmedWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKGnItmedWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKGnItmedWCF/EjecutarSQL", ReplyAction = "http://kactus/IKGnItmedWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
