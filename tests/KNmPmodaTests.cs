using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPmodaBD.ServiceReference;
using Xunit;

namespace KNmPmodaBD.Tests
{
	/// <summary>
	/// The stand-in server as its own process on a free port of localhost, so that a test can kill
	/// it and start it again.
	/// </summary>
	sealed class Servidor : IDisposable
	{
		/// <summary>
		/// Chosen once, so Iniciar after Detener listens on the same address and a client made
		/// earlier can reconnect to it.
		/// </summary>
		public readonly int Puerto;
		Process proceso;
		
		public Servidor()
		{
			Puerto = PuertoLibre();
			Iniciar();
		}
		
		/// <summary>
		/// Binding port 0 lets the operating system pick an unused port, which is read back and
		/// released for the server to take.
		/// </summary>
		public static int PuertoLibre()
		{
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			var puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			return puerto;
		}
		
		public void Iniciar()
		{
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
			proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { UseShellExecute = false, RedirectStandardOutput = true });
			// The server prints its listening line only after host.Open, so reading that one line
			// makes Iniciar return once the endpoint accepts connections.
			proceso.StandardOutput.ReadLine();
		}
		
		public void Detener()
		{
			proceso.Kill();
			// Waiting for the exit means a following Iniciar starts only after the old process has
			// ended.
			proceso.WaitForExit();
		}
		
		public void Dispose()
		{
			// A test may already have stopped the process, so Dispose kills it only while it still
			// runs.
			if (!proceso.HasExited)
				Detener();
		}
		
		public KNmPmoda Cliente(string usuario = "ana")
		{
			return Cliente(Puerto, usuario);
		}
		
