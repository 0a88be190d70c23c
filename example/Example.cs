/*
 * Runs one KGnUsint session from the command line: it sets the server, logs in, and only on a
 * successful login asks for the server date and runs each extra argument as SQL. The using block
 * disposes the client on both return paths.
 */
using System;
using KGnUsintBD;

namespace Example
{
    /// <summary>
    /// Example.exe host:port service user password [sql ...]: logs in to the app server, prints its
    /// date and the rows of each sql.
    /// </summary>
    class Example
    {
        static int Main(string[] args)
        {
            using (KGnUsint cliente = new KGnUsint())
            {
                cliente.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // ProgramLogin reports failure by returning 1 and putting the reason in error.
                // datos is not read.
                if (cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("Fecha del servidor: " + cliente.BuscarFechaServidor());
                // Every argument from index 4 on is sent as one statement with no bound values. A
                // failed statement prints its error and the loop goes on to the next.
                for (int i = 4; i < args.Length; i++)
                {
                    object filas;
                    if (cliente.EjecutarSQL(new object[] { args[i] }, out filas, out error) == 1)
                        Console.WriteLine(error);
                    else
                        foreach (object[] fila in (object[])filas)
                            Console.WriteLine(string.Join(" | ", fila));
                }
            }
            return 0;
        }
    }
}
