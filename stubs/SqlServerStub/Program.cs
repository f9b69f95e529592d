// Stand-in for SQL Server, which can't be had here: not SQL Server, only what DrawLogo's /D job needs.
// It speaks the few TDS messages that System.Data.SqlClient sends to call a stored procedure
// (PRELOGIN, LOGIN7 with no login check, RPC), with no encryption, no MARS and no parameters,
// and answers a call of procedure NAME with the rows of FOLDER/NAME.tsv.
// Start: mono SqlServerStub.exe PORT FOLDER (listens on 127.0.0.1:PORT).
// NAME.tsv: tab-separated; first line one "column type" per column, type int, nvarchar or bit (1 or 0);
// then one row per line; an empty cell is NULL.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DrawLogo.SqlServerStub
{
    /// <summary>
    /// A call to a procedure with no NAME.tsv makes File.ReadAllLines throw FileNotFoundException,
    /// an IOException, so Serve only logs it and closes the connection; SQL Server would instead
    /// send an ERROR token saying the procedure was not found.
    /// </summary>
    public class Program
    {
        private const int PACKET_SIZE = 4096;
        private static readonly byte[] COLLATION = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("En écoute sur 127.0.0.1:{0}, données dans {1}.", args[0], args[1]);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, args[1])).Start();
            }
        }

        private static void Serve(TcpClient client, string folder)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        MemoryStream answer = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(answer);

                        if (type == 0x12)
                        {
                            // PRELOGIN: VERSION (6 bytes at offset 11), ENCRYPTION (1 byte at offset 17) = 0x02, not supported
                            writer.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
                        }
                        else if (type == 0x10)
                        {
                            WriteLogin(writer);
                        }
                        else if (type == 0x03)
                        {
                            WriteRows(writer, message, folder);
                        }

                        // Any other message type, such as a SQL batch or an attention, gets one
                        // empty tabular result packet with no tokens, where SQL Server would
                        // answer with result, DONE or error tokens.
                        WritePackets(stream, answer.ToArray());
                    }
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("Erreur : {0}", e.Message);
            }
        }

        private static void WriteLogin(BinaryWriter writer)
        {
            byte[] progName = Encoding.Unicode.GetBytes("SqlServerStub");

            // LOGINACK: interface SQL, TDS 7.4, program name and version
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + progName.Length + 4));
            writer.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(progName.Length / 2) });
            writer.Write(progName);
            writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });

            // ENVCHANGE: collation, then packet size
            writer.Write((byte)0xE3);
            writer.Write((ushort)(1 + 1 + COLLATION.Length + 1));
            writer.Write(new byte[] { 7, (byte)COLLATION.Length });
            writer.Write(COLLATION);
            writer.Write((byte)0);

            string size = PACKET_SIZE.ToString();
            writer.Write((byte)0xE3);
            writer.Write((ushort)(1 + 2 * (1 + 2 * size.Length)));
            writer.Write((byte)4);
            WriteBVarChar(writer, size);
            WriteBVarChar(writer, size);

            WriteDone(writer, 0xFD, 0, 0);
        }

        private static void WriteRows(BinaryWriter writer, byte[] rpc, string folder)
        {
            // ALL_HEADERS, then the procedure's name as US_VARCHAR
            int offset = BitConverter.ToInt32(rpc, 0);
            string name = Encoding.Unicode.GetString(rpc, offset + 2, 2 * BitConverter.ToUInt16(rpc, offset));
            string[] lines = File.ReadAllLines(Path.Combine(folder, name + ".tsv"));
            string[][] columns = lines[0].Split('\t').Select(column => column.Split(' ')).ToArray();

            // COLMETADATA: user type, flags (nullable), TYPE_INFO, name
            writer.Write((byte)0x81);
            writer.Write((ushort)columns.Length);
            foreach (string[] column in columns)
            {
                writer.Write(0);
                writer.Write((ushort)0x0001);
                if (column[1] == "int")
                {
                    writer.Write(new byte[] { 0x26, 4 });
                }
                else if (column[1] == "bit")
                {
                    writer.Write(new byte[] { 0x68, 1 });
                }
                else
                {
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)8000);
                    writer.Write(COLLATION);
                }
                WriteBVarChar(writer, column[0]);
            }

            foreach (string line in lines.Skip(1))
            {
                string[] cells = line.Split('\t');
                writer.Write((byte)0xD1);
                for (int i = 0; i < columns.Length; i++)
                {
                    if (columns[i][1] == "nvarchar")
                    {
                        byte[] text = Encoding.Unicode.GetBytes(cells[i]);
                        writer.Write(cells[i].Length == 0 ? (ushort)0xFFFF : (ushort)text.Length);
                        writer.Write(text);
                    }
                    else if (cells[i].Length == 0)
                    {
                        writer.Write((byte)0);
                    }
                    else if (columns[i][1] == "int")
                    {
                        writer.Write((byte)4);
                        writer.Write(int.Parse(cells[i]));
                    }
                    else
                    {
                        writer.Write(new byte[] { 1, (byte)(cells[i] == "1" ? 1 : 0) });
                    }
                }
            }

            WriteDone(writer, 0xFE, 0x0010, lines.Length - 1);
        }

        private static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, long rowCount)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rowCount);
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header))
                {
                    return null;
                }
                byte[] body = new byte[(header[2] << 8 | header[3]) - header.Length];
                if (!ReadFully(stream, body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);

            type = header[0];
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            int count;
            while (read < buffer.Length)
            {
                if ((count = stream.Read(buffer, read, buffer.Length - read)) == 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }

        private static void WritePackets(Stream stream, byte[] data)
        {
            // tabular result packets (type 0x04), the last one flagged end of message
            int offset = 0;
            do
            {
                int size = Math.Min(PACKET_SIZE - 8, data.Length - offset);
                byte status = (byte)(offset + size == data.Length ? 1 : 0);
                stream.Write(new byte[] { 0x04, status, (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 }, 0, 8);
                stream.Write(data, offset, size);
                offset += size;
            }
            while (offset < data.Length);
        }
    }
}
