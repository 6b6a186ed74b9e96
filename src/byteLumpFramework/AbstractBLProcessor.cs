namespace com.dorbeza.meposconnect.byteLumpFramework
{
    /// <summary>
    /// A processor that turns one incoming ByteLump into the lumps it produces, such as the link
    /// encoder and decoder.
    /// </summary>
    public abstract class AbstractBLProcessor
    {
        protected int numberOfOutChannels;

        protected AbstractBLProcessor(int numberOfOutChannels)
        {
            this.numberOfOutChannels = numberOfOutChannels;
        }

        public abstract ByteLump[] processByteLump(ByteLump bl, int channel);

        public abstract int determineOutChannel(ByteLump inbl, ByteLump outbl, int i);
    }
}
