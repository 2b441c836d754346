/*
 * Backs the pane that picks the maximum transmission count from four fixed options. Refresh
 * rebuilds the option list and reselects the entry whose MaxTransmissionCount matches the previous
 * selection. When nothing was selected yet, as on the first call from the constructor, it selects
 * Sixteen.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Valvaria.Product.Command.TW870R;
using WPFLocalizeExtension.Extensions;

namespace PokayokeToolsSettings.Control.Pane.TW870R
{
    /// <summary>
    /// 最大継続回数を変更するペインのView Model。
    /// </summary>
    public class MaxTransmissionPaneViewModel : ViewModelBase
    {
        private MaxTransmissionCountSet selectedMaxTransmissionCount;
        public MaxTransmissionCountSet SelectedMaxTransmissionCount
        {
            get => selectedMaxTransmissionCount;
            set => SetProperty(ref selectedMaxTransmissionCount, value);
        }

        private ObservableCollection<MaxTransmissionCountSet> supportedValues;
        public ObservableCollection<MaxTransmissionCountSet> SupportedValues
        {
            get => supportedValues;
            set => SetProperty(ref supportedValues, value);
        }

        public MaxTransmissionPaneViewModel(ViewModel mainViewModel) : base(mainViewModel)
        {
            Refresh();
        }

        public void Refresh()
        {
            ReloadFromMain();

            // The enum value is kept rather than the object because the list below is rebuilt with
            // new instances. MaxTransmissionCountSet does not override equality, so the old object
            // would match none of them.
            var currentValue = SelectedMaxTransmissionCount == null ? MaxTransmissionCount.Sixteen : SelectedMaxTransmissionCount.MaxTransmissionCount;

            // Assigning a new collection raises a change for SupportedValues, so bound controls
            // read DisplayName again and pick up the current language.
            SupportedValues = new ObservableCollection<MaxTransmissionCountSet>
                {
                    new MaxTransmissionCountSet(MaxTransmissionCount.Sixteen, "16TimesStandard"),
                    new MaxTransmissionCountSet(MaxTransmissionCount.SixtyFour, "64Times"),
                    new MaxTransmissionCountSet(MaxTransmissionCount.OnehundredTwentyEight, "128Times"),
                    new MaxTransmissionCountSet(MaxTransmissionCount.TwohundredFiftyfive, "255Times")
                };

            // If the saved value were not among the four, FirstOrDefault would leave the selection
            // null.
            SelectedMaxTransmissionCount = SupportedValues.FirstOrDefault((value) =>
            {
                return value.MaxTransmissionCount == currentValue;
            });
        }

        public class MaxTransmissionCountSet
        {
            /// <summary>
            /// Looked up on each read, so the text follows the current localization, with
            /// DisplayNameKey as the resource key.
            /// </summary>
            public string DisplayName => LocExtension.GetLocalizedValue<string>(DisplayNameKey);

            public MaxTransmissionCount MaxTransmissionCount { get; }

            public string DisplayNameKey { get; }

            public MaxTransmissionCountSet(MaxTransmissionCount maxTransmissionCount, string displayNameKey)
            {
                this.MaxTransmissionCount = maxTransmissionCount;
                this.DisplayNameKey = displayNameKey;
            }
        }
    }
}
