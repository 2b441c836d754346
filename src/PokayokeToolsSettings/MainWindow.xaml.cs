using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using Valvaria.Connection;
using Valvaria.Product;
using Valvaria.Product.Command.TW870R;
using Valvaria.IO;
using Valvaria.Product.Signal;
using PokayokeToolsSettings.Product.TW870;
using PokayokeToolsSettings.Connection;
using PokayokeToolsSettings.Connection.Core;
using PokayokeToolsSettings.Connection.Product;
using PokayokeToolsSettings.Connection.Interface;
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Control.Common;
using PokayokeToolsSettings.Control.Debug;
using PokayokeToolsSettings.Control.Pane;
using PokayokeToolsSettings.Control.Pane.Common;
using PokayokeToolsSettings.Control.Pane.TW870R;
using PokayokeToolsSettings.Control;
using PokayokeToolsSettings.Product;
using PokayokeToolsSettings.Product.TW870;
using PokayokeToolsSettings.Setting;
using PokayokeToolsSettings.TaskOrder;

namespace PokayokeToolsSettings
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DEBUG_FORCE_DISCONNECT_LPARAM = 0x9999;
        private const string DummyComPortName = "COM1";

        private static Valvaria.Product.Signal.TW800SignalMonitor TW800SignalMonitor = new Valvaria.Product.Signal.TW800SignalMonitor();

        private ApplicationSetting applicationSetting;
        private PokayokeToolsSettings.Control.DebugWindow debugWindow;
        private List<string> latestAvailableComPorts;
        private ConcurrentQueue<ITaskOrder> taskOrderQueue;
        private Task comPortWatchTask;
        private CancellationTokenSource comPortWatchTaskCancelTokenSource;
        private IConnection connection;
        private int reconnectTimerValue;
        private System.Windows.Threading.DispatcherTimer reconnectTimer;
        private Func<byte[], bool> temporaryCommandEvaluationFunc;
        private Func<byte[], bool> permanentCommandEvaluationFunc;
        private string lastNotifyString;
        private string settingFilepath;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int FlashWindowEx(ref MainWindow.FLASHWINFO pwfi);

        public ViewModel ViewModel { get; }

        private readonly object reconnectLock = new object();
        private readonly object temporaryCommandEvaluationFuncLock = new object();

        //Initialize
        public MainWindow()
        {
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            var comPortDefinitorList = Util.GetComPortDefinitions();
            var latestAvailableComPorts = comPortDefinitorList.Select(definition => definition.ComName).ToList();
            // Selects the first port whose device name matches the CP210x bridge. If none matches,
            // the first port is selected.
            var productEnabledIndex = comPortDefinitorList.FindIndex(definitions => definitions.DeviceName == Constants.DefaultComDeviceName);

            this.latestAvailableComPorts = latestAvailableComPorts.ToList();  //差分比較用のオブジェクト作成

            this.settingFilepath = System.IO.Path.Combine(Constants.ApplicationDataPath, Constants.ApplicationSettingFilename);

            this.applicationSetting = new ApplicationSetting();
            this.applicationSetting.LanguageCode = culture.Name;

            // This is set even when loading fails. A file that exists but cannot be read is then
            // never overwritten at startup; it is only overwritten on close.
            bool settingFileReaded = false;
            if (System.IO.File.Exists(this.settingFilepath))
            {
                try
                {
                    this.applicationSetting.Load(this.settingFilepath);
                }
                catch (Exception e)
                {
                    this.WriteToDebugWindow("Error: can not load application setting. [" + e.Message + "]");
                }
                settingFileReaded = true;
            }

            this.ViewModel = new ViewModel(this.applicationSetting.LanguageCode, latestAvailableComPorts, productEnabledIndex == -1 ? 0 : productEnabledIndex);

            this.lastNotifyString = String.Empty;

            InitializeComponent();

            // Command-line options need the named controls, so this must run after
            // InitializeComponent. It must also run before the hook and the watch task, because
            // the debug flags it sets change how ports are listed.
            ExecuteCommandLineOptions();

            this.ViewModel.Title = Constants.ApplicationName;
            // EnsureHandle creates the window handle before the window is shown, so device-change
            // messages are received right away.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).EnsureHandle());  //Create window handle.
            source.AddHook(WndProc); //Hook messages.

            //メニュー(画面)作成及び追加
            this.ViewModel.MenuItems.Add(new CustomizedTabItem(new Control.Pane.Common.TopPane(this)));
            // The second argument marks the version tab. It stays last while product tabs are
            // inserted in front of it.
            this.ViewModel.MenuItems.Add(new CustomizedTabItem(new VersionInformationPane(this), true));

            //初期タブ表示
            this.MainMenu.SelectedIndex = 0;

            //切断タイマー初期化
            this.CreateReconnectTimer();

            //定期監視スレッド開始
            this.StartWatchTask();

            //ウィンドウ起動時の情報を表示
            this.WriteToDebugWindow($"Debug Flags: {this.ViewModel.DebugFlags}");

            //データコンテキスト(バインド先)にViewModelを指定
            this.DataContext = this.ViewModel;

            // The first run writes out the default setting, which uses the current UI culture as
            // the language.
            if (!settingFileReaded)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(Constants.ApplicationDataPath);
                    this.applicationSetting.Save(this.settingFilepath);
                }
                catch (Exception e)
                {
                    this.WriteToDebugWindow("Error: can not save application setting. [" + e.Message + "]");
                }
            }
        }

        //スレッド間のイベント通信（送信側）
        public void RequestTaskOrder(ITaskOrder taskOrder)
        {
            this.taskOrderQueue.Enqueue(taskOrder);
        }

        public void SetDataReceivedHandlerToConnection(Func<byte[], bool> handler)
        {
            this.permanentCommandEvaluationFunc = handler;
        }

        //DebugWindowが無い場合はConsoleにメッセージを表示する
        public void WriteToDebugWindow(string debugMessage)
        {
            // Each message is always written to the console. The debug window receives it only
            // when that window is open, and it is updated through the dispatcher because callers
            // include background threads.
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ": " + debugMessage);
            if (this.debugWindow is null)
            {
                return;
            }

            Dispatcher.Invoke(
                () =>
            {
                this.ViewModel.AddDebugLog(debugMessage);
                this.debugWindow.ScrollToBottom();
            });
        }

        //切断タイマー初期化
        private void CreateReconnectTimer()
        {
            this.reconnectTimerValue = -1;
            this.reconnectTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, Dispatcher);
            this.reconnectTimer.Interval = new TimeSpan(0, 0, 1);
            this.reconnectTimer.Tick += (sender, ev) =>
            {
                // The watch thread holds the lock while it waits on this thread's dispatcher, so a
                // tick that finds the lock taken is skipped rather than block the UI thread.
                if (!Monitor.TryEnter(this.reconnectLock))
                {
                    return;
                }
                try
                {
                    if (0 <= this.reconnectTimerValue)
                    {
                        // The value is decremented inside the format call, so the message shows
                        // the seconds left after this tick. Starting from 10, the ticks display 9,
                        // 8 and so on down to 0, and then -1 on the final tick.
                        this.ViewModel.ModalMessage = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_WaitingReconnect"), this.ViewModel.ConnectedProduct.ProductTypeString, $"{--this.reconnectTimerValue}");
                        // The tick that takes the counter below zero ends the wait. The counter
                        // sits at -1 while no wait is running, so the check above keeps idle ticks
                        // from doing anything.
                        if (this.reconnectTimerValue < 0)
                        {
                            //再接続待機状態から抜け出して処理
                            if (this.ViewModel.ProcessType == ProcessType.WaitingReconnect
                                || this.ViewModel.ProcessType == ProcessType.WaitingReconnectCheckingNewOne
                                )
                            {
                                // The product name and the pending notice are captured first,
                                // because CloseConnection replaces ConnectedProduct and clears
                                // lastNotifyString.
                                var currentProductTypeString = this.ViewModel.ConnectedProduct.ProductTypeString;
                                var lastMessage = this.lastNotifyString;

                                this.CloseConnection();
                                this.WriteToDebugWindow($"reconnection timed out.");
                                this.ViewModel.ModalMessage = string.Empty;

                                this.ViewModel.UpdateComPorts(this.GetAvailableComPorts(), "");
                                // The port list is read again so that the next device-change
                                // message is compared against the current state rather than the
                                // state from before the disconnect.
                                this.latestAvailableComPorts = this.GetAvailableComPorts();

                                if (string.IsNullOrEmpty(lastMessage))
                                {
                                    lastMessage = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_ConnectionLost"), currentProductTypeString);
                                }

                                MessageBox.Show(lastMessage);
                                this.reconnectTimer.Stop();
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this.reconnectLock);
                }
            };
        }

        //最優先スレッド（管理）開始
        private void StartWatchTask()
        {
            this.taskOrderQueue = new ConcurrentQueue<ITaskOrder>();
            this.comPortWatchTaskCancelTokenSource = new CancellationTokenSource();
            this.comPortWatchTask = Task.Factory.StartNew(
                async () => //taskを戻り値とすることで完全な非同期として取り扱いとする
                {
                    while (true)
                    {
                        try
                        {
                            //キャンセル直後にリクエストのチェックを行う
                            if (this.comPortWatchTaskCancelTokenSource.IsCancellationRequested)
                            {
                                break;
                            }

                            //リクエストの確認
                            while (this.taskOrderQueue.TryDequeue(out var taskorder))
                            {
                                TaskType taskType = taskorder.TaskType;
                                switch (taskType)
                                {
                                    //接続済み製品のチェック
                                    case TaskType.CheckConnectedProduct:
                                        {
                                            this.WriteToDebugWindow($"Checking...");
                                            var newConnection = this.CreateInitialConnection(this.connection); //Configure initial connection with specific COM port.
                                            var newProduct = await this.IdentifyConnectedProductAsync(newConnection); //test connection and identify connected product.
                                            this.WriteToDebugWindow($"NewProduct: {newConnection.ToString()} / {newProduct.ToString()}");
                                            lock (this.reconnectLock)
                                            {
                                                // This runs on the watch thread under reconnectLock.
                                                // Otherwise the timer tick could time the wait out
                                                // while this check is deciding whether the same
                                                // device came back. A tick meanwhile is skipped, so
                                                // the Dispatcher.Invoke below cannot deadlock.
                                                if (this.ViewModel.ConnectedProduct.IsSame(newProduct))
                                                {
                                                    this.WriteToDebugWindow($"Connected product is SAME. {this.ViewModel.ConnectedProduct} vs {newProduct}");
                                                    //再接続が許可されている時の処理
                                                    if (this.ViewModel.ProcessType == ProcessType.WaitingReconnectCheckingNewOne)
                                                    {
                                                        // The timer, the ViewModel and the connection swap
                                                        // are all touched on the UI thread, so the
                                                        // dispatcher is used here.
                                                        this.Dispatcher.Invoke(() =>
                                                        {
                                                            this.WriteToDebugWindow($"Reconnected.");
                                                            this.reconnectTimer.Stop();
                                                            this.ViewModel.ConnectedProduct = newProduct;
                                                            this.connection = newConnection;
                                                            this.SetupConnection(newConnection, newProduct);
                                                            this.ViewModel.ProcessType = ProcessType.Waiting;
                                                        });
                                                        NotifyEvent(new ApplicationEvent(EventCode.ProductReconnected, this, this));
                                                    }
                                                }
                                                else
                                                {
                                                    this.WriteToDebugWindow($"Connected product is NOT SAME. {this.ViewModel.ConnectedProduct} vs {newProduct}");
                                                    if (this.ViewModel.ProcessType == ProcessType.WaitingReconnectCheckingNewOne)
                                                    {
                                                        // A different product on the returning port drops
                                                        // the state back to plain waiting. The countdown
                                                        // keeps running, and a later port arrival can
                                                        // trigger another check.
                                                        this.ViewModel.ProcessType = ProcessType.WaitingReconnect;
                                                    }

                                                    try
                                                    {
                                                        // The probe connection belongs to a device that is
                                                        // not accepted, so it is closed. A failure to close
                                                        // must not stop the rest of the queue being
                                                        // processed.
                                                        newConnection.Close();
                                                    }
                                                    catch
                                                    {
                                                        //Nop
                                                    }
                                                }
                                            }

                                            taskorder.SetDone(PokayokeToolsSettings.TaskOrder.TaskStatus.Completed);
                                            break;
                                        }

                                    case TaskType.ExecuteCommand:
                                        if (taskorder is CommandTaskOrder commandTask)
                                        {
                                            try
                                            {
                                                lock (this.temporaryCommandEvaluationFuncLock)
                                                {
                                                    if (commandTask.CommandEvaluationFunc is not null)
                                                    {
                                                        // The handler is installed under the lock because
                                                        // OnReceive reads it from the serial receive thread.
                                                        // It wraps the command's own evaluator so that
                                                        // evaluator also receives the task order.
                                                        this.temporaryCommandEvaluationFunc = (receivedByte) => commandTask.CommandEvaluationFunc(receivedByte, commandTask);
                                                    }

                                                    //コマンド結果入力を強制終了させる場合
                                                    if (this.ViewModel.IsDebugFlagEnabled(DebugFlags.DebugAllCommandSucessful))
                                                    {
                                                        // These debug flags settle the result before the
                                                        // command runs, and the replacement handler ignores
                                                        // whatever the device answers.
                                                        commandTask.SetDone(PokayokeToolsSettings.TaskOrder.TaskStatus.Completed); //どんな場合でも強制完了
                                                        this.temporaryCommandEvaluationFunc = (receivedByte) => { return true; };
                                                    }
                                                    //コマンド結果入力を強制終了させる場合
                                                    else if (this.ViewModel.IsDebugFlagEnabled(DebugFlags.DebugAllCommandFailed))
                                                    {
                                                        commandTask.SetDone(PokayokeToolsSettings.TaskOrder.TaskStatus.UnknownError); //どんな場合でも強制完了
                                                        this.temporaryCommandEvaluationFunc = (receivedByte) => { return false; };
                                                    }
                                                }

                                                commandTask.Run((commandBytes, myTaskOrder) =>
                                                {
                                                    this.SendToConnection(commandBytes as byte[]);
                                                    return true;
                                                });
                                                this.WriteToDebugWindow($"Executed!!: {commandTask.TaskStatus}");
                                            }
                                            finally //コマンド受信抜けた状態は保証
                                            {
                                                lock (this.temporaryCommandEvaluationFuncLock)
                                                {
                                                    this.temporaryCommandEvaluationFunc = null;
                                                }
                                            }
                                        }
                                        break;

                                    case TaskType.NotifyToUserWhenEnded:
                                        this.lastNotifyString = taskorder.ArgumentValue.ToString();
                                        taskorder.SetDone(PokayokeToolsSettings.TaskOrder.TaskStatus.Completed);
                                        break;
                                }
                            }
                        }
                        catch (System.Exception e1)
                        {
                            Console.WriteLine(e1.Message);
                        }

                        // The 50 ms pause sets how often the queue is polled. The loop only exits
                        // through cancellation, which is checked at the top of each pass.
                        Thread.Sleep(50); //sleep 50msec
                    }
                },
                this.comPortWatchTaskCancelTokenSource.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        //Stop watch thread.
        private void StopWatchTask()
        {
            if (this.comPortWatchTaskCancelTokenSource is not null)
            {
                this.comPortWatchTaskCancelTokenSource.Cancel();
            }
        }

        //Send data process.
        private void SendToConnection(byte[] data)
        {
            if (this.connection is not null)
            {
                this.WriteToDebugWindow("SendToConnection: " + Util.ByteToString(data) + "(" + BitConverter.ToString(data) + ")");
                this.connection.Send(data);
            }
        }

        public void BlinkWindow()
        {
            var fInfo = new FLASHWINFO();

            fInfo.cbSize = Convert.ToUInt32(System.Runtime.InteropServices.Marshal.SizeOf(fInfo));
            fInfo.hwnd = new WindowInteropHelper(this).Handle;
            // A flag value of 3 flashes both the caption and the taskbar button, three times. A
            // timeout of 0 uses the default blink rate.
            fInfo.dwFlags = 3; // FLASHW_ALL
            fInfo.uCount = 3;
            fInfo.dwTimeout = 0;

            FlashWindowEx(ref fInfo);
        }

        //Language has been changed.
        public void LanguageChanged()
        {
            NotifyEvent(new ApplicationEvent(EventCode.LanguageChanged, this, this));
            this.applicationSetting.LanguageCode = this.ViewModel.Language;
        }

        //Notify events
        public void NotifyEvent(ApplicationEvent ev)
        {
            this.WriteToDebugWindow($"NotifyEvent: {ev.Code}");

            foreach (var menuItem in this.ViewModel.MenuItems)
            {
                menuItem.EventOccurred(ev);
            }
        }

        //force mode: connect product
        public void ForceConnectProduct()
        {
            var handled = false;
            //Fake detection of COM port.
            WndProc(IntPtr.Zero, WM_DEVICECHANGE, (IntPtr)DBT_DEVICEARRIVAL, (IntPtr)0, ref handled);
        }

        //force disconnect product
        public void ForceDisconnectProduct()
        {
            var handled = false;
            //Fake detection of COM port.
            WndProc(IntPtr.Zero, WM_DEVICECHANGE, (IntPtr)DBT_DEVICEREMOVECOMPLETE, (IntPtr)DEBUG_FORCE_DISCONNECT_LPARAM, ref handled);
        }

        //check COM port available
        private bool IsComPortsUpdated(IEnumerable<string> comPorts)
        {
            // Order matters here. The same ports listed in a different order count as a change.
            return !this.latestAvailableComPorts.SequenceEqual(comPorts);
        }

        //Close connection, and clean up viewmodel.
        private void CloseConnection()
        {
            try
            {
                this.connection.Close();
            }
            finally
            {
                // The monitor handler belongs to the closed connection.
                this.SetDataReceivedHandlerToConnection(null);

                //画面状態変化部分
                this.ViewModel.ConnectionStatus = PokayokeToolsSettings.Connection.Enum.ConnectionStatus.Disconnected;
                this.ViewModel.ConnectedProduct = new ProductBase();
                this.ViewModel.ProcessType = ProcessType.Waiting;

                //MainMenu.SelectedItemが消される前に選択状態の退避を行う
                int postEvent = (this.MainMenu.SelectedIndex == this.ViewModel.MenuItems.Count - 1) ? 1 : 0;

                //TopPaneを除く各タブの削除処理
                while (2 < this.ViewModel.MenuItems.Count)
                {
                    this.ViewModel.MenuItems[1].Dispose();
                    this.ViewModel.MenuItems.RemoveAt(1);
                }

                this.MainMenu.SelectedIndex = postEvent;

                //最終の通知メッセージを削除
                this.lastNotifyString = String.Empty;

                //ProductDisconnected呼び出しの順序について
                //画面更新をした上で呼び出すため
                //当処理直下に配置することで、製品に関連した画面更新が終了した状態で呼び出す
                NotifyEvent(new ApplicationEvent(EventCode.ProductDisconnected, this, this));
            }
        }

        //COM port watch (device change messages)
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                var eventId = wParam.ToInt32();
                this.WriteToDebugWindow($"System event called: {hwnd} / {msg} / {wParam}({wParam.ToString("x")}) / {lParam}({lParam.ToString("x")}) / {handled}");
                switch (eventId)
                {
                    case DBT_DEVICEARRIVAL:
                        {
                            var currentComPort = this.ViewModel.SelectedComPortName;
                            var availableComPorts = this.GetAvailableComPorts(); //新たな状態のCOMポート確定

                            //全く同じ状態なら何もしない
                            if (!this.IsComPortsUpdated(availableComPorts))
                            {
                                return IntPtr.Zero;
                            }
                            //ViewModelの最新状態を更新
                            this.latestAvailableComPorts = availableComPorts;

                            if (this.ViewModel.Connected)
                            {
                                //切断待機状態の場合は、ポートリセットを行う
                                if (this.ViewModel.ProcessType == ProcessType.WaitingReconnect)
                                {
                                    //新たなポートが発見されていない場合は、到着イベント以降待機を行う
                                    if (!availableComPorts.Any(comPort => comPort == currentComPort))
                                    {
                                        break; //break out of switch.
                                    }

                                    //新たなポートが発見された場合は、新たに発見されたポートを特定する
                                    this.ViewModel.ProcessType = ProcessType.WaitingReconnectCheckingNewOne;
                                    // The probe is limited to 2000 ms. Passing the old connection
                                    // makes the new one reuse its parameters, which means the same
                                    // port.
                                    var checkAsync = new ConnectedProductCheckTaskOrder(this.connection, 2000, null);    //2000msec限定の特殊コマンド
                                    this.RequestTaskOrder(checkAsync);           //再接続確認をリクエスト
                                    this.WriteToDebugWindow($"[{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}]: Connected product check task requested.");
                                }
                                else
                                {
                                    //接続状態以外はCOMポートの更新のみ行う
                                    this.ViewModel.UpdateComPorts(availableComPorts, currentComPort);
                                }
                            }
                            else
                            {
                                //接続状態以外はCOMポートの更新のみ行う
                                this.ViewModel.UpdateComPorts(availableComPorts, currentComPort);
                            }
                        }
                        break;

                    case DBT_DEVICEREMOVECOMPLETE:
                        {
                            var currentComPort = this.ViewModel.SelectedComPortName;
                            // A debug forced removal sends a special lParam that hides the
                            // selected port, so the list looks as though that device was
                            // unplugged.
                            var availableComPorts = this.GetAvailableComPorts(lParam == (IntPtr)DEBUG_FORCE_DISCONNECT_LPARAM); //削除指定されているcomポートは利用可能COMポートから除く

                            //全く同じ状態なら何もしない
                            if (!this.IsComPortsUpdated(availableComPorts))
                            {
                                return IntPtr.Zero;
                            }
                            //ViewModelの最新状態を更新
                            this.latestAvailableComPorts = availableComPorts;

                            if (this.ViewModel.Connected)
                            {
                                //切断待機中の場合はCOMポート切断（製品初期化前に千切られた場合以外）のイベントは無視
                                if ((this.ViewModel.ProcessType == ProcessType.WaitingReconnect)
                                    || (this.ViewModel.ProcessType == ProcessType.WaitingReconnectCheckingNewOne)
                                    )
                                {
                                    // A removal while already waiting for the device is ignored,
                                    // so the countdown is not restarted.
                                    return IntPtr.Zero;
                                }
                                else if (availableComPorts.All(comPort => comPort != currentComPort))
                                {
                                    this.WriteToDebugWindow($"Device disconnected. waiting reconnect.");
                                    this.ResetFocus();

                                    lock (this.reconnectLock)
                                    {
                                        // The device gets 10 one-second ticks to come back before
                                        // the connection is torn down.
                                        this.reconnectTimerValue = Constants.ReconnectWaitingTime;
                                        this.ViewModel.ModalMessage = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_WaitingReconnect"), this.ViewModel.ConnectedProduct.ProductTypeString, $"{this.reconnectTimerValue}");
                                        this.ViewModel.ProcessType = ProcessType.WaitingReconnect;
                                    }

                                    //Wating reconnect.
                                    this.reconnectTimer.Start();
                                    try
                                    {
                                        // Panes are notified before the port is closed, so they
                                        // can react while the connection object still exists.
                                        this.NotifyEvent(new ApplicationEvent(EventCode.ProductTemporaryDisconnected, this, this));
                                        this.connection.Close();
                                        this.WriteToDebugWindow($"Connection closed.(COM removed)");
                                    }
                                    catch (System.Exception e1)
                                    {
                                        this.WriteToDebugWindow($"Force disconnect failed. {e1.Message}.");
                                    }
                                }
                                else
                                {
                                    //接続状態以外はCOMポートの更新のみ行う
                                    this.ViewModel.UpdateComPorts(availableComPorts, currentComPort);
                                }
                            }
                            else
                            {
                                //接続状態以外はCOMポートの更新のみ行う
                                this.ViewModel.UpdateComPorts(availableComPorts, currentComPort);
                            }
                        }
                        break;
                }
            }

            return IntPtr.Zero;
        }

        //Application close event.
        private void MainWindowClosing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Inprogress...
            if (this.ViewModel.Inprogress && this.ViewModel.ProcessType != ProcessType.DoingBackgroundJob)
            {
                var closeText = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_CannotCloseWindowWhileInprogress"), this.ViewModel.ConnectedProduct.ProductTypeString);
                if (this.ViewModel.ProcessType == ProcessType.WaitingReconnect
                    || this.ViewModel.ProcessType == ProcessType.WaitingReconnectCheckingNewOne
                    )
                {
                    closeText = WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_CannnotCloseWindowWhileWaitingReconnect");
                }
                MessageBox.Show(closeText);
                e.Cancel = true;//Cancel close.
                return;
            }
            else
            {
                if (this.debugWindow is not null)
                {
                    this.debugWindow.Close();
                }

                foreach (var menuItem in this.ViewModel.MenuItems)
                {
                    menuItem.Dispose();
                }

                try
                {
                    //隠しフォルダを作成した上で、ファイルを作成することはできないため、フォルダは作成する
                    System.IO.Directory.CreateDirectory(Constants.ApplicationDataPath);
                    this.applicationSetting.Save(this.settingFilepath);
                }
                catch
                {
                    //Nop
                }

                this.StopWatchTask();
            }
        }

        //Application key down event.
        private void MainWindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Inprogress...
            if (this.ViewModel.Inprogress && this.ViewModel.ProcessType != ProcessType.DoingBackgroundJob)
            {
                e.Handled = true;
                return;
            }
        }

        //Get available COM port.
        private List<string> GetAvailableComPorts(bool hideSelectedComPort = false)
        {
            List<string> availableComPortList;
            if (this.ViewModel.IsDebugFlagEnabled(DebugFlags.DebugPort))
            {
                availableComPortList = new List<string>() { DummyComPortName };
            }
            else
            {
                availableComPortList = new Valvaria.Connection.Serial().AvailablePorts();
            }

            if (hideSelectedComPort)
            {
                availableComPortList = availableComPortList.Where(
                    comPort =>
                    {
                        return comPort != this.ViewModel.SelectedComPortName;
                    }
                ).ToList();
            }

            return availableComPortList;
        }

        //Create initial connection
        private IConnection CreateInitialConnection(string connectionString, bool affectViewModel = false)
        {
            var parameter = new InitialConnectionParameter(connectionString);
            return this.CreateInitialConnection(parameter, affectViewModel);
        }

        //Create initial connection
        private IConnection CreateInitialConnection(IConnection oldConnection, bool affectViewModel = false)
        {
            var parameter = new InitialConnectionParameter(oldConnection.ConnectionParameter);
            return this.CreateInitialConnection(parameter, affectViewModel);
        }

        //Create initial connection
        private IConnection CreateInitialConnection(InitialConnectionParameter parameter, bool affectViewModel = false)
        {
            if (this.ViewModel.IsDebugFlagEnabled(DebugFlags.DebugPort))
            {
                parameter.ConnectionType = ConnectionType.Dummy;
            }

            //Create connection.
            IConnection connection = CoreConnectionFactory.Create(parameter);

            if (affectViewModel)
            {
                this.ViewModel.ConnectionStatus = PokayokeToolsSettings.Connection.Enum.ConnectionStatus.Connecting;
            }

            // A dummy connection is never opened. A real port that fails to open still gets its
            // handlers and is returned; the failure only shows in the ViewModel status.
            if (!(connection is DummyConnection) && !connection.Open())
            {
                if (affectViewModel)
                {
                    this.ViewModel.ConnectionStatus = PokayokeToolsSettings.Connection.Enum.ConnectionStatus.Disconnected;
                }
            }

            connection.MarkInitialized();

            connection.OnReceive = (receivedBytes) =>
            {
                this.WriteToDebugWindow("Received[" + receivedBytes.Length.ToString("D3") + "]: " + Util.ByteToString(receivedBytes) + "(" + BitConverter.ToString(receivedBytes) + ")");
                // Replies go to the one-off command handler first and then to the long-lived
                // monitor handler. Either handler may be null.
                this.temporaryCommandEvaluationFunc?.Invoke(receivedBytes); //製品初期化中の単発的なコマンド
                this.permanentCommandEvaluationFunc?.Invoke(receivedBytes); //監視状態の継続的なコマンド
            };

            connection.OnSend = (sendBytes) =>
            {
                this.WriteToDebugWindow("Sended[" + sendBytes.Length.ToString("D3") + "]  : " + Util.ByteToString(sendBytes) + "(" + BitConverter.ToString(sendBytes) + ")");
            };

            return connection;
        }

        //Configure serial port with identified device.
        private void SetupConnection(IConnection con, PokayokeToolsSettings.Product.IProduct product)
        {
            switch (product.ProductType)
            {
                case PokayokeToolsSettings.Product.ProductType.TW870REXP:
                case PokayokeToolsSettings.Product.ProductType.TW870R:
                case PokayokeToolsSettings.Product.ProductType.TW870REXL:
                    if (product is PokayokeToolsSettings.Product.TW870.TW870R tw870r)
                    {
                        if (tw870r.IsMonitorMode()) //If mode is TX/RX setting mode, call convert sequence.
                        {
                            //Configure "serial data stream converter" which convert serial data stream to signal monitor.
                            StreamConverter streamConverter = new StreamConverter(new List<StreamFormat>() { TW800SignalMonitor });

                            // In monitor mode, incoming bytes are buffered until the
                            // signal-monitor frames are complete. Every complete frame is sent to
                            // all tabs as a MonitorSignalReceived event.
                            this.SetDataReceivedHandlerToConnection((receivedBytes) =>
                            {
                                streamConverter.Write(receivedBytes);
                                List<StreamConverter.FoundStream> streamList = streamConverter.GetList();
                                // Frames already handed out are flushed so they are not sent again
                                // when the next chunk of bytes arrives.
                                streamConverter.FlushList();

                                foreach (var foundStream in streamList)
                                {
                                    if (foundStream.Is(TW800SignalMonitor))
                                    {
                                        var signalMonitorStatus = new Valvaria.Product.Signal.TW800SignalMonitor(foundStream.Bytes);

                                        //モニタリングのため、状態（記録）には残さない
                                        var applicationEvent = new ApplicationEvent(EventCode.MonitorSignalReceived, signalMonitorStatus, this);
                                        foreach (var menuItem in this.ViewModel.MenuItems)
                                        {
                                            menuItem.EventOccurred(applicationEvent);
                                        }
                                    }
                                }

                                return true;
                            });
                        }
                        else if (tw870r.IsSoftwareUpdateMode())
                        {

                        }
                    }
                    break;
            }
        }

        //Connect button has been clicked.
        private async void ConnectButtonClicked(object sender, RoutedEventArgs e)
        {

            if (!this.ViewModel.Connected) //If connectFlg is false, program try connect.
            {
                //Check if serial port name has been defined.
                string comPortName = this.ViewModel.SelectedComPortName;
                // A connection attempt needs a selected port name. Otherwise the user is told no
                // port is selected and nothing else happens.
                if (string.IsNullOrEmpty(comPortName))
                {
                    MessageBox.Show(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_ComPortIsNotSelected"));
                    return;
                }

                IProduct initializedProduct = null;

                try
                {
                    //Configure initial connection with specific COM port.
                    IConnection initialConnection = this.CreateInitialConnection(comPortName, true);

                    //test connection and identify connected product.
                    initializedProduct = await this.IdentifyConnectedProductAsync(initialConnection);

                    //test connection and disconnect after clear timeout queue.
                    if ((initializedProduct.ProductType == PokayokeToolsSettings.Product.ProductType.None)
                        || (initializedProduct.ProductType == PokayokeToolsSettings.Product.ProductType.NotDefined)
                        )
                    {
                        //Test connection is failed. Close serial port.
                        initialConnection.Close();
                        // The exception goes to the catch block below, which shows the user the
                        // shared connection-error message and resets the status to Disconnected.
                        throw (new Exception("Product is not supported."));
                    }
                    else
                    {
                        //Test connection is succeeded. Configure connection to setup.
                        this.SetupConnection(initialConnection, initializedProduct);
                        this.connection = initialConnection;
                        this.ViewModel.ConnectionStatus = PokayokeToolsSettings.Connection.Enum.ConnectionStatus.Initialized;
                        this.ViewModel.ConnectedProduct = initializedProduct;
                        this.WriteToDebugWindow($"Product connected: {initializedProduct}");
                        NotifyEvent(new ApplicationEvent(EventCode.ProductConnected, this, this));
                    }
                }
                catch (Exception ex)
                {
                    this.WriteToDebugWindow($"Connection error: {ex.Message}");
                    MessageBox.Show(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_ProductConnectionError"), WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("Error"));
                    this.ViewModel.ConnectionStatus = PokayokeToolsSettings.Connection.Enum.ConnectionStatus.Disconnected;
                    return;
                }

                var menuItems = this.GetMenuItems(initializedProduct);
                // Product tabs are inserted starting at index 1, so the top pane stays first and
                // the version tab stays last. CloseConnection relies on this order.
                int position = 1;
                foreach (var menuItem in menuItems)
                {
                    this.ViewModel.MenuItems.Insert(position++, menuItem);
                }
            }
            else //If connectFlg is true, program tries to close port.
            {
                this.CloseConnection();
            }

            this.WriteToDebugWindow($"Product {(this.ViewModel.Connected ? "Connected" : "Disconnected")}: {this.ViewModel.Connected}");
        }

        //Generate menu items.
        private List<CustomizedTabItem> GetMenuItems(PokayokeToolsSettings.Product.IProduct product)
        {
            List<CustomizedTabItem> menuItems = new List<CustomizedTabItem>();
            List<IPane> paneItems = new List<IPane>();

            //各製品に合わせて画面を追加
            if (product is PokayokeToolsSettings.Product.TW870.TW870R)
            {
                paneItems.Add(new ChannelSettingPane(this));
                paneItems.Add(new MaxTransmissionSettingPane(this));
                paneItems.Add(new MonitorPane(this));

                paneItems.Add(new UpdatePane(this));
            }

            foreach (var paneItem in paneItems)
            {
                if (paneItem.CanVisible(product))
                {
                    menuItems.Add(new CustomizedTabItem(paneItem));
                }
            }

            return menuItems;
        }

        //Identify connected COM port product.
        private async Task<IProduct> IdentifyConnectedProductAsync(IConnection initialConnection)
        {
            IProduct product = null;

            //ドメイン層の確認は認識関係を省くため意図的に行わないものとしている（製品名称はそのまま表示で問題ないと考えている）
            if (this.ViewModel.IsDebugFlagEnabled(DebugFlags.DebugProduct))
            {
                // With the debug product flag set, a product that is already connected is reused,
                // so a reconnect check treats it as the same product.
                if (this.ViewModel.ConnectedProduct.ProductType != PokayokeToolsSettings.Product.ProductType.NotDefined)
                {
                    product = this.ViewModel.ConnectedProduct;
                }
                else //user default product
                {
                    product = new TW870REXL(
                        "TW-870R-EXL",
                        "018890000A",
                        "1.00",
                        OperationMode.TransmitterSetting,
                        Valvaria.Product.Command.TW870R.MaxTransmissionCount.Sixteen,
                        new List<int>() { 3, 20, 40, 60 }
                    );
                }
            }
            else
            {
                product = await ProductFactory.IdentifyConnectedProduct(initialConnection, this);
            }

            return product;
        }

        public void ResetFocus()
        {
            DependencyObject current = Keyboard.FocusedElement as DependencyObject;

            if (current is not null)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(current), null);
            }
            Focus();
        }

        //Execute command lines option.
        private void ExecuteCommandLineOptions()
        {
            var args = Environment.GetCommandLineArgs();
            if (1 < args.Length)
            {
                this.WriteToDebugWindow("Application bootup.");
                this.WriteToDebugWindow("Process command line options...");

                if (args.Any(option => this.IsOptionArgumentMatched(option, Constants.DebugWindowEnabledArgument)))
                {
                    this.ViewModel.DebugFlags |= DebugFlags.DebugWindow;
                    this.debugWindow = new PokayokeToolsSettings.Control.DebugWindow();
                    this.debugWindow.Closed += (sender, ev) =>
                    {
                        this.debugWindow = null;
                    };
                    this.debugWindow.DataContext = this.ViewModel;
                    this.debugWindow.Show();
                    this.debugWindow.Left = this.debugWindow.Left + 900;
                    this.WriteToDebugWindow("Command line option: Debug window enabled.");
                }

                if (args.Any(option => this.IsOptionArgumentMatched(option, Constants.DebugMenuEnabledArgument)))
                {
                    this.ViewModel.DebugFlags |= DebugFlags.DebugMenu;
                    this.WriteToDebugWindow("Command line option: Debug menu enabled.");
                    this.DebugMenu.Visibility = Visibility.Visible;
                    this.DebugMenu.ConnectMainWindow(this);
                }

                if (args.Any(option => this.IsOptionArgumentMatched(option, Constants.UseDummyComPortArgument)))
                {
                    this.ViewModel.DebugFlags |= DebugFlags.DebugPort;
                    this.WriteToDebugWindow("Command line option: Dummy COM ports enabled.");
                    this.ViewModel.UpdateComPorts(new List<string>() { DummyComPortName }, "");
                    this.ViewModel.DebugFlags
                        |= DebugFlags.DebugProduct | DebugFlags.DebugProductType | DebugFlags.DebugProductSerialNo | DebugFlags.DebugProductVersion | DebugFlags.DebugProductOperationMode
                        ;
                }

                if (args.Any(option => this.IsOptionArgumentMatched(option, Constants.IgnoreFirmwareVersionCompatibleCheckArgument)))
                {
                    this.ViewModel.DebugFlags |= DebugFlags.DebugIgnoreVersionCompatible;
                    this.WriteToDebugWindow("Command line option: Ignore firmware version compatible check enabled.");
                }

                // The success option takes priority if both force options are given.
                if (args.Any(option => this.IsOptionArgumentMatched(option, Constants.AllCommandSuccessfulForceArgument)))
                {
                    this.ViewModel.DebugFlags |= DebugFlags.DebugAllCommandSucessful;
                    this.WriteToDebugWindow("Command line option: Force all command result succeful enabled.");
                }
                else if (args.Any(option => this.IsOptionArgumentMatched(option, Constants.AllCommandFailedForceArgument)))
                {
                    this.ViewModel.DebugFlags |= DebugFlags.DebugAllCommandFailed;
                    this.WriteToDebugWindow("Command line option: Force all command result failed enabled.");
                }
            }
        }

        private bool IsOptionArgumentMatched(string optionString, string definedOptionArgumentString)
        {
            return (optionString == definedOptionArgumentString) || (optionString == this.GetShortOptionArgumentString(definedOptionArgumentString));
        }

        private bool IsOptionArgumentContained(string optionString, string definedOptionArgumentString)
        {
            return optionString.Contains(definedOptionArgumentString) || optionString.Contains(this.GetShortOptionArgumentString(definedOptionArgumentString));
        }

        /// <summary>
        /// Builds the short form of an option: the first two letters of the first
        /// underscore-separated word plus the first letter of each later word. For example,
        /// "/debug_window" splits into "/debug" and "window" and gives "/dw". A word shorter than
        /// the letters taken makes Substring throw, so every segment of an option name must be long
        /// enough.
        /// </summary>
        private string GetShortOptionArgumentString(string definedOptionArgumentString)
        {
            var words = definedOptionArgumentString.Split('_');
            string shortString = "";
            for (int i = 0; i < words.Length; i++)
            {
                if (i == 0)
                {
                    shortString += words[i].Substring(0, 2);
                }
                else
                {
                    shortString += words[i].Substring(0, 1);
                }
            }

            return shortString;
        }

        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }
    }
}
