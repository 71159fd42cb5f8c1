// Plays the part of KNmTeent's COM host (the Kactus Delphi client), which can't run here.
// Usage: KNmTeentClient <host> <port> <user> <password> <sql>
using System;
using KNmTeentBD;

class KNmTeentClient
{
    static int Main(string[] args)
    {
        KNmTeent kactus = new KNmTeent();
        kactus.Set_Appserver(args[0], args[1]);
        // A result of 1 means the login failed; error then holds the message to show.
        if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out object sesion, out string error) == 1)
        {
            Console.WriteLine(error);
            return 1;
        }
        Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
        // On 0, the first element of filas holds the resulting rows as XML text.
        if (kactus.EjecutarSQL(new object[] { args[4] }, out object filas, out error) == 0)
            Console.WriteLine(((object[])filas)[0]);
        else
            Console.WriteLine(error);
        kactus.Dispose();
        return 0;
    }
}
