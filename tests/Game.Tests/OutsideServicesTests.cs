/*
 * Checks that the billing and Google Play proxies, each set up through Put, report failure within
 * the call itself: a purchase fails with no receipt and a login gives an error and no user.
 */
using System.Collections.Generic;
using Framework.GameServices.IAP;
using Framework.Social;
using Xunit;

namespace Game.Tests
{
    public class OutsideServicesTests : EngineTest
    {
        [Fact]
        public void PurchaseThroughBillingIsRefusedUnpaid()
        {
            IAPProxy iap = Put<IAPProxy>();
            iap.SetProductData(new List<ProductData> { new ProductData("coins_pack", "coins_pack", "coins_pack", ProductData.Type.Consumable, true) });
            iap.Init();

            // The result starts null, so the check below tells an event that reported Fail apart
            // from no event at all.
            IAPProxy.PurchaseResult? result = null;
            PurchaseInfo receipt = null;
            iap.OnPurchaseProductEvent += (r, product, info) => { result = r; receipt = info; };
            iap.LaunchPurchase("coins_pack");

            // The handler has already run by this line, so the event is raised within
            // LaunchPurchase.
            Assert.Equal(IAPProxy.PurchaseResult.Fail, result);
            Assert.Null(receipt);
        }

        [Fact]
        public void GooglePlayLoginReportsNotSignedIn()
        {
            GooglePlayProxy googlePlay = Put<GooglePlayProxy>();
            string error = null;
            // The user starts as a non-empty string, so the check below shows that the event
            // cleared it.
            string user = "unset";
            googlePlay.OnLoginFinishEvent += (userId, e) => { user = userId; error = e; };

            googlePlay.Login();

            Assert.False(string.IsNullOrEmpty(error));
            Assert.True(string.IsNullOrEmpty(user));
            Assert.False(googlePlay.IsSignedIn);
        }
    }
}
