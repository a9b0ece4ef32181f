/*
 * COM-visible interface, under a fixed GUID, through which COM clients reach KNmPmoda.
 * Set_Appserver opens the service connection and ProgramLogin logs in. The other methods take
 * variant arguments that the implementation casts to object arrays before calling the service.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel.Configuration;
using System.ServiceModel;
using Midas;

namespace KNmPmodaBD
{
	[ComVisible(true)]
	[Guid("86E22CA6-AEFE-4115-8AD9-254EDFF6B2D5")]
	public interface IKNmPmoda
	{
		
		#region COMPAS
		
		void Set_Appserver(String direccion, String servicio);
	
		#endregion
	
	
		#region Métodos 2011
		int  ProgramLogin (object p_data_in, out object p_data_out, out string p_txtError);
		#endregion
		#region Métodos 2008
		int  Generic(object pDataIN, out  object pDataOUT);
		
		DateTime  BuscarFechaServidor();
		void  ActualizarSalidas(String pStCodProg);
		void  BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object  pDataOUT);
		int  GenerarRMT (object pDataIN );
		void  AsignaEmpresa (object pDataIN );
		int  EjecutarSQL(object pDataIN , out object pDataOUT, out string pStError);  
		#endregion
	}
}
