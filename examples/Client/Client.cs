// Does the COM host's part: creates KBiHincr, logs in, asks the server's date and runs one SQL statement.
using System;
using KBiHincrBD;

namespace Client
{
    class Program
    {
        static void Main(string[] args)
        {
            KBiHincr kbi = new KBiHincr();
            kbi.Set_Appserver(args[0], args[1]);
            Object datos;
            String error;
            if (kbi.ProgramLogin(new Object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return;
            }
            Console.WriteLine("Fecha del servidor: " + kbi.BuscarFechaServidor());
            if (kbi.EjecutarSQL(new Object[] { args[4] }, out datos, out error) == 1)
                Console.WriteLine(error);
            else
                foreach (Object fila in (Object[])datos)
                    Console.WriteLine(fila);
            kbi.Dispose();
        }
    }
}
