// Stand-in for the SharePoint content database on SQL Server: a small TDS server on 127.0.0.1
// that answers the two stored procedures PREPRole calls, proc_SecGetWebGroupByTitle and
// proc_SecListWebGroupMembership, from the groups in the site file.
// Usage: mono ContentDb.exe <site file> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Host;

namespace ContentDb
{
	public class ContentDbServer
	{
		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		private SiteFile site;

		public static void Main(string[] args)
		{
			Start(SiteFile.Load(args[0]), int.Parse(args[1]));
			Console.WriteLine("Content database stand-in on 127.0.0.1:" + args[1]);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Listens on 127.0.0.1 at the port and serves each connection on a thread of its own.
		/// </summary>
		public static void Start(SiteFile site, int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			ContentDbServer server = new ContentDbServer();
			server.site = site;
			Thread accept = new Thread(delegate ()
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					Thread serve = new Thread(delegate () { server.Serve(client); });
					serve.IsBackground = true;
					serve.Start();
				}
			});
			accept.IsBackground = true;
			accept.Start();
		}

		private void Serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					while (true)
					{
						int type;
						byte[] message = ReadMessage(stream, out type);
						if (message == null)
							return;
						MemoryStream reply = new MemoryStream();
						// Only messages of type 0x03 have their content read; every other type
						// gets a fixed reply, so whatever credentials a client sends are accepted,
						// unlike SQL Server, which checks them.
						if (type == 0x12)
							reply.Write(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 }, 0, 7);
						else if (type == 0x10)
							WriteLoginAck(reply);
						else if (type == 0x03)
							Answer(message, reply);
						else
							WriteDone(reply, 0);
						WriteMessage(stream, reply.ToArray());
					}
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Reads the packets of one message up to the one with the end bit; null when the client left.
		/// </summary>
		private static byte[] ReadMessage(Stream stream, out int type)
		{
			MemoryStream message = new MemoryStream();
			type = 0;
			while (true)
			{
				byte[] header = ReadExactly(stream, 8);
				if (header == null)
					return null;
				type = header[0];
				int length = (header[2] << 8) | header[3];
				byte[] body = ReadExactly(stream, length - 8);
				if (body == null)
					return null;
				message.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private static byte[] ReadExactly(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
					return null;
				read += n;
			}
			return buffer;
		}

		private static void WriteMessage(Stream stream, byte[] data)
		{
			int offset = 0;
			do
			{
				int size = Math.Min(4088, data.Length - offset);
				bool last = offset + size == data.Length;
				byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((size + 8) >> 8), (byte)((size + 8) & 0xFF), 0, 0, 1, 0 };
				stream.Write(header, 0, 8);
				stream.Write(data, offset, size);
				offset += size;
			} while (offset < data.Length);
			stream.Flush();
		}

		private static void WriteLoginAck(MemoryStream reply)
		{
			reply.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 }, 0, 11);
			byte[] name = Encoding.Unicode.GetBytes("ContentDb");
			BinaryWriter w = new BinaryWriter(reply);
			w.Write((byte)0xAD);
			w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
			w.Write((byte)0x01);
			w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			w.Write((byte)(name.Length / 2));
			w.Write(name);
			w.Write(new byte[] { 0x0B, 0x00, 0x00, 0x00 });
			WriteDone(reply, 0);
		}

		private static void WriteDone(MemoryStream reply, long rows)
		{
			BinaryWriter w = new BinaryWriter(reply);
			w.Write((byte)0xFD);
			w.Write((ushort)0x10);
			w.Write((ushort)0);
			w.Write(rows);
		}

		/// <summary>
		/// Parses the RPC request (procedure name and parameters) and writes its result set.
		/// </summary>
		private void Answer(byte[] message, MemoryStream reply)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(message));
			r.ReadBytes(r.ReadInt32() - 4);
			string proc = Encoding.Unicode.GetString(r.ReadBytes(r.ReadUInt16() * 2));
			r.ReadUInt16();
			Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			while (r.BaseStream.Position < r.BaseStream.Length)
			{
				string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
				r.ReadByte();
				args[name] = ReadValue(r);
			}

			List<object[]> rows = new List<object[]>();
			string[] columns;
			int intColumns;
			bool sameWeb = site.SiteId.Equals(args["@SiteId"]) && site.WebId.Equals(args["@WebId"]);
			// Only these two procedures are answered; any other name, or a parameter of a type
			// ReadValue does not take, throws IOException, which Serve handles by closing the
			// connection with no error reply, whereas SQL Server sends an error and keeps the
			// session open.
			if (proc == "proc_SecGetWebGroupByTitle")
			{
				columns = new string[] { "ID", "Title", "Description" };
				intColumns = 1;
				foreach (GroupData g in site.Groups)
					if (sameWeb && g.Title == (string)args["@Title"])
						rows.Add(new object[] { g.ID, g.Title, g.Description });
			}
			else if (proc == "proc_SecListWebGroupMembership")
			{
				columns = new string[] { "ID", "GroupId", "Name", "LoginName", "Email", "Notes" };
				intColumns = 2;
				foreach (GroupData g in site.Groups)
					if (sameWeb && Convert.ToInt32(args["@GroupId"]) == g.ID)
						foreach (SPUser user in g.Members)
							rows.Add(new object[] { site.Users.IndexOf(user) + 1, g.ID, user.Name, user.LoginName, user.Email, user.Notes });
			}
			else
				throw new IOException("Unknown procedure " + proc);

			WriteRows(reply, columns, intColumns, rows);
		}

		private static object ReadValue(BinaryReader r)
		{
			byte type = r.ReadByte();
			if (type == 0x24)
			{
				r.ReadByte();
				int length = r.ReadByte();
				return length == 0 ? null : (object)new Guid(r.ReadBytes(16));
			}
			if (type == 0x26)
			{
				r.ReadByte();
				int length = r.ReadByte();
				byte[] value = r.ReadBytes(length);
				return length == 0 ? null : (object)(length == 8 ? BitConverter.ToInt64(value, 0) : BitConverter.ToInt32(value, 0));
			}
			if (type == 0xE7)
			{
				r.ReadUInt16();
				r.ReadBytes(5);
				ushort length = r.ReadUInt16();
				return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
			}
			throw new IOException("Unsupported parameter type " + type);
		}

		/// <summary>
		/// Writes the result set: the first intColumns columns int, the rest nvarchar, then DONE.
		/// </summary>
		private static void WriteRows(MemoryStream reply, string[] columns, int intColumns, List<object[]> rows)
		{
			BinaryWriter w = new BinaryWriter(reply);
			w.Write((byte)0x81);
			w.Write((ushort)columns.Length);
			for (int i = 0; i < columns.Length; i++)
			{
				w.Write(0);
				w.Write((ushort)0x0001);
				if (i < intColumns)
					w.Write(new byte[] { 0x26, 0x04 });
				else
				{
					w.Write(new byte[] { 0xE7, 0x40, 0x1F });
					w.Write(Collation);
				}
				w.Write((byte)columns[i].Length);
				w.Write(Encoding.Unicode.GetBytes(columns[i]));
			}
			foreach (object[] row in rows)
			{
				w.Write((byte)0xD1);
				for (int i = 0; i < row.Length; i++)
				{
					if (i < intColumns)
					{
						w.Write((byte)0x04);
						w.Write((int)row[i]);
					}
					else if (string.IsNullOrEmpty((string)row[i]))
						w.Write((ushort)0xFFFF);
					else
					{
						byte[] text = Encoding.Unicode.GetBytes((string)row[i]);
						w.Write((ushort)text.Length);
						w.Write(text);
					}
				}
			}
			WriteDone(reply, rows.Count);
		}
	}
}
