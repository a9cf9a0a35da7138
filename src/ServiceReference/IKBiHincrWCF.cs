using System;
using System.ServiceModel;

namespace KBiHincrBD.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKBiHincrWCF", SessionMode = SessionMode.Required)]
    public interface IKBiHincrWCF
    {
        #region Midas implement

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKBiHincrWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData);


        [OperationContract(Action = "http://kactus/IKBiHincrWCF/AS_GetRecords", ReplyAction = "http://kactus/IKBiHincrWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object[] Params, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/AS_DataRequest", ReplyAction = "http://kactus/IKBiHincrWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_DataRequest(String ProviderName, Object[] Data);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKBiHincrWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/AS_GetParams", ReplyAction = "http://kactus/IKBiHincrWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/AS_RowRequest", ReplyAction = "http://kactus/IKBiHincrWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/AS_Execute", ReplyAction = "http://kactus/IKBiHincrWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData);
        #endregion

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/ProgramLogin", ReplyAction = "http://kactus/IKBiHincrWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Int32 ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
        
        [OperationContract(Action = "http://kactus/IKBiHincrWCF/Generic", ReplyAction = "http://kactus/IKBiHincrWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Int32 Generic(Object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKBiHincrWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKBiHincrWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(String pStCodProg);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKBiHincrWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/GenerarRMT", ReplyAction = "http://kactus/IKBiHincrWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Int32 GenerarRMT(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKBiHincrWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBiHincrWCF/EjecutarSQL", ReplyAction = "http://kactus/IKBiHincrWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Int32 EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
    }
}
