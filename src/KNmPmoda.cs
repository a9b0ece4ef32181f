/*
 * Relays calls from a COM client to a sessionful WCF service through an IKNmPmodaWCF channel,
 * covering the IAppServer provider calls and the login, SQL and utility operations. Set_Appserver
 * must come first: it stores the address and service name and opens the channel. ProgramLogin
 * stores the login payload. Together these stored values let InicializaServer rebuild the channel
 * and log in again when a call hits a CommunicationException, after which several methods repeat
 * the call once. Every caught failure comes out as a COMException, so the COM caller gets an error
 * with readable text.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KNmPmodaBD.ServiceReference;


namespace KNmPmodaBD
{
	/// <summary>
	/// The fixed GUID and ProgId let COM clients create the class by name, and AutoDual exposes its
	/// public methods to both early-bound and late-bound callers.
	/// </summary>
	[Guid("E4903FCB-D8E5-42A8-94A0-84B64CCBE0FD")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("KNmPmodaBD.KNmPmoda")]
	[ComVisible(true)]
	public class KNmPmoda:IKNmPmoda,IAppServer,IDisposable
	{
		
		/// <summary>
		/// Stays null until Set_Appserver runs, and every forwarding method dereferences it. A call
		/// made earlier therefore fails with a NullReferenceException that the final catch turns
		/// into a COMException.
		/// </summary>
		IKNmPmodaWCF com;
		/// <summary>
		/// Text appended after the exception type name when a timeout is reported, and also for
		/// communication failures in the methods that do not reconnect.
		/// </summary>
		String MensajeInactividad="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		
		/// <summary>
		/// Holds the last payload given to ProgramLogin, which InicializaServer replays on
		/// reconnect; g_data_out and g_Txterror receive the result of that replayed login.
		/// </summary>
		private object g_data_in;
		private object g_data_out;
		private string g_Txterror;
		/// <summary>
		/// Address and service name from the last Set_Appserver call, reused on reconnect.
		/// </summary>
		private string g_direccion;
		String g_servicio;
		
		//Constructor
		public KNmPmoda()
		{}
		
		/// <summary>
		/// Reopens the channel with the stored address, then replays the stored login. Only a
		/// return of 1 counts as failure and throws with the service's error text. If the relogin
		/// itself hits a communication or timeout failure, ProgramLogin returns 0, so no exception
		/// is raised here.
		/// </summary>
		private void InicializaServer(){
			Set_Appserver(g_direccion,g_servicio);
			if(ProgramLogin(g_data_in,out g_data_out,out g_Txterror)==1){
				throw new COMException(g_Txterror);
			}
		}
	
		
		#region IAppServer
		/// <summary>
		/// A null result is returned as DBNull.Value, so the COM caller receives a null variant
		/// instead of an empty one.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			object result;
			
			try
			{
				result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (result == null)
						return DBNull.Value;
				else
						return result;
			}
			catch(FaultException e)
			{
				// FaultException derives from CommunicationException, so this clause must stay
				// ahead of the CommunicationException one, or service faults would trigger a
				// reconnect and resend. The fault message passes through without a type name.
				throw new COMException(e.Message);
			}
			catch (CommunicationException e1)
			{
				// The reconnect and the single resend sit inside a catch block, so an exception
				// from either leaves the method unconverted; the sibling catch clauses do not
				// cover code in a catch.
				InicializaServer();
				var result1 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (result1 == null)
					return DBNull.Value;
				else
					return result1;
			}
			catch (TimeoutException e2)
			{
				// The server may have applied the delta before the timeout, so it is not sent again:
				// the channel is rebuilt and the timeout is reported.
				InicializaServer();
				throw new COMException(e2.GetType().FullName+MensajeInactividad);
			}
			catch (Exception e)
			{
				// The type name and message are joined with no separator, e.g.
				// "System.NullReferenceException" followed directly by the message text.
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		
		/// <summary>
		/// Adapts the arguments to the contract, which takes Params as object[]. A null CommandText
		/// becomes "", and a DBNull Params becomes "" before it is wrapped.
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			if(CommandText==null){
				CommandText="";
			}
			if(Params is DBNull){
				Params="";
			}
			object[] valor;
			// Example: Params [1, "a"] is passed as is, Params 5 becomes [5], and DBNull ends up
			// as [""].
			if (Params is object[]){
				valor=(object[])Params;
			}else{
				valor=new object[1];
				valor[0]=Params;
			}
			object result;
			try{
				
			result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valor, ref OwnerData);
						
			// After the call Params is set to "", so the caller always gets back an empty string;
			// anything the service writes back into valor is dropped.
			Params="";
			return result;
			}
			catch(FaultException e){
				throw new COMException(e.Message);
			}
			catch (CommunicationException e1)
			{
				InicializaServer();
				
				var result2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valor, ref OwnerData);
				Params="";
				return result2;
			}
			catch (TimeoutException e2)
			{
				// Unlike AS_ApplyUpdates, a timeout here rebuilds the channel and repeats the
				// fetch once.
				InicializaServer();
				
				var result3 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valor, ref OwnerData);
				Params="";
				return result3;
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		
		/// <summary>
		/// DBNull Data becomes [""]. The cast sits before the try, so a non-array Data reaches the
		/// caller as an InvalidCastException rather than a COMException.
		/// </summary>
		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] valor;
			if (Data is DBNull){
				valor= new object[1];
				valor[0]="";
			}
			else{
				valor=(object[])Data;
			}
			try
			{
				return com.AS_DataRequest(ProviderName, valor);
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e1)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, valor);
			}
			catch (TimeoutException e2)
			{
				// Here and in AS_GetProviderNames, AS_GetParams and AS_RowRequest, a timeout is
				// reported without rebuilding the channel; only a CommunicationException
				// reconnects and retries.
				throw new COMException(e2.GetType().FullName+MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		
		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e1)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException e2)
			{
				throw new COMException(e2.GetType().FullName+MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		
		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e1)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException e2)
			{
				throw new COMException(e2.GetType().FullName+MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e1)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException e2)
			{
				throw new COMException(e2.GetType().FullName+MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		
		/// <summary>
		/// No reconnect happens on any failure; a communication failure is reported with its own
		/// message.
		/// </summary>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e1)
			{
				throw new COMException(e1.Message);
			}
			catch (TimeoutException e2)
			{
				throw new COMException(e2.GetType().FullName+MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		#endregion
		
		
		
		#region Métodos 2011
		/// <summary>
		/// The payload is stored before the cast and the call, so later reconnects replay it even
		/// when this attempt fails. A non-array payload becomes a COMException carrying only the
		/// cast message.
		/// </summary>
		public int  ProgramLogin (object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{				
				g_data_in=p_data_in;
				
				object[] valor=(object[])p_data_in;
				
				object[] respuesta;
				int val1=com.ProgramLogin(valor, out respuesta, out p_txtError);
				p_data_out=respuesta;
				return val1;
			}
			
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				// Communication and timeout failures do not throw. The output becomes a boxed 0,
				// the message goes to p_txtError, and 0 is returned.
				p_data_out=0;
				p_txtError =e.Message;
				return (0);
			}
			catch (TimeoutException e)
			{
				p_data_out=0;
				p_txtError =e.Message;
				return (0);
			}
			catch( Exception e)
			{
				throw new COMException(e.Message);
			}
		}
		#endregion
		
		#region Métodos 2008
		
		/// <summary>
		/// DBNull becomes [""]; any other value is cast inside the try, so a non-array becomes a
		/// COMException with the type name. Communication failures are not retried here, nor in the
		/// other methods of this region except EjecutarSQL.
		/// </summary>
		public int Generic (object pDataIN , out  object pDataOUT )
		{
			object[] pData;
			
			try
			{
			if(pDataIN is DBNull){
				pData= new object[1];
				pData[0]="";
			}else{
				pData=(object[])pDataIN;
			}
				object[] respuesta;
				int val1=com.Generic(pData, out respuesta);
				pDataOUT=respuesta;
				return val1;
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName+MensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName+MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		
		/// <summary>
		/// The messages in this region put two spaces between the type name and the text.
		/// </summary>
		public DateTime  BuscarFechaServidor()
		{
			try
			{			
				return com.BuscarFechaServidor();
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch( Exception e)
			{
				throw new COMException(e.GetType().FullName +"  "+ e.Message);
			}
		}
		
		public void ActualizarSalidas(string pStCodProg) 
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch( Exception e)
			{
				throw new COMException(e.GetType().FullName +"  "+ e.Message);
			}
		}
		
		/// <summary>
		/// Only the program array is cast; the three strings pass through unchanged, and the
		/// service's result array is handed back as pDataOUT.
		/// </summary>
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object  pDataOUT) 
		{
			try
			{			
				object[] pArrpro=(object[])pArrPrograma;
				object[] respuesta;
				 com.BuscarPathProgramaArreglo (pArrpro, pStParams, pStTipUsua, pStCodUsua, out respuesta);
				pDataOUT=respuesta;
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch( Exception e)
			{
				throw new COMException(e.GetType().FullName +"  "+ e.Message);
			}
		}
		
		public int GenerarRMT (object pDataIN )
		{
			try
			{
				object[] valor=(object[])pDataIN;
				return com.GenerarRMT(valor);
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch( Exception e)
			{
				throw new COMException(e.GetType().FullName+"  "+ e.Message);
			}
		}
		
		public void AsignaEmpresa (object pDataIN ) 
		{
			try
			{			
				object[] valor=(object[])pDataIN;
				com.AsignaEmpresa(valor);
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch( Exception e)
			{
				throw new COMException(e.GetType().FullName +"  "+ e.Message);
			}
		}
		
		/// <summary>
		/// On a communication failure the channel is rebuilt, the payload is cast again and the
		/// statement runs once more. A failure on that path leaves the method unconverted.
		/// </summary>
		public int  EjecutarSQL(object pDataIN , out object pDataOUT , out string pStError) 
		{
			try
			{		
				object[] valor=(object[])pDataIN;
				object[] respuesta;
				int val1=com.EjecutarSQL(valor, out respuesta, out pStError);
				pDataOUT=respuesta;
				return val1;
			}
			catch(FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e1)
			{
				
			InicializaServer();
				
			object[] valor=(object[])pDataIN;
			object[] respuesta;
			int val1=com.EjecutarSQL(valor, out respuesta, out pStError);
			pDataOUT=respuesta;
			return val1;
			}
			catch (TimeoutException e1)
			{
				// The server may have run the statement before the timeout, so it is not run again:
				// the channel is rebuilt and the timeout is reported.
				InicializaServer();
				throw new COMException(e1.GetType().FullName +"  "+ MensajeInactividad);
			}
			catch( Exception e)
			{
				throw new COMException(e.GetType().FullName+"  "+ e.Message);
			}
		}
		
	#endregion
		
		
		
		
		/// <summary>
		/// The values are stored for later reconnects. The previous channel is closed, as Dispose does,
		/// before it is replaced.
		/// </summary>
		public void Set_Appserver(String direccion, String servicio)
		{
			g_direccion=direccion;
			g_servicio=servicio;	
			Dispose();
			
			com = new KactusDiscovery.ServiceWrapper<IKNmPmodaWCF>(direccion,servicio).Channel;
		}
		
		void OnChannelFaulted(object sender, EventArgs e){ }
		
		#region Implementación IDisposable

		/// <summary>
		/// Set_Appserver also calls this method before opening a new channel, so every reconnect
		/// closes the old channel here first. The field keeps its reference afterwards.
		/// </summary>
		public void Dispose()
        {
            if(this.com != null)
            {
                var channel = (IClientChannel)this.com;
                // Close on a faulted channel throws, so a faulted channel is aborted instead, and so
                // is one whose Close fails because the connection has dropped.
                if(channel.State == CommunicationState.Faulted)
                {
					 channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        channel.Abort();
                    }
                    catch (TimeoutException)
                    {
                        channel.Abort();
                    }
                }
            }
        }

        #endregion

		
	}
}
