// The part the stand-in game servers share: a TCP listener on this machine's loopback, each connection's lines read on its own thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class TcpLineConnection
{
    public TcpClient Client;
    public StreamWriter Writer;
}

// Each line a connection sends is handled under the lock of Connections; a connection is closed when it ends or the server is disposed.
public abstract class TcpLineServer<T> : IDisposable where T : TcpLineConnection, new()
{
    readonly TcpListener _listener;
    protected readonly List<T> Connections = new List<T>();

    // Port 0 takes a free port.
    protected TcpLineServer(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    protected abstract void Handle(T connection, string line);

    // Called under the lock once the connection has gone.
    protected virtual void Closed(T connection)
    {
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var connection = new T { Client = _listener.AcceptTcpClient() };
                connection.Writer = new StreamWriter(connection.Client.GetStream()) { AutoFlush = true };
                lock (Connections) Connections.Add(connection);
                new Thread(() => Serve(connection)) { IsBackground = true }.Start();
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
        {
            // Disposed, before the first accept too (not listening).
        }
    }

    void Serve(T connection)
    {
        try
        {
            var reader = new StreamReader(connection.Client.GetStream());
            for (string line; (line = reader.ReadLine()) != null;)
            {
                lock (Connections) Handle(connection, line);
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
        }
        connection.Client.Close();
        lock (Connections)
        {
            Connections.Remove(connection);
            Closed(connection);
        }
    }

    protected static void Write(T to, string line)
    {
        try
        {
            to.Writer.WriteLine(line);
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
            // The connection's own thread removes it.
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        lock (Connections)
        {
            foreach (var connection in Connections) connection.Client.Close();
        }
    }
}
