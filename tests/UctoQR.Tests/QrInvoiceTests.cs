/*
 * Checks the two strings QrInvoice builds: the SID invoice string, and the X-INV block added to a
 * payment string.
 */
using UctoQR.BL;
using Xunit;

namespace UctoQR.Tests
{
    public class QrInvoiceTests
    {
        static QrInvoice Invoice()
        {
            return new QrInvoice
            {
                ID = "FA1", DD = "20261213", AM = "121.00", TD = "5", VS = "77", TB0 = "100.00", T0 = "21.00",
                T1 = "", CC = "CZK", ACC = "CZ6508000000192000145399", XSW = "UCTO",
            };
        }

        [Fact]
        public void InvoiceStringKeepsOrderSkipsEmptyFieldsAndDropsLastSeparator()
        {
            Assert.Equal("SID*1.0*ID:FA1*DD:20261213*AM:121.00*TD:5*VS:77*TB0:100.00*T0:21.00*CC:CZK"
                         + "*ACC:CZ6508000000192000145399*X-SW:UCTO", Invoice().MakeQrInvoiceString());
            // An empty invoice still yields ID, DD and AM with blank values, while the other empty
            // fields are left out.
            Assert.Equal("SID*1.0*ID:*DD:*AM:", new QrInvoice().MakeQrInvoiceString());
        }

        [Fact]
        public void InvoiceBlockLeavesPaymentFieldsToThePaymentString()
        {
            // Inside X-INV each field ends in %2A instead of *, and AM, VS, CC and ACC are left
            // out.
            Assert.Equal("SPD*1.0*AM:121.00*X-INV:ID:FA1%2ADD:20261213%2ATD:5%2ATB0:100.00%2AT0:21.00%2AX-SW:UCTO%2A*",
                         Invoice().MakeQrInvoiceStringWithQrPay("SPD*1.0*AM:121.00"));
        }
    }
}
