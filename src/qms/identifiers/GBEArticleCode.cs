/*
 * Pairs an article descriptor with a sequence number in two public fields.
 */
namespace com.dorbeza.meposconnect.qms.identifiers {
    class GBEArticleCode {

        public GBEArticleDescriptor articleCode;
        public GBESequenceNumber articleSequence;

        /// <summary>
        /// Protected, so only this class and its subclasses construct it.
        /// </summary>
        protected GBEArticleCode(GBEArticleDescriptor ac, GBESequenceNumber asq) {
            articleCode = ac;
            articleSequence = asq;
        }
    }
}
