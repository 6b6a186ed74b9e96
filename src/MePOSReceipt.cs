/*
 * Holds a receipt's lines in order together with a cut type and feed counts, and the printer
 * controller hands it to ReceiptComposer; it only stores these values and checks none of them.
 */
using System.Collections.Generic;

namespace com.dorbeza.meposconnect
{
    public class MePOSReceipt
    {
        /// <summary>
        /// Kept in insertion order; getLines returns this same list, not a copy.
        /// </summary>
        private List<MePOSReceiptLine> lines;
        private int cutType;
        private bool printLogo = true;
        private int headerFeed = 0;
        private int footerFeed = 12;
        private int feedAfterCut = 0;

        public MePOSReceipt()
        {
            lines = new List<MePOSReceiptLine>();
        }

        protected internal List<MePOSReceiptLine> getLines()
        {
            return lines;
        }

        public void addLine(MePOSReceiptLine line)
        {
            lines.Add(line);
        }

        public int getCutType()
        {
            return cutType;
        }

        /// <summary>
        /// Cut type 1 also sets feedAfterCut to 4, overwriting any earlier setFeedAfterCut; other
        /// values leave it unchanged, so call setFeedAfterCut afterwards to override it.
        /// </summary>
        public void setCutType(int cutType)
        {
            this.cutType = cutType;
            if (cutType == 1)
            {
                feedAfterCut = 4;
            }
        }

        private bool getLogoPrintStatus()
        {
            return printLogo;
        }

        private void setLogoPrintStatus(bool printLogo)
        {
            this.printLogo = printLogo;
        }

        public int getHeaderFeed()
        {
            return headerFeed;
        }

        public void setHeaderFeed(int headerFeed)
        {
            this.headerFeed = headerFeed;
        }

        public int getFooterFeed()
        {
            return footerFeed;
        }

        public void setFooterFeed(int footerFeed)
        {
            this.footerFeed = footerFeed;
        }

        public int getFeedAfterCut()
        {
            return feedAfterCut;
        }

        public void setFeedAfterCut(int feedLines)
        {
            feedAfterCut = feedLines;
        }
    }
}
