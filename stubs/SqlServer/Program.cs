// Stand-in for SQL Server: listens on 127.0.0.1 and speaks the part of TDS 7.4 that SqlClient uses,
// running every statement on MariaDB (one MariaDB session per client connection).
// Usage: dotnet SqlServer.dll --port 1433 --mariadb "Server=127.0.0.1;Port=3307;User ID=root;Database=gt"
using System.Net;
using System.Net.Sockets;

namespace SqlServer;

static class Program
{
    static async Task<int> Main(string[] args)
    {
        int port = 1433; string maria = "Server=127.0.0.1;Port=3306;User ID=root;Database=gt";
        for (int i = 0; i + 1 < args.Length; i += 2)
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--mariadb") maria = args[i + 1];
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => new Session(client, maria).Run());
        }
    }
}
