/*
 * Runs a loopback HTTP server for tests on a background thread. The thread reads each request's
 * header lines, counts the request, then either sends the fixed response and closes, or keeps the
 * connection open. Dispose stops the listener, which ends the accept loop through the caught
 * exceptions, then closes the held connections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Favorizer.Tests
{
	/// <summary>
	/// A web site on this machine that answers every request with one body, or with a null content
	/// type holds every request open without answering.
	/// </summary>
	sealed class Site : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system choose a free port, which Url reads back after Start.
		/// </summary>
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly List<TcpClient> _held = new List<TcpClient>();
		public int Requests;

		public Site(string contentType, byte[] body)
		{
			_listener.Start();
			Thread thread = new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient client = _listener.AcceptTcpClient();
						StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
						// Reads header lines up to the blank line that ends them; any request body
						// is left unread.
						while (reader.ReadLine().Length > 0) { }
						Interlocked.Increment(ref Requests);
						if (contentType == null)
						{
							// Held connections stay open until Dispose closes them.
							_held.Add(client);
							continue;
						}
						byte[] head = Encoding.ASCII.GetBytes(string.Format(
							"HTTP/1.1 200 OK\r\nContent-Type: {0}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", contentType, body.Length));
						client.GetStream().Write(head, 0, head.Length);
						client.GetStream().Write(body, 0, body.Length);
						client.Close();
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
			});
			// A background thread does not keep the test process alive if a Site is never
			// disposed.
			thread.IsBackground = true;
			thread.Start();
		}

		public string Url
		{
			get { return "http://localhost:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/"; }
		}

		public void Dispose()
		{
			_listener.Stop();
			foreach (TcpClient client in _held)
				client.Close();
		}
	}
}
