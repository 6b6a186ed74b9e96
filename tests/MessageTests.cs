/*
 * Checks GAFA messages: the tag in a header, a port control state that must survive a get and a
 * set message unchanged, and a serial number carried by a set message. The nested subclasses stand
 * in for SetControlStateMessage and SetSerialMessage and are built only through their base
 * constructors.
 */
using com.dorbeza.meposconnect.messages;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    public class MessageTests
    {
        private class SetControl : SetControlStateMessage
        {
            public SetControl(PortControlState state) : base(state) { }
        }

        private class SetSerial : SetSerialMessage
        {
            public SetSerial(DeviceSerialNumber serial) : base(serial) { }
        }

        [Fact]
        public void theHeaderHoldsTheTagLastSet()
        {
            GAFAMessage message = new GAFAMessage(2, GAFAMessage.SWITCHDATA, 1, false, 0);
            // The tag set after construction replaces the one in the header.
            message.setTag(2);

            Assert.Equal(4, message.getActualLength());
            Assert.Equal(2, message.getTag());
            Assert.False(message.isCommand());
        }

        [Fact]
        public void aPortStateReadFromTheHubIsSetBackUnchanged()
        {
            PortControlState state = new PortControlState(false, 0);
            state.setSpeed(115200);
            state.setCharSize(3);
            state.setParity(8);
            state.setStopSize(64);
            GetControlStateMessage get = new GetControlStateMessage();
            get.applyControlState(state);

            // The state goes into a get message, comes back out, goes through a set message and
            // out again; all four settings must survive both steps.
            PortControlState back = new SetControl(get.extractPortControlState()).extractPortControlState();

            Assert.True(get.isWellFormed());
            Assert.Equal(new[] { 115200, 3, 8, 64 }, new[] { back.speedSetting, back.charSizeSetting, back.paritySetting, back.stopSizeSetting });
        }

        [Fact]
        public void aSetSerialMessageCarriesItsSerialNumber()
        {
            // With four different bytes in the number, any change in byte order would give another
            // value.
            Assert.Equal(0x04030201L, new SetSerial(new DeviceSerialNumber(0x04030201)).getSerialValue().longValue());
        }
    }
}
