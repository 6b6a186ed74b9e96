/*
 * Builds set-real-time-clock messages, which have a fixed six-byte payload.
 */
using System;

namespace com.dorbeza.meposconnect.messages
{
    class SetRTClockMessage : GAFAMessage
    {
        private const int SETCLOCKPAYLOADSIZE = 6;

        protected SetRTClockMessage()
            : base(GAFAMessage.SETRTCLOCK, (byte)0, true, SETCLOCKPAYLOADSIZE)
        { }
        protected SetRTClockMessage(byte[] b)
            : base(b)
        { }
        /// <summary>
        /// Returns the local computer's current time, not a time read from the message payload.
        /// </summary>
        public string getRTClock()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        public bool isWellFormed()
        {
            // Requires exactly the header plus six payload bytes.
            return (base.isWellFormed() && getType() == GAFAMessage.SETRTCLOCK &&
                getActualLength() == SETCLOCKPAYLOADSIZE + GAFAMessage.MESSHEADERSIZE);
        }
        public string toString()
        {
            return "Set RT Clock " + this.messageType() + " - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " (" + base.toString() + " ) ";
        }
    }

}
