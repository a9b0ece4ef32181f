// Does the desktop client's part: Example.exe DIRECCION SERVICIO USUARIO SENTENCIA
using System;
using KNmPmodaBD;

namespace Example
{
	class Program
	{
		static void Main(string[] args)
		{
			var bd = new KNmPmoda();
			// args[0] is the server's host and port and args[1] the service's name, as the tests
			// pass them.
			bd.Set_Appserver(args[0], args[1]);
			object datos;
			string error;
			int codigo = bd.ProgramLogin(new object[] { args[2] }, out datos, out error);
			// datos may not be an array; the tests expect the integer 0 after a lost connection,
			// printed here as empty braces.
			Console.WriteLine("ProgramLogin: " + codigo + " {" + string.Join(", ", datos as object[] ?? new object[0]) + "} " + error);
			Console.WriteLine("BuscarFechaServidor: " + bd.BuscarFechaServidor());
			codigo = bd.EjecutarSQL(new object[] { args[3] }, out datos, out error);
			Console.WriteLine("EjecutarSQL: " + codigo + " {" + string.Join(", ", (object[])datos) + "} " + error);
			bd.Dispose();
		}
	}
}
