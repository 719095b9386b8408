/*
 * Keeps one running instance per name. The first process to create the named mutex owns it and
 * listens on a named pipe of the same name. Any later process sends a show request over that pipe
 * and then exits. A received request is passed to the UI thread and published on the ReactiveUI
 * message bus under the "OnShowMainWindowCommand" contract.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ReactiveUI;

namespace Galbetor.Utility
{
    internal class SingletonApp
    {
        public string Name { get; protected set; }
        private readonly Mutex _mutex;
        private readonly Task _server_task;

        public SingletonApp(string name)
        {
            Name = name;
            // Requesting initial ownership means the first instance holds the mutex while this
            // object lives; is_new is false when another process already created it.
            _mutex = new Mutex(true, name, out var is_new);
            if (is_new)
            {
                _server_task = RunServerAsync(name);
            }
            else
            {
                // SendShowMessage ends the process, so in a second instance this constructor never
                // returns.
                SendShowMessage();
            }
        }

        ~SingletonApp()
        {
            _mutex.Dispose();
        }

        private async Task RunServerAsync(string pipeName)
        {
            try
            {
                var enc = new UTF8Encoding();

                while (true)
                {
                    // A single-instance, message-mode pipe is created per connection and disposed
                    // after it, so clients are served one at a time.
                    using (var server_pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                        1,
                        PipeTransmissionMode.Message,
                        PipeOptions.Asynchronous))
                    {
                        await server_pipe.WaitForConnectionAsync();

                        var buf = new byte[256];
                        // One read of up to 256 bytes is enough for the 15-byte request the client
                        // sends; any other text is ignored.
                        var ret = await server_pipe.ReadAsync(buf, 0, buf.Length);
                        if (ret > 0)
                        {
                            var message = enc.GetString(buf, 0, ret);

                            switch (message)
                            {
                                case "legion::show_ui":
                                    // Sends the bus message on the UI thread, with this instance
                                    // as the message and the command text as the contract.
                                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        MessageBus.Current.SendMessage(this, "OnShowMainWindowCommand");
                                    }));
                                    break;
                            }
                        }
                        else
                        {
                            // An empty read leaves the loop, so the server stops listening for
                            // good; any exception ends it the same way, silently.
                            break;
                        }

                        if (server_pipe.IsConnected)
                        {
                            server_pipe.Disconnect();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 引数で指定された名前付きパイププロセスにメッセージを送る
        /// </summary>
        public void SendShowMessage()
        {
            try
            {
                using (var s = new NamedPipeClientStream(".",
                    Name, // サーバーの名称
                    PipeDirection.Out, // 単方向にデータを送る
                    PipeOptions.None)) // オプション
                {
                    // Waits up to 1500 ms for the server; a timeout or any other failure is
                    // swallowed, and the process still exits with code 1005.
                    s.Connect(1500); // サーバーへのポーリング 1500msec
                    var enc = new System.Text.UTF8Encoding();
                    const string message = @"legion::show_ui";
                    var buf = enc.GetBytes(message);
                    s.Write(buf, 0, buf.Length );
                    s.Close();
                }
            }
            catch (Exception)
            {
            }

            Environment.Exit(1005); //既に起動していたら終了
        }
    }


}
