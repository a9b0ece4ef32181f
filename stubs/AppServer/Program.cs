// Stand-in for the application server behind IKNmPmodaWCF, which can't be had here: it hosts the
// contract over net.tcp on localhost, prints each call, and answers from its input. It runs no SQL
// and keeps its providers in memory only.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPmodaBD.ServiceReference;

namespace AppServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class Servicio : IKNmPmodaWCF
	{
		static readonly ConcurrentDictionary<string, object> registros = new ConcurrentDictionary<string, object>();
		static readonly ConcurrentDictionary<string, object> parametros = new ConcurrentDictionary<string, object>();
		object usuario;
		
		static void Main(string[] args)
		{
			var direccion = "net.tcp://localhost:" + args[0] + "/KNmPmodaWCF";
			var host = new ServiceHost(typeof(Servicio));
			host.AddServiceEndpoint(typeof(IKNmPmodaWCF), new NetTcpBinding(SecurityMode.None), direccion);
			host.Open();
			Console.WriteLine("Escuchando en " + direccion);
			Thread.Sleep(Timeout.Infinite);
		}
		
		static string Texto(object valor)
		{
			var arreglo = valor as object[];
			return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
		}
		
		static void Imprimir(string operacion, params object[] argumentos)
		{
			Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
		}
		
		void Llamada(string operacion, params object[] argumentos)
		{
			Imprimir(operacion, argumentos);
			if (usuario == null)
				throw new FaultException(operacion + ": no hay sesión iniciada, llame primero a ProgramLogin");
		}
		
		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Imprimir("ProgramLogin", (object)pDataIN);
			pDataOUT = null;
			if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
			{
				pStError = "ProgramLogin: falta el usuario";
				return 1;
			}
			usuario = pDataIN[0];
			pDataOUT = new object[] { usuario };
			pStError = "";
			return 0;
		}
		
		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Llamada("EjecutarSQL", (object)pDataIN);
			pDataOUT = new object[] { usuario }.Concat(pDataIN).ToArray();
			pStError = "";
			return pDataIN.Length;
		}
		
		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Llamada("Generic", (object)pDataIN);
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}
		
		public int GenerarRMT(object[] pDataIN)
		{
			Llamada("GenerarRMT", (object)pDataIN);
			return pDataIN.Length;
		}
		
		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
			pDataOUT = pArrPrograma;
		}
		
		public DateTime BuscarFechaServidor()
		{
			Llamada("BuscarFechaServidor");
			return DateTime.Now;
		}
		
		public void ActualizarSalidas(string pStCodProg)
		{
			Llamada("ActualizarSalidas", pStCodProg);
		}
		
		public void AsignaEmpresa(object[] pDataIN)
		{
			Llamada("AsignaEmpresa", (object)pDataIN);
		}
		
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
			registros[ProviderName] = Delta;
			ErrorCount = 0;
			return null;
		}
		
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
			object registro;
			RecsOut = registros.TryGetValue(ProviderName, out registro) ? 1 : 0;
			return registro;
		}
		
		public object AS_GetProviderNames()
		{
			Llamada("AS_GetProviderNames");
			return string.Join(",", registros.Keys);
		}
		
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Llamada("AS_Execute", ProviderName, CommandText, Params, OwnerData);
			parametros[ProviderName] = Params;
		}
		
		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			Llamada("AS_GetParams", ProviderName, OwnerData);
			object valor;
			parametros.TryGetValue(ProviderName, out valor);
			return valor;
		}
		
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			Llamada("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
			return Row;
		}
		
		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Llamada("AS_DataRequest", ProviderName, Data);
			return Data.Length;
		}
	}
}
