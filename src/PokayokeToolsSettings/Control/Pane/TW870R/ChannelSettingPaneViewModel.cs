/*
 * Holds the four channel numbers of the channel table pane and reports, for each one, whether its
 * value differs from the other three. Every channel setter re-raises all four uniqueness flags,
 * because changing one channel can make another channel unique or duplicated. Initialize resets
 * the channels and clears the result and the error.
 */
using System.Linq;

namespace PokayokeToolsSettings.Control.Pane.TW870R
{
    /// <summary>
    /// チャンネルテーブルを変更するペインのView Model。
    /// </summary>
    public class ChannelSettingPaneViewModel : ViewModelBase
    {
        private int channel1;
        public int Channel1
        {
            get => channel1;
            // SetProperty raises Channel1 only when the value changes, but the four flags are
            // raised again on every set.
            set { SetProperty(ref channel1, value); RaiseUniqueChanged(); }
        }

        private int channel2;
        public int Channel2
        {
            get => channel2;
            set { SetProperty(ref channel2, value); RaiseUniqueChanged(); }
        }

        private int channel3;
        public int Channel3
        {
            get => channel3;
            set { SetProperty(ref channel3, value); RaiseUniqueChanged(); }
        }

        private int channel4;
        public int Channel4
        {
            get => channel4;
            set { SetProperty(ref channel4, value); RaiseUniqueChanged(); }
        }

        /// <summary>
        /// A channel is unique when no other of the four has its value.
        /// </summary>
        public bool Channel1IsUnique => IsUnique(channel1);
        public bool Channel2IsUnique => IsUnique(channel2);
        public bool Channel3IsUnique => IsUnique(channel3);
        public bool Channel4IsUnique => IsUnique(channel4);

        public ChannelSettingPaneViewModel(ViewModel mainViewModel) : base(mainViewModel)
        {
            Initialize();
        }

        /// <summary>
        /// Puts every channel back to the lowest one and clears the result.
        /// </summary>
        public void Initialize()
        {
            // All four channels start equal, so right after this every IsUnique flag is false,
            // because each value is counted four times.
            Channel1 = Channel2 = Channel3 = Channel4 = Util.MinValvariaChannel;
            ResultString = string.Empty;
            HasError = false;
        }

        /// <summary>
        /// Counts the given value among the four fields. The channel itself is one of them, so a
        /// count of exactly 1 means no other channel matches. Example: with 11, 12, 11, 14,
        /// channels 1 and 3 give false and channels 2 and 4 give true.
        /// </summary>
        private bool IsUnique(int channel)
            => new[] { channel1, channel2, channel3, channel4 }.Count(value => value == channel) == 1;

        private void RaiseUniqueChanged()
        {
            RaisePropertyChanged(nameof(Channel1IsUnique));
            RaisePropertyChanged(nameof(Channel2IsUnique));
            RaisePropertyChanged(nameof(Channel3IsUnique));
            RaisePropertyChanged(nameof(Channel4IsUnique));
        }
    }
}
