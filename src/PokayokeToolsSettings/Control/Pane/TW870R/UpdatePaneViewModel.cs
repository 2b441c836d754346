/*
 * Holds the state of the firmware update pane: the chosen file path, the product type and version
 * read for it, two compatibility flags, a result text and whether an update is running. CanUpdate
 * is true only when both flags are true. Because CanUpdate has no field of its own, each flag's
 * setter also raises a change for CanUpdate, which keeps bound controls in step with either flag.
 */
namespace PokayokeToolsSettings.Control.Pane.TW870R
{
    /// <summary>
    /// 製品のファームウェア更新ペインのView Model。
    /// </summary>
    public class UpdatePaneViewModel : ViewModelBase
    {
        private string firmwareFilepath;
        public string FirmwareFilepath
        {
            get => firmwareFilepath;
            set => SetProperty(ref firmwareFilepath, value);
        }

        private string firmwareProductType;
        public string FirmwareProductType
        {
            get => firmwareProductType;
            set => SetProperty(ref firmwareProductType, value);
        }

        private string firmwareVersion;
        public string FirmwareVersion
        {
            get => firmwareVersion;
            set => SetProperty(ref firmwareVersion, value);
        }

        private bool productTypeIsCompatible;
        public bool ProductTypeIsCompatible
        {
            get => productTypeIsCompatible;
            set
            {
                SetProperty(ref productTypeIsCompatible, value);
                // Raised after every set of this flag, so anything bound to CanUpdate re-reads the
                // combined value.
                RaisePropertyChanged(nameof(CanUpdate));
            }
        }

        private bool versionIsCompatible;
        public bool VersionIsCompatible
        {
            get => versionIsCompatible;
            set
            {
                SetProperty(ref versionIsCompatible, value);
                RaisePropertyChanged(nameof(CanUpdate));
            }
        }

        private string compatibleCheckResultString;
        public string CompatibleCheckResultString
        {
            get => compatibleCheckResultString;
            set => SetProperty(ref compatibleCheckResultString, value);
        }

        public bool CanUpdate => ProductTypeIsCompatible && VersionIsCompatible;

        private bool isUpdating;
        public bool IsUpdating
        {
            get => isUpdating;
            set => SetProperty(ref isUpdating, value);
        }

        public UpdatePaneViewModel(ViewModel mainViewModel) : base(mainViewModel)
        {
            // Starts with empty strings and both flags false, so CanUpdate stays false until both
            // flags are set to true.
            FirmwareFilepath = string.Empty;
            FirmwareProductType = string.Empty;
            FirmwareVersion = string.Empty;
            ProductTypeIsCompatible = false;
            VersionIsCompatible = false;
            IsUpdating = false;
        }
    }
}
