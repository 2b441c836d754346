/*
 * Window state for the settings tool, raising change notices through Prism's BindableBase. Setting
 * ConnectionStatus drives Connected, and setting ProcessType both records the prior value and
 * drives Inprogress. DebugFlags decorates the title and gates the bounded debug log. The COM port
 * list is rebuilt only when its contents differ, keeping the old selection where possible, and
 * setting Language switches the global WPFLocalizeExtension culture.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Control.Common;
using PokayokeToolsSettings.Product;
using Prism.Mvvm;
using WPFLocalizeExtension.Engine;

namespace PokayokeToolsSettings
{
    public class ViewModel : BindableBase
    {
        /// <summary>
        /// AddDebugLog drops the oldest entry so the log never holds more than this many messages.
        /// </summary>
        public const int MaxDebugLogCount = 1000;
        private string title;
        private DebugFlags debugFlags;
        private bool connected;
        private ConnectionStatus connectionStatus;
        private bool inprogress;
        private int progressRate;
        private ProcessType processType;
        private ProcessType beforeProcessType;
        private string language;
        private string modalMessage;
        private IProduct connectedProduct;
        private ObservableCollection<string> comPorts;
        private int selectedComPortIndex;
        private string productName;
        private string firmwareVersion;
        private bool deviceChanged;
        private bool useDummyJob;
        private string displayProductName;
        private ObservableCollection<CustomizedTabItem> menuItems;
        private ObservableCollection<DebugMessage> debugLog;

        /// <summary>
        /// The timestamp is formatted to text, with milliseconds, once at creation, so the view
        /// shows it as stored.
        /// </summary>
        public class DebugMessage
        {
            public string OccurredDateTime { get; }

            public string Message { get; }

            public DebugMessage(DateTime occurredDateTime, string message)
            {
                OccurredDateTime = occurredDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                Message = message;
            }
        }

        public DebugFlags DebugFlags
        {
            get => debugFlags;
            set
            {
                // Title is computed from DebugFlags, so its change notice is raised too; this
                // happens even when SetProperty finds the value unchanged.
                SetProperty(ref debugFlags, value);
                RaisePropertyChanged(nameof(this.Title));
            }
        }

        public bool Connected
        {
            get => connected;
            private set => SetProperty(ref connected, value);
        }

        public ConnectionStatus ConnectionStatus
        {
            get => connectionStatus;
            set
            {
                SetProperty(ref connectionStatus, value);

                // Connected has a private setter and changes only here: it is true for Connected
                // or Initialized, and false for every other status.
                if (connectionStatus == ConnectionStatus.Connected || connectionStatus == ConnectionStatus.Initialized)
                {
                    Connected = true;
                }
                else
                {
                    Connected = false;
                }
            }
        }
        

        public string Title
        {
            get
            {
                // With no flags set, the bare title is shown, or an empty string if it is null;
                // otherwise the flags are appended in brackets after a dash.
                if (DebugFlags == DebugFlags.None)
                {
                    return title ?? "";
                }
                else
                {
                    return $"{title} - [{DebugFlags}]";
                }
                
            }

            set => SetProperty(ref title, value);
        }

        public string Language
        {
            get => language;
            set
            {
                SetProperty(ref language, value);
                // The field is stored before the culture lookup, so an unknown or null name makes
                // GetCultureInfo throw after the field already holds the new value; the culture
                // change applies to the whole application.
                LocalizeDictionary.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo(language);
            }
        }

        public bool Inprogress
        {
            get => inprogress;
            private set => SetProperty(ref inprogress, value);
        }

        public int ProgressRate
        {
            get => progressRate;
            set => SetProperty(ref progressRate, value);
        }

        public ProcessType ProcessType
        {
            get => processType;
            set
            {
                // beforeProcessType keeps the previous value before processType takes the new one.
                SetProperty(ref beforeProcessType, processType);
                SetProperty(ref processType, value);

                // The net effect is Inprogress = false for Waiting or ErrorStopped, and true for
                // any other process type.
                if (Inprogress)
                {
                    if(processType == ProcessType.Waiting || processType == ProcessType.ErrorStopped)
                    {
                        Inprogress = false;
                    }
                        
                }
                else
                {
                    if(!Inprogress && processType !=  ProcessType.Waiting && processType != ProcessType.ErrorStopped)
                    {
                        Inprogress = true;
                    }
                }
                Console.WriteLine($"Inprogress is {Inprogress}");
            }
        }

        /// <summary>
        /// Both SetProperty calls in the ProcessType setter raise notices under the name
        /// ProcessType, so no change notice is ever raised under this name.
        /// </summary>
        public ProcessType BeforeProcessType => beforeProcessType;

        public string ModalMessage
        {
            get => modalMessage;
            set => SetProperty(ref modalMessage, value);
        }

        public IProduct ConnectedProduct
        {
            get => connectedProduct;
            set => SetProperty(ref connectedProduct, value);
        }

        public ObservableCollection<string> ComPorts
        {
            get => comPorts;
            set => SetProperty(ref comPorts, value);
        }

        public int SelectedComPortIndex
        {
            get => selectedComPortIndex;
            set => SetProperty(ref selectedComPortIndex, value);
        }

        public ObservableCollection<DebugMessage> DebugLog
        {
            get => debugLog;
            set => SetProperty(ref debugLog, value);
        }

        public string DisplayProductName 
        {
            get => displayProductName;
            private set
            {
                // Regex.Replace throws on null. For example, "DUMMY" becomes an empty string, and
                // "DUMMY_Model" becomes "Model".
                SetProperty(ref displayProductName, DetectDummyPattern.Replace(value, "$1"));
            }
        }

        public string SelectedComPortName
        {
            get
            {
                // Returns an empty string for an empty list or an index out of range, such as -1;
                // the value is computed on each read and raises no notice of its own.
                if (ComPorts.Count <= 0 || SelectedComPortIndex < 0 || ComPorts.Count <= SelectedComPortIndex)
                {
                    return string.Empty;
                }
                return ComPorts[SelectedComPortIndex];
            }
        }

        public ObservableCollection<CustomizedTabItem> MenuItems
        {
            get => menuItems;
            set => SetProperty(ref menuItems, value);
        }

        public ViewModel(string uiCultureName, IEnumerable<string> availableComPorts, int defaultComPortIndex)
        {
            // Language goes through its setter so that the culture is applied at once; the
            // remaining state is written to fields directly, so construction raises no other
            // change notices.
            Language = uiCultureName;
            this.title = string.Empty;
            this.debugFlags = DebugFlags.None;
            this.connectedProduct = new ProductBase();
            this.connected = false;
            this.connectionStatus = ConnectionStatus.Disconnected;
            this.inprogress = false;
            this.progressRate = -1;
            this.processType = ProcessType.Waiting;
            this.beforeProcessType = this.processType;
            // The incoming ports are copied into a new collection that UpdateComPorts later
            // refills in place.
            this.comPorts = new ObservableCollection<string>(availableComPorts);
            this.selectedComPortIndex = defaultComPortIndex;
            this.productName = string.Empty;
            this.firmwareVersion = string.Empty;
            this.useDummyJob = false;
            this.displayProductName = string.Empty;
            this.menuItems = new ObservableCollection<CustomizedTabItem>();
            this.debugLog = new ObservableCollection<DebugMessage>();
        }

        public void AddDebugLog(string debugMessage)
        {
            if (!IsDebugFlagEnabled(DebugFlags.DebugWindow))
            {
                return;
            }

            // At 1000 entries, adding one more gives 1001 > 1000, so index 0 is removed first and
            // the count stays at 1000.
            if (MaxDebugLogCount < debugLog.Count + 1)
            {
                debugLog.RemoveAt(0);
            }

            debugLog.Add(new DebugMessage(DateTime.Now, debugMessage));
        }

        /// <summary>
        /// COMポートを更新する
        /// </summary>
        /// <param name="availableComPorts"></param>
        /// <param name="priorityName"></param>
        public void UpdateComPorts(IEnumerable<string> availableComPorts, string priorityName = "")
        {
            // The comparison is order-sensitive, so the same ports in a different order still
            // trigger a rebuild; availableComPorts is enumerated several times, so it must yield
            // the same items each time.
            if (Enumerable.SequenceEqual(comPorts, availableComPorts))
            {
                return;
            }

            string currentSelectedComPort = string.Empty;
            int selectIndex = -1;

            // The selection follows the previous port by name: with old ports [COM3, COM4] and
            // COM4 selected, new ports [COM4, COM5] give index 0.
            if (0 <= SelectedComPortIndex && SelectedComPortIndex < ComPorts.Count)
            {
                currentSelectedComPort = ComPorts[SelectedComPortIndex];
                selectIndex = availableComPorts.ToList().FindIndex((comPort) => { return comPort == currentSelectedComPort; });
            }

            if (selectIndex == -1)
            {
                // If the previous port is gone, the priority name is tried next, then index 0; an
                // empty new list also gets 0, which SelectedComPortName treats as out of range.
                selectIndex = 0;
                if (priorityName != string.Empty)
                {
                    selectIndex = availableComPorts.ToList().FindIndex((comPort) => { return comPort == priorityName; });
                    if (selectIndex == -1)
                    {
                        selectIndex = 0;
                    }
                }
            }

            // The same collection instance is refilled, so bindings keep their reference; the
            // index is set afterwards, so it points into the new contents.
            ComPorts.Clear();
            ComPorts.AddRange(availableComPorts);
            SelectedComPortIndex = selectIndex;
        }

        /// <summary>
        /// COMポートが更新されたかを判定する
        /// </summary>
        /// <param name="newComPorts"></param>
        public bool IsComPortsUpdated(IEnumerable<string> newComPorts)
        {
            // Uses the same order-sensitive test with which UpdateComPorts decides whether to
            // rebuild.
            return !Enumerable.SequenceEqual(comPorts, newComPorts);
        }

        public bool IsDebugFlagEnabled(DebugFlags debugFlag)
        {
            // HasFlag is true only when every bit of debugFlag is also set in DebugFlags.
            return DebugFlags.HasFlag(debugFlag);
        }

        // Dummyを検出する正規表現
        private static Regex DetectDummyPattern = new Regex(@"^DUMMY$|DUMMY_(.*)?$", RegexOptions.Compiled);
    }
}
