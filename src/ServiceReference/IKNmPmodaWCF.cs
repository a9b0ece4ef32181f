using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmPmodaBD.ServiceReference
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPmodaWCF", SessionMode = SessionMode.Required)]
	public interface IKNmPmodaWCF
	{
		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPmodaWCF/AS_ApplyUpdatesResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPmodaWCF/AS_GetRecordsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPmodaWCF/AS_DataRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPmodaWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPmodaWCF/AS_GetParamsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPmodaWCF/AS_RowRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPmodaWCF/AS_ExecuteResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPmodaWCF/ProgramLoginResponse")]
		[ServiceKnownType(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/Generic", ReplyAction = "http://kactus/IKNmPmodaWCF/GenericResponse")]
		[ServiceKnownType(typeof(object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPmodaWCF/BuscarFechaServidorResponse")]
		DateTime BuscarFechaServidor();

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPmodaWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPmodaWCF/BuscarPathProgramaArregloResponse")]
		[ServiceKnownType(typeof(object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPmodaWCF/GenerarRMTResponse")]
		[ServiceKnownType(typeof(object[]))]
		int GenerarRMT(object[] pDataIN);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPmodaWCF/AsignaEmpresaResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);

		[OperationContract(Action = "http://kactus/IKNmPmodaWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPmodaWCF/EjecutarSQLResponse")]
		[ServiceKnownType(typeof(object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
	}
}