		public static KNmPmoda Cliente(int puerto, string usuario)
		{
			var bd = new KNmPmoda();
			bd.Set_Appserver("localhost:" + puerto, "KNmPmodaWCF");
			object datos;
			string error;
			// A null user leaves the client without a session; the login's result is not checked.
			if (usuario != null)
				bd.ProgramLogin(new object[] { usuario }, out datos, out error);
			return bd;
		}
	}
	
	/// <summary>
	/// The stand-in server, in the test's own process, where ApplyUpdates and EjecutarSQL take two
	/// seconds: it counts the calls that reach it.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class Lento : AppServer.Servicio, IKNmPmodaWCF
	{
		/// <summary>
		/// Static because PerSession gives each session its own Lento instance; Interlocked keeps
		/// the counts right when sessions run on different threads.
		/// </summary>
		public static int Aplicados, Ejecutados;
		
		/// <summary>
		/// Because Lento lists IKNmPmodaWCF again, these new methods take the interface's slots, so
		/// calls from clients land here rather than in the base class.
		/// </summary>
		public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Interlocked.Increment(ref Aplicados);
			// Two seconds is longer than the one-second timeout EsperaUnSegundo sets, so the
			// client gives up while the call is still running.
			Thread.Sleep(2000);
			return base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
		}
		
		public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Interlocked.Increment(ref Ejecutados);
			Thread.Sleep(2000);
			return base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
		}
	}
	
	public class KNmPmodaTests
	{
		[Fact]
		public void ProgramLogin_DevuelveCodigoYDatosDelServidor()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente(null);
				object datos;
				string error;
				Assert.Equal(0, bd.ProgramLogin(new object[] { "ana" }, out datos, out error));
				Assert.Equal(new object[] { "ana" }, datos);
				Assert.Equal("", error);
				// An empty user makes the server answer 1 with its message in error, not a fault.
				Assert.Equal(1, bd.ProgramLogin(new object[] { "" }, out datos, out error));
				Assert.Contains("falta el usuario", error);
			}
		}
		
		[Fact]
		public void AS_ApplyUpdates_AS_GetRecords_AS_GetProviderNames()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente();
				int errores, registros;
				object dueno = "d", parametros = "p";
				// The server returns null; the client is expected to hand it back as DBNull.Value.
				Assert.Equal(DBNull.Value, bd.AS_ApplyUpdates("clientes", "fila1", 0, out errores, ref dueno));
				Assert.Equal(0, errores);
				Assert.Equal("fila1", bd.AS_GetRecords("clientes", -1, out registros, 0, "cmd", ref parametros, ref dueno));
				Assert.Equal(1, registros);
				// Params comes back as an empty string both for "p" here and for DBNull.Value
				// below.
				Assert.Equal("", parametros);
				// Each test starts a fresh server process, so "clientes" is the only provider
				// stored.
				Assert.Equal("clientes", bd.AS_GetProviderNames());
				parametros = DBNull.Value;
				// A provider with nothing stored gives null and a record count of 0.
				Assert.Null(bd.AS_GetRecords("otros", -1, out registros, 0, null, ref parametros, ref dueno));
				Assert.Equal(0, registros);
				Assert.Equal("", parametros);
			}
		}
		
		[Fact]
		public void AS_Execute_AS_GetParams()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente();
				object parametros = "p1", dueno = "d";
				bd.AS_Execute("clientes", "cmd", ref parametros, ref dueno);
				Assert.Equal("p1", bd.AS_GetParams("clientes", ref dueno));
			}
		}
		
		[Fact]
		public void AS_RowRequest_AS_DataRequest()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente();
				object dueno = "d";
				Assert.Equal("fila", bd.AS_RowRequest("clientes", "fila", 1, ref dueno));
				Assert.Equal(2, bd.AS_DataRequest("clientes", new object[] { "a", "b" }));
				// The server answers with the array's length, so 1 shows DBNull.Value arrives as a
				// one-element array.
				Assert.Equal(1, bd.AS_DataRequest("clientes", DBNull.Value));
			}
		}
		
		[Fact]
		public void Generic_EnviaDBNullComoVacioYRechazaUnValorSinArreglo()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente();
				object datos;
				Assert.Equal(2, bd.Generic(new object[] { "a", 1 }, out datos));
				Assert.Equal(new object[] { "a", 1 }, datos);
				Assert.Equal(1, bd.Generic(DBNull.Value, out datos));
				// That one element is an empty string.
				Assert.Equal(new object[] { "" }, datos);
				// A value that is neither an array nor DBNull.Value is expected to fail on the
				// client.
				Assert.Throws<COMException>(() => bd.Generic(5, out datos));
			}
		}
		
		[Fact]
		public void Metodos2008_DevuelvenLoQueCalculaElServidor()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente();
				object datos;
				string error;
				Assert.InRange(bd.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
				bd.ActualizarSalidas("P01");
				bd.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "x", "A", "ana", out datos);
				Assert.Equal(new object[] { "P01", "P02" }, datos);
				Assert.Equal(3, bd.GenerarRMT(new object[] { 1, 2, 3 }));
				bd.AsignaEmpresa(new object[] { "E1" });
				Assert.Equal(1, bd.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
				// The server puts the logged-in user ahead of the sentence, so "ana" here comes
				// from the login in Cliente.
				Assert.Equal(new object[] { "ana", "SELECT 1" }, datos);
				Assert.Equal("", error);
			}
		}
		
		[Fact]
		public void Dispose_CierraElCanalYNoFallaSinServidor()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente();
				bd.Dispose();
				// After Dispose, a call fails and the message names ObjectDisposedException.
				Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => bd.BuscarFechaServidor()).Message);
				bd = servidor.Cliente();
				servidor.Detener();
				// Disposing after the server is gone must not throw.
				bd.Dispose();
			}
		}
		
		[Fact]
		public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente(null);
				object datos;
				string error;
				// The server's FaultException text for a missing session is expected inside the
				// COMException's message.
				Assert.Contains("no hay sesión iniciada", Assert.Throws<COMException>(() => bd.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
			}
		}
		
		[Fact]
		public void ProgramLogin_ConexionPerdida_DevuelveCero()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente();
				servidor.Detener();
				object datos;
				string error;
				Assert.Equal(0, bd.ProgramLogin(new object[] { "ana" }, out datos, out error));
				// With the server stopped, the test expects code 0, datos as the integer 0 and a
				// non-empty error text.
				Assert.Equal(0, datos);
				Assert.NotEmpty(error);
			}
		}
		
		[Fact]
		public void ConexionPerdida_ReconectaYVuelveAIniciarSesion()
		{
			using (var servidor = new Servidor())
			{
				var bd = servidor.Cliente("luis");
				servidor.Detener();
				servidor.Iniciar();
				object datos, dueno = "d", parametros = "p";
				string error;
				int registros;
				// The restarted process has no session, yet this call succeeds, so the client must
				// have reconnected and logged in again; null means the new process stores no
				// records.
				Assert.Null(bd.AS_GetRecords("clientes", -1, out registros, 0, "cmd", ref parametros, ref dueno));
				Assert.Equal(1, bd.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
				// "luis" shows the automatic login reused the user from the earlier ProgramLogin.
				Assert.Equal(new object[] { "luis", "SELECT 1" }, datos);
				// A failed login still changes the user the client logs in with after
				// reconnecting.
				Assert.Equal(1, bd.ProgramLogin(new object[] { "" }, out datos, out error));
				servidor.Detener();
				servidor.Iniciar();
				// After this restart the client logs in again with the empty user, and the
				// server's refusal comes out of EjecutarSQL.
				Assert.Contains("falta el usuario", Assert.Throws<COMException>(() => bd.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
			}
		}
		
		[Fact]
		public void Timeout_AS_ApplyUpdates_EjecutarSQL_NoVuelvenAEnviarLaLlamada()
		{
			var puerto = Servidor.PuertoLibre();
			// Left open: under Mono, closing a ServiceHost can end the process that holds it.
			var host = new ServiceHost(typeof(Lento));
			host.AddServiceEndpoint(typeof(IKNmPmodaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmPmodaWCF");
			host.Open();
			var bd = Servidor.Cliente(puerto, "ana");
			object datos, dueno = "d";
			string error;
			int errores;
			// Set before each call so the one-second timeout applies to whichever channel the
			// client holds at that moment.
			EsperaUnSegundo(bd);
			Assert.IsType<COMException>(Record.Exception(() => bd.AS_ApplyUpdates("clientes", "fila1", 0, out errores, ref dueno)));
			EsperaUnSegundo(bd);
			Assert.IsType<COMException>(Record.Exception(() => bd.EjecutarSQL(new object[] { "INSERT 1" }, out datos, out error)));
			// One call each proves the client did not send a timed-out AS_ApplyUpdates or
			// EjecutarSQL a second time.
			Assert.Equal(1, Lento.Aplicados);
			Assert.Equal(1, Lento.Ejecutados);
		}
		
		/// <summary>
		/// Cuts the client's timeout on its current channel to a second.
		/// </summary>
		static void EsperaUnSegundo(KNmPmoda bd)
		{
			// Reads the client's private field com, its current channel, to change its timeout.
			var canal = (IContextChannel)typeof(KNmPmoda).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bd);
			canal.OperationTimeout = TimeSpan.FromSeconds(1);
		}
	}
}
