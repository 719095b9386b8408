/*
 * Makes the WPF application run as a single instance by holding a named mutex, then initializes
 * Internationalization and copies recognized command-line options into CheckVersion fields.
 */
namespace JalnoVia
{
    using System;
    using System.Threading;
    using System.Windows;
    using Legion.Haller;

    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        public EventWaitHandle ProgramStarted { get; set; }

        /// <summary>
        /// Static, so the named mutex stays referenced while the application runs.
        /// </summary>
        private static Mutex useMutex;

        /// <summary>
        ///  起動処理
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Internationalization初期化
                Internationalization.Instance.Initialize();

                for (int i = 0; i < e.Args.Length; i++)
                {
                    // For "--device=abc", this gives "device=abc", so the key is "device" and the
                    // value is "abc"; the value is cut at any further '='.
                    var cmd = e.Args[i].Replace("--", string.Empty);
                    var cmdKey = cmd.Split('=')[0];
                    // An argument without '=' throws here, and the empty catch ends the loop, so
                    // later arguments are never read.
                    var cmdValue = cmd.Split('=')[1];
                    switch (cmdKey)
                    {
                        case "device":
                            CheckVersion.device_type = cmdValue;
                            break;
                        case "device_path":
                            CheckVersion.device_path = cmdValue;
                            break;
                        case "extra":
                            CheckVersion.extra = cmdValue;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <inheritdoc />
        protected override void OnStartup(StartupEventArgs e)
        {
            // 多重起動防止
            bool createdNew;
            string mutexName = "JalnoVia";
            useMutex = new Mutex(true, mutexName, out createdNew);
            // The creating thread already owns the mutex, so this zero-timeout wait fails only
            // when another process holds it.
            if (useMutex.WaitOne(0, false) == false)
            {
                Current.Shutdown();
            }

            base.OnStartup(e);
        }
    }
}
