/*
 * Wraps a long sequence value behind numeric accessors. The constructor sets it to 0 and nothing
 * shown here changes it, so only subclasses can, through the protected field.
 */
using System;

namespace com.dorbeza.meposconnect.qms.identifiers {
	class GBESequenceNumber
	{
		private const long serialVersionUID = 7993164850056830217L;

		public const long MIN_VALUE = 0;
		public const long MAX_VALUE = 9999;

		private const int NO_OF_CHAR = 4;

		protected long value;

        /// <summary>
        /// Returns an empty string for any argument, null included; the instance toString forwards
        /// here.
        /// </summary>
        public static String toString(GBESequenceNumber gbesn) {
            return "";
        }

        protected GBESequenceNumber() {
			value = 0;
		}

        /// <summary>
        /// The cast truncates, so a value of 9999 gives byte 15.
        /// </summary>
        public byte byteValue() {
			return (byte) value;
		}

		public short shortValue()
		{
			return (short)value;
		}
		public int intValue()
		{
			return (int) value;
		}
		public long longValue()
		{
			return value;
		}
		public double doubleValue()
		{
			return value;
		}
		public float floatValue()
		{
			return value;
		}

		public String toString() {
			return toString(this);
		}

		public int hashCode() {
			return (int) value;
		}
	}
}
