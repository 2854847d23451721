// Stand-in for the game's match server: on UDP (127.0.0.1, port 7000 or the first argument) it pairs
// the two latest players that sent "find" and tells both "match" + "ip,port|ip,port", in one order.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

int port = args.Length > 0 ? int.Parse(args[0]) : 7000;
using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
Console.WriteLine("match server on 127.0.0.1," + port);
byte[] buffer = new byte[512];
IPEndPoint waiting = null;
while (true)
{
    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
    int length = socket.ReceiveFrom(buffer, ref from);
    IPEndPoint player = (IPEndPoint)from;
    if (Encoding.UTF8.GetString(buffer, 0, length) != "find" || player.Equals(waiting))
    {
        continue;
    }
    if (waiting == null)
    {
        waiting = player;
        continue;
    }
    byte[] match = Encoding.UTF8.GetBytes("match" + waiting.Address + "," + waiting.Port + "|" + player.Address + "," + player.Port);
    socket.SendTo(match, waiting);
    socket.SendTo(match, player);
    Console.WriteLine("paired " + waiting + " and " + player);
    waiting = null;
}
