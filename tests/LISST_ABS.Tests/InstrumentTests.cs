using System.Collections.Generic;
using LISST_ABS.ABSNormalMode;
using LISST_ABS.ABSProfilingMode;
using LISST_ABS.AOBSMode;
using Xunit;

namespace LISST_ABS.Tests
{
    public class InstrumentTests
    {
        [Fact]
        public void AbsReadsTheStreamedValue()
        {
            using (var instrument = new PlayedInstrument())
            {
                var abs = new ABS(instrument.Port);

                ABSDataRecord record = instrument.WhileStreaming("12.5", abs.GetDataRecord);
                ABSDataRecord joined = instrument.MidLine("12", "3.45", abs.GetDataRecord);

                Assert.Equal(AOBSError.NO_ERROR, record.Error);
                Assert.Equal(12.5, record.ACB);
                Assert.Equal(123.45, joined.ACB);
            }
        }

        [Fact]
        public void AbsFlagsSentinelsAndUnreadableLines()
        {
            using (var instrument = new PlayedInstrument())
            {
                var abs = new ABS(instrument.Port);

                ABSDataRecord low = instrument.WhileStreaming("-999", abs.GetDataRecord);
                ABSDataRecord obstructed = instrument.WhileStreaming("-888", abs.GetDataRecord);
                ABSDataRecord garbled = instrument.WhileStreaming("12,5x", abs.GetDataRecord);

                Assert.Equal((AOBSError.LOW_VOLTAGE, -999.0), (low.Error, low.ACB));
                Assert.Equal((AOBSError.OBSTRUCTED_SAMPLE, -888.0), (obstructed.Error, obstructed.ACB));
                Assert.Equal(AOBSError.DATA_PARSING_ERROR, garbled.Error);
            }
        }

        [Fact]
        public void ProfilingAbsReadsEveryFieldWithTheLastAsBackscatter()
        {
            using (var instrument = new PlayedInstrument())
            {
                var abs = new ABSProfileMode(instrument.Port);

                ABSProfileDataRecord record = instrument.WhileStreaming("1.5  2\t3 40.25", abs.GetProfileDataRecord);
                ABSProfileDataRecord joined = instrument.MidLine("1 2", "5 6", abs.GetProfileDataRecord);

                Assert.Equal(AOBSError.NO_ERROR, record.Error);
                Assert.Equal(new[] { 1.5, 2, 3, 40.25 }, record.FullDataRecord);
                Assert.Equal(40.25, record.ACB);
                Assert.Equal(new[] { 1.0, 25, 6 }, joined.FullDataRecord);
            }
        }

        [Fact]
        public void ProfilingAbsFlagsASentinelInTheLastFieldAndABadToken()
        {
            using (var instrument = new PlayedInstrument())
            {
                var abs = new ABSProfileMode(instrument.Port);

                ABSProfileDataRecord low = instrument.WhileStreaming("-999 2 -999", abs.GetProfileDataRecord);
                ABSProfileDataRecord obstructed = instrument.WhileStreaming("1 2 -888", abs.GetProfileDataRecord);
                ABSProfileDataRecord garbled = instrument.WhileStreaming("1 x 3", abs.GetProfileDataRecord);

                Assert.Equal(AOBSError.LOW_VOLTAGE, low.Error);
                Assert.Equal(AOBSError.OBSTRUCTED_SAMPLE, obstructed.Error);
                Assert.Equal(AOBSError.DATA_PARSING_ERROR, garbled.Error);
            }
        }

        [Fact]
        public void AbsSerialNumberIsTheFirstRunOfDigitsOfTheDsReply()
        {
            using (var instrument = new PlayedInstrument(command => command == "ds" ? "ds\r\nSerial number: 1234, rev 7\r\n" : null))
            {
                Assert.Equal("1234", new ABS(instrument.Port).GetSerialNumber());
            }
        }

        [Fact]
        public void AobsIdentificationFillsTheInstrumentInfo()
        {
            var replies = new Dictionary<string, string>
            {
                ["ds"] = "ds\r\nABS SN 2041\r\nSDI-12 address: 3\r\nFirmware 1.25\r\n",
                ["parameter "] = "parameter\r\nOBS wipe interval = 30 min\r\nPairing factor = 0.75\r\nOBS offset = 12\r\nOBS serial number 5678\r\n",
            };
            using (var instrument = new PlayedInstrument(command => replies.TryGetValue(command, out string reply) ? reply : null))
            {
                var aobs = new AOBS(instrument.Port);

                Assert.Equal("2041", aobs.GetSerialNumber());
                AOBS.AOBSInstrumentInfo info = aobs.InstrInfo;
                Assert.Equal((2041.0, "3", 1.25), (info.ABSSerialNumber, info.SDI12Address, info.FirmwareVersion));
                Assert.Equal((30.0, 0.75, 12.0, 5678.0), (info.OBSWipeInterval, info.PairingFactor, info.OBSVoltageOffset, info.OBSSerialNumber));
            }
        }

        [Fact]
        public void AobsParameterIsTheValueAfterTheEqualsSign()
        {
            var replies = new Dictionary<string, string>
            {
                ["parameter kobs"] = "parameter kobs\r\nkobs = 2.5\r\n",
                ["parameter obs0"] = "parameter obs0\r\nUnknown parameter\r\n",
            };
            using (var instrument = new PlayedInstrument(command => replies.TryGetValue(command, out string reply) ? reply : null))
            {
                var aobs = new AOBS(instrument.Port);

                Assert.Equal(2.5, aobs.ReadParameter("kobs"));
                Assert.Equal(-999, aobs.ReadParameter("obs0"));
            }
        }

        [Fact]
        public void RunningAverageKeepsOnlyTheNewestValues()
        {
            var window = new List<double>();
            var abs = new ABS(null);

            abs.AddToRunningAverage(window, 10, 3);
            abs.AddToRunningAverage(window, 2, 3);
            abs.AddToRunningAverage(window, 4, 3);
            double average = abs.AddToRunningAverage(window, 6, 3);

            Assert.Equal(new[] { 2.0, 4, 6 }, window);
            Assert.Equal(4, average);
        }
    }
}
