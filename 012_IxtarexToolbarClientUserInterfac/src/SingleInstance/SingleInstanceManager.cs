/*
 * Keeps a single running copy of the application by holding a named mutex keyed on this class's
 * full name. A later copy finds the mutex already taken, sends a show request over a named pipe
 * with the same name, and shuts down. The first copy runs a listener thread that accepts one pipe
 * connection at a time. It raises SubsequentLoad for a show request and stops when it gets the
 * exit request, which the first copy sends to itself as the application exits. Construct this once
 * at startup, then call EnsureFirstInstance.
 */
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Ixtarex.Toolbar.Client.UserInterface.SingleInstance
{
    internal class SingleInstanceManager
    {
        private const string ExitMessage = "--STOP--";
        private const string ShowMessage = "--SHOW--";
        /// <summary>
        /// One name serves as both the mutex name and the pipe name, so every copy of the
        /// application finds the same objects.
        /// </summary>
        private static readonly string NameIdentifier = typeof(SingleInstanceManager).FullName;
        private readonly bool _isFirstInstance;
        private readonly Mutex _mutex;

        /// <summary>
        /// Raised on the listener thread, not the UI thread, so handlers that touch WPF elements
        /// must marshal to the dispatcher.
        /// </summary>
        public EventHandler? SubsequentLoad;

        public SingleInstanceManager()
        {
            // Asks to own the mutex at creation. The out flag is true only when this call created
            // it, which marks this process as the first copy.
            this._mutex = new Mutex(true, NameIdentifier, out this._isFirstInstance);
        }

        public void EnsureFirstInstance(App application)
        {
            // For a later copy: release its mutex handle, ask the first copy to show itself, and
            // shut down this one.
            if (!this._isFirstInstance)
            {
                this._mutex.Dispose();
                WriteToServer(ShowMessage);
                application.Shutdown(0);
                return;
            }

            // The listener thread is a foreground thread, which is the default for new Thread, so
            // it would keep the process alive. Sending ExitMessage to our own pipe wakes
            // WaitForConnection and ends the loop. The handler then waits one second before exit
            // continues.
            application.Exit += (_, _) =>
                                {
                                    this._mutex.Dispose();
                                    WriteToServer(ExitMessage);
                                    Thread.Sleep(TimeSpan.FromSeconds(1));
                                };
            this.StartListening();
        }

        private void StartListening()
        {
            var thread = new Thread(() =>
                                    {
                                        // Each pass creates a fresh single-connection server.
                                        // ReadToEnd returns once the client disposes its end after
                                        // writing.
                                        while (true)
                                        {
                                            try
                                            {
                                                using (var pipeServer = new NamedPipeServerStream(NameIdentifier))
                                                {
                                                    pipeServer.WaitForConnection();

                                                    using (var textReader = new StreamReader(pipeServer))
                                                    {
                                                        var message = textReader.ReadToEnd();

                                                        if (ExitMessage.Equals(message))
                                                        {
                                                            // Returning ends the thread, which stops the
                                                            // listener after the exit request.
                                                            return;
                                                        }

                                                        if (ShowMessage.Equals(message))
                                                        {
                                                            this.SubsequentLoad?.Invoke(this, EventArgs.Empty);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Errors go only to debug output, and the loop goes
                                                // on to accept the next connection.
                                                System.Diagnostics.Debug.WriteLine(ex.Message);
                                            }
                                        }
                                    });
            thread.Start();
        }

        private static void WriteToServer(string value)
        {
            try
            {
                using (var pipeClient = new NamedPipeClientStream(NameIdentifier))
                {
                    // Waits up to 2000 ms (2 seconds × 1000) for a server. If none answers,
                    // Connect throws, the catch below takes it, and the message is never sent.
                    pipeClient.Connect((int)TimeSpan.FromSeconds(2).TotalMilliseconds);

                    if (pipeClient.IsConnected)
                    {
                        using (var textWriter = new StreamWriter(pipeClient))
                        {
                            textWriter.Write(value);
                            textWriter.Flush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }
    }
}
