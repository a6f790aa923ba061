using System;
using Xunit;

namespace DrateVex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void FindItemReturnsTheItem()
        {
            using (var erp = new Erp())
            {
                var web = WebHost.Instance;
                web.WriteSettings(erp.Settings());
                var token = web.RegisterSession("SN12345678", null);
                Assert.Contains("<ItemCode>WIDGET-100</ItemCode>", web.Soap("FindItem", "token", token, "barcode", "9300000000016"));
            }
        }
    }
}
