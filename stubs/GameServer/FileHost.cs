// Part of the stand-in for the game's login server, forward server and file host: the file host.
// A tiny HTTP responder: GET /PC/<file> answers the bytes of <data>/<file>, anything else 404.
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace GameServer
{
    public partial class Server
    {
        void ServeHttp(Socket socket)
        {
            using (socket)
            using (NetworkStream stream = new NetworkStream(socket))
            {
                try
                {
                    StringBuilder head = new StringBuilder();
                    int b;
                    while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0)
                    {
                        head.Append((char)b);
                    }
                    string[] request = head.ToString().Split(' ');
                    string path = request.Length > 1 ? System.Uri.UnescapeDataString(request[1]) : "";
                    string file = path.StartsWith("/PC/") ? path.Substring(4) : "";
                    string full = Path.Combine(Setting("data", "data"), file);
                    bool found = request[0] == "GET" && file.Length > 0 && file == Path.GetFileName(file) && File.Exists(full);
                    byte[] body = found ? File.ReadAllBytes(full) : new byte[0];
                    string status = found ? "200 OK" : "404 Not Found";
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: "
                        + body.Length + "\r\nConnection: close\r\n\r\n"));
                    stream.Write(body);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
