/*
 * Checks that ResponseMatcher turns a buffer of several framed replies into one response per
 * frame, in order. frame builds the raw bytes: two fixed bytes, a type character, a flag byte
 * (0x81 for a response, 0x01 otherwise) and the content. It then wraps them with MessageBuilder.
 * status builds an 18-byte 'a' response whose state sits at content index 6.
 */
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    public class ResponseMatcherTests
    {
        private static byte[] frame(char type, bool response, params byte[] content)
        {
            byte[] m = new byte[4 + content.Length];
            m[0] = 0x02;
            m[1] = 0x12;
            m[2] = (byte)type;
            m[3] = (byte)(response ? 0x81 : 0x01);
            content.CopyTo(m, 4);
            return new MessageBuilder(new GAFAMessage(m)).build();
        }

        private static byte[] status(byte state)
        {
            byte[] content = new byte[18];
            // Content index 6 is index 10 of the raw message, after the four header bytes.
            content[6] = state;
            return frame('a', true, content);
        }

        [Fact]
        public async Task eachReplyBecomesItsResponseInOrder()
        {
            // The order pairs with the expected list. A non-response 'N' gives
            // ERROR_PRINTER_NOT_OK. States 4, 0, 0x7F and 0x3F map to their own responses, and
            // state 5 gives UNKNOWN. So do an 'a' response of only three bytes and the 'z' and 'v'
            // frames. The non-response 'I' frame gives IO_CHANGE.
            byte[] replies = new[] {
                frame('N', true), frame('N', false), status(4), status(0), status(0x7F), status(0x3F), status(5),
                frame('a', true, 4, 4, 4), frame('z', true), frame('v', true), frame('I', false, new byte[32])
            }.SelectMany(f => f).ToArray();

            Assert.Equal(new[] {
                MePOSMessageResponse.PRINT_ACKNOWLEDGED, MePOSMessageResponse.ERROR_PRINTER_NOT_OK,
                MePOSMessageResponse.PRINTER_STATUS_OK, MePOSMessageResponse.PRINTER_STATUS_NOT_READY,
                MePOSMessageResponse.CASH_DRAWER_STATE_1, MePOSMessageResponse.CASH_DRAWER_STATE_2,
                MePOSMessageResponse.UNKNOWN, MePOSMessageResponse.UNKNOWN, MePOSMessageResponse.UNKNOWN,
                MePOSMessageResponse.UNKNOWN, MePOSMessageResponse.IO_CHANGE
            }, (await new ResponseMatcher(new MePOSLogger()).processResponsesFromMePOS(replies)).ToArray());
        }
    }
}
