// A stand-in for SQL Server, for trying and testing this project where no SQL Server can be had.
// It answers the SQL Server Browser's question for a named instance on UDP 127.0.0.1:1434 and
// speaks just enough of TDS on 127.0.0.1 for the calls that CheckCenter makes (PRELOGIN, LOGIN7,
// RPC sp_executesql), handing each statement with its parameters to SQLite. Any login is accepted.
// Usage: SqlServer <database file> [SQL files run when that file is new]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Program
    {
        private static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static string connectString;

        public static void Main(string[] args)
        {
            bool isNew = !File.Exists(args[0]);
            connectString = new SqliteConnectionStringBuilder { DataSource = args[0] }.ToString();
            if (isNew)
            {
                using (SqliteConnection conn = Open())
                {
                    for (int i = 1; i < args.Length; i++)
                    {
                        SqliteCommand cmd = conn.CreateCommand();
                        cmd.CommandText = File.ReadAllText(args[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() => Browse(port)) { IsBackground = true }.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection(connectString);
            conn.Open();
            return conn;
        }

        // SQL Server Browser: 0x04 and an instance name ask for the TCP port of that instance
        private static void Browse(int port)
        {
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            while (true)
            {
                IPEndPoint from = null;
                byte[] ask = udp.Receive(ref from);
                if (ask.Length < 2 || ask[0] != 0x04) continue;
                string instance = Encoding.ASCII.GetString(ask, 1, ask.Length - 1).TrimEnd('\0');
                byte[] text = Encoding.ASCII.GetBytes("ServerName;localhost;InstanceName;" + instance + ";IsClustered;No;Version;15.0.2000.5;tcp;" + port + ";;");
                byte[] answer = new byte[3 + text.Length];
                answer[0] = 0x05;
                BitConverter.GetBytes((ushort)text.Length).CopyTo(answer, 1);
                text.CopyTo(answer, 3);
                udp.Send(answer, answer.Length, from);
            }
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (SqliteConnection conn = Open())
                {
                    NetworkStream stream = client.GetStream();
                    byte type;
                    byte[] message;
                    while ((message = Receive(stream, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        if (type == 0x12) Prelogin(w);
                        else if (type == 0x10) LoginAck(w);
                        else if (type == 0x03) Execute(conn, message, w);
                        else Done(w, 0, 0);
                        w.Flush();
                        Send(stream, reply.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        // One message, which may span several packets; null once the client has gone
        private static byte[] Receive(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8) return null;
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        // Replies are packets of type 0x04; the last one carries the end-of-message bit
        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(4088, data.Length - offset);
                byte[] packet = new byte[8 + size];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, size);
                stream.Write(packet);
                offset += size;
            }
            while (offset < data.Length);
        }

        // VERSION and ENCRYPTION = 0x02 (not supported), so LOGIN7 comes in the clear
        private static void Prelogin(BinaryWriter w)
        {
            w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
        }

        private static void LoginAck(BinaryWriter w)
        {
            // ENVCHANGE 7: the collation, which the client needs before its first RPC
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(collation);
            w.Write((byte)0);
            // LOGINACK: SQL interface, TDS 7.4, program name and version
            string name = "SQL Server";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + name.Length * 2));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 0x04 });
            BVarchar(w, name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(w, 0, 0);
        }

        // RPC: ALL_HEADERS, 0xFFFF and the proc id of sp_executesql, option flags, then NVARCHAR
        // parameters: the statement, its declaration and the named values
        private static void Execute(SqliteConnection conn, byte[] message, BinaryWriter w)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message));
            r.ReadBytes(r.ReadInt32() - 4);
            r.ReadBytes(6);
            SqliteCommand cmd = conn.CreateCommand();
            for (int i = 0; r.BaseStream.Position < message.Length; i++)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadBytes(1 + 1 + 2 + 5);  // status, NVARCHAR, max length, collation
                int length = r.ReadUInt16();
                string value = length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                if (i == 0) cmd.CommandText = value;
                else if (i > 1) cmd.Parameters.AddWithValue(name, (object)value ?? DBNull.Value);
            }
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                long rows = reader.RecordsAffected;
                if (reader.FieldCount > 0)
                {
                    rows = 0;
                    w.Write((byte)0x81);
                    w.Write((ushort)reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        w.Write(0);
                        w.Write((ushort)0x01);
                        w.Write((byte)0xE7);
                        w.Write((ushort)8000);
                        w.Write(collation);
                        BVarchar(w, reader.GetName(i));
                    }
                    while (reader.Read())
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            byte[] value = reader.IsDBNull(i) ? null : Encoding.Unicode.GetBytes(reader.GetString(i));
                            w.Write((ushort)(value == null ? 0xFFFF : value.Length));
                            w.Write(value ?? new byte[0]);
                        }
                        rows++;
                    }
                }
                Done(w, 0x10, rows);
            }
        }

        private static void BVarchar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        private static void Done(BinaryWriter w, ushort status, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rows);
        }
    }
}
