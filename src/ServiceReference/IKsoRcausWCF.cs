using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KsoRcausBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKsoRcausWCF", SessionMode = SessionMode.Required)]
    public interface IKsoRcausWCF
    {
        [OperationContract(Action = "http://kactus/IKsoRcausWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKsoRcausWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/AS_GetRecords", ReplyAction = "http://kactus/IKsoRcausWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/AS_DataRequest", ReplyAction = "http://kactus/IKsoRcausWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKsoRcausWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/AS_GetParams", ReplyAction = "http://kactus/IKsoRcausWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/AS_RowRequest", ReplyAction = "http://kactus/IKsoRcausWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/AS_Execute", ReplyAction = "http://kactus/IKsoRcausWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/ProgramLogin", ReplyAction = "http://kactus/IKsoRcausWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/Generic", ReplyAction = "http://kactus/IKsoRcausWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKsoRcausWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKsoRcausWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKsoRcausWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/GenerarRMT", ReplyAction = "http://kactus/IKsoRcausWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKsoRcausWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKsoRcausWCF/EjecutarSQL", ReplyAction = "http://kactus/IKsoRcausWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
