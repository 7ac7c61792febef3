/*
 * Signs in to the application server named by host and port, prints its date, runs one SQL
 * statement, and prints each result row tab-separated. A failed sign-in exits with 1, while a
 * failed statement only prints its error.
 */
using KGnHttseBD;
using System;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Does the desktop client's part: host port user password sql [value…].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var kgn = new KGnHttse();
            kgn.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            if (kgn.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine(kgn.BuscarFechaServidor());
            // The statement goes in as element 0 and any later arguments follow as its values,
            // which the AppServer binds as @p1, @p2 and so on.
            if (kgn.EjecutarSQL(args.Skip(4).ToArray<object>(), out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
            }
            else
            {
                // Each row arrives as an object[]; string.Join shows a SQL NULL, which comes back
                // as null, as an empty field.
                foreach (object[] row in (object[])dataOut)
                {
                    Console.WriteLine(string.Join("\t", row));
                }
            }
            kgn.Dispose();
            return 0;
        }
    }
}
