using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KGnItmedBD.Tests
{
    /// <summary>
    /// Runs the stand-in server of stubs/KGnItmedServer under mono on a free port of localhost,
    /// keeps what it logs, and can restart it on the same port.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public string Puerto { get; }
        private Process proceso;
        private readonly List<string> registro = new List<string>();

        public ServidorFixture()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the server can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Puerto = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Iniciar();
        }

        private void Iniciar()
        {
            var exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/KGnItmedServer/bin/Debug/net48/KGnItmedServer.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // Cleared so that the wait for "escuchando" below matches the new process, not the one
            // from before a restart.
            lock (registro)
                registro.Clear();
            proceso = Process.Start(info);
            // Data is null when the output ends.
            proceso.OutputDataReceived += (s, e) => { lock (registro) registro.Add(e.Data ?? ""); };
            proceso.BeginOutputReadLine();
            if (!Registro("escuchando"))
                throw new InvalidOperationException("El servidor no inicio");
        }

        /// <summary>True once a line that the server logged contains texto (waits up to 20 s).</summary>
        public bool Registro(string texto)
        {
            // 200 tries of 100 ms each give the 20 s limit.
            for (int i = 0; i < 200; i++)
            {
                lock (registro)
                    if (registro.Exists(l => l.Contains(texto)))
                        return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            // Closing stdin ends the server's ReadLine loop so that it closes its host and exits;
            // it is killed if that takes longer than 10 s.
            proceso.StandardInput.Close();
            if (!proceso.WaitForExit(10000))
                proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
