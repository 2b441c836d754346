using System.Collections.Generic;
using PokayokeToolsSettings.Product.TW870;
using Valvaria.Product.Command.TW870R;
using Xunit;

namespace PokayokeToolsSettings.Tests
{
    /// <summary>
    /// What the setting tabs rest on: the product keeps what an Apply changed, and the channel tab
    /// offers the table only when it holds the four entries it reads.
    /// </summary>
    public class TW870RTests
    {
        private static TW870R Receiver(List<int> table)
            => new TW870REXL("TW-870R-EXL", "018890000A", "1.00", OperationMode.TransmitterSetting, MaxTransmissionCount.Sixteen, table);

        [Fact]
        public void AppliedTableAndCountAreKept()
        {
            var receiver = Receiver(new List<int> { 3, 20, 40, 60 });

            receiver.UpdateChannelTable(new List<int> { 10, 30, 50, 76 });
            receiver.UpdateMaxTransmissionCount(MaxTransmissionCount.TwohundredFiftyfive);

            Assert.Equal(new[] { 10, 30, 50, 76 }, receiver.ChannelTable);
            Assert.Equal(MaxTransmissionCount.TwohundredFiftyfive, receiver.MaxTransmissionCount);
            Assert.True(receiver.IsTransmitterSettingMode());
        }

        [Theory]
        [InlineData(new[] { 3, 20, 40, 60 }, true)]
        [InlineData(new[] { 3, 20, 40 }, false)]
        [InlineData(new int[0], false)]
        public void ChannelTableExistsOnlyWithFourEntries(int[] table, bool expected)
        {
            Assert.Equal(expected, Receiver(new List<int>(table)).IsExistsChannelTable());
        }
    }
}
