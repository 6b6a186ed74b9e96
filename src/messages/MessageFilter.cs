using com.dorbeza.meposconnect.byteLumpFramework;

namespace com.dorbeza.meposconnect.messages
{
    /**
      * This MessageFilter is used in Protocols stacks to look at messages passing through the
      * stack and filter them out based upon matching or not matching a MessageMatcher.
      */
    class MessageFilter : AbstractBLProcessor
    {
        /// <summary>
        /// The pattern every passing message is tested against; a null matcher throws on the first
        /// lump.
        /// </summary>
        protected MessageMatcher matcher;

        protected MessageFilter(MessageMatcher matcher)
            : base(1)
        {
            this.matcher = matcher;
        }

        /// <summary>
        /// Passes the lump on unchanged when its payload matches, and returns null otherwise, so
        /// non-matching messages are dropped.
        /// </summary>
        public override ByteLump[] processByteLump(ByteLump bl, int i)
        {
            if (matcher.matches(new GAFAMessage(bl.payload)))
            {
                return new ByteLump[] { bl };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// There is only one output channel, so every output goes to channel 0.
        /// </summary>
        public override int determineOutChannel(ByteLump inbl, ByteLump outbl, int i)
        {
            return 0;
        }
    }
}
