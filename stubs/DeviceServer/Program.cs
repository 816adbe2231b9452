// Stand-in for the logging device's Wi-Fi server, which can't be had here. It serves one program at
// a time on 127.0.0.1: V5x live data packets (DAT44) of a descent at constant speed every 100 ms,
// and a trip-start packet (PAR22) in answer to the command XP22.
// Usage: DeviceServer [port [well [team [device [config [sensor]]]]]]
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceServer
{
    internal static class Program
    {
        const uint SIGNATURE_V5x = 0x78355549;
        const byte ET_WIFI_PAR22 = 0x20;
        const byte ET_WIFI_DAT44 = 0x40;
        const byte RA_DEPTH = 0x04;
        const byte CCL_DESCENT = 32;
        const byte SCALE_TENSION = 50;
        const int SPEED_M_PER_HOUR = 3600;
        const int MAX_DEPTH = 60;
        const int MAX_TENSION = 5000;

        static int Arg(string[] args, int index, int fallback)
        {
            return args.Length > index ? int.Parse(args[index]) : fallback;
        }

        static void Main(string[] args)
        {
            int port = Arg(args, 0, 5000);
            int sensor = Arg(args, 5, 1);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:{0}", port);

            while (true)
            {
                using (Socket client = listener.AcceptSocket())
                {
                    Console.WriteLine("Connected: {0}", client.RemoteEndPoint);
                    try
                    {
                        Serve(client, args, sensor);
                    }
                    catch (SocketException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    Console.WriteLine("Disconnected");
                }
            }
        }

        static void Serve(Socket client, string[] args, int sensor)
        {
            client.NoDelay = true;
            Stopwatch sinceConnect = Stopwatch.StartNew();
            byte[] buffer = new byte[256];
            string commands = string.Empty;

            while (true)
            {
                while (client.Poll(0, SelectMode.SelectRead))
                {
                    int count = client.Receive(buffer);
                    if (count == 0)
                    {
                        return;
                    }
                    commands += Encoding.ASCII.GetString(buffer, 0, count);
                }

                bool tripRequested = false;
                int end;
                while ((end = commands.IndexOf("\r\n")) >= 0)
                {
                    string command = commands.Substring(0, end);
                    commands = commands.Substring(end + 2);
                    Console.WriteLine("Command: {0}", command);
                    tripRequested |= command == "XP22";
                }

                // One packet per tick, as the program decodes one receive as one packet. After the
                // trip packet the data pauses for a second, so that the program's 500 ms display
                // timer finds the trip packet as the last one received.
                byte[] packet = tripRequested ? TripPacket(args, sensor) : DataPacket(sensor, sinceConnect.Elapsed.TotalSeconds);
                client.Send(Encoding.ASCII.GetBytes(Convert.ToBase64String(packet) + "\r\n"));
                Thread.Sleep(tripRequested ? 1000 : 100);
            }
        }

        static int UnixTime()
        {
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        static byte[] TripPacket(string[] args, int sensor)
        {
            byte[] packet = new byte[76];
            BitConverter.GetBytes(SIGNATURE_V5x).CopyTo(packet, 0);
            packet[4] = ET_WIFI_PAR22;
            packet[6] = SCALE_TENSION;
            BitConverter.GetBytes((ushort)sensor).CopyTo(packet, 14);
            BitConverter.GetBytes(Arg(args, 1, 101)).CopyTo(packet, 16);
            BitConverter.GetBytes(Arg(args, 2, 7)).CopyTo(packet, 32);
            BitConverter.GetBytes(UnixTime()).CopyTo(packet, 48);
            BitConverter.GetBytes(Arg(args, 3, 5001)).CopyTo(packet, 52);
            BitConverter.GetBytes(Arg(args, 4, 17)).CopyTo(packet, 56);
            BitConverter.GetBytes(MAX_TENSION).CopyTo(packet, 64);
            BitConverter.GetBytes(MAX_DEPTH).CopyTo(packet, 72);
            return packet;
        }

        static byte[] DataPacket(int sensor, double seconds)
        {
            float depth = (float)(seconds * SPEED_M_PER_HOUR / 3600);

            byte[] packet = new byte[40];
            BitConverter.GetBytes(SIGNATURE_V5x).CopyTo(packet, 0);
            packet[4] = ET_WIFI_DAT44;
            BitConverter.GetBytes(MAX_TENSION).CopyTo(packet, 8);
            BitConverter.GetBytes(MAX_DEPTH).CopyTo(packet, 12);
            BitConverter.GetBytes(UnixTime()).CopyTo(packet, 16);
            BitConverter.GetBytes(depth).CopyTo(packet, 20);
            // The cable's weight in kg grows with the depth.
            BitConverter.GetBytes(300 + (int)(20 * depth)).CopyTo(packet, 24);
            BitConverter.GetBytes((ushort)SPEED_M_PER_HOUR).CopyTo(packet, 28);
            packet[30] = depth > MAX_DEPTH ? RA_DEPTH : (byte)0;

            if (sensor == 1)
            {
                // Pressure in kPa: the atmosphere plus a column of water as deep as the device.
                BitConverter.GetBytes((float)(101.325 + 9.81 * depth)).CopyTo(packet, 32);
            }
            else if (sensor == 2)
            {
                BitConverter.GetBytes((ushort)(512 + 400 * Math.Sin(2 * Math.PI * seconds))).CopyTo(packet, 32);
            }

            packet[36] = CCL_DESCENT;
            return packet;
        }
    }
}
