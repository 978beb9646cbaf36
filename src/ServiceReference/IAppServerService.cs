namespace AppServerBridge.ServiceReference {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBiPaEnDWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAppServerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiPaEnDWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiPaEnDWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiPaEnDWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiPaEnDWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/AS_GetParams", ReplyAction="http://kactus/IKBiPaEnDWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiPaEnDWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/AS_Execute", ReplyAction="http://kactus/IKBiPaEnDWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/ProgramLogin", ReplyAction="http://kactus/IKBiPaEnDWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/Generic", ReplyAction="http://kactus/IKBiPaEnDWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiPaEnDWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBiPaEnDWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBiPaEnDWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/GenerarRMT", ReplyAction="http://kactus/IKBiPaEnDWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiPaEnDWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiPaEnDWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiPaEnDWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
