/*
 * Checks the store flows by driving the game through GameHarness. It raises StoreKit events
 * directly and reads what the client sent through GameHarness.Sent, which returns a log of the
 * traffic from the given steps. Most tests first enter the city with a fresh role through
 * EnterCity. They then assert on log lines such as ExecCmd My_AddPoint and on the text in
 * GameHarness.Screen.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using StoreKit;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs J: the store, re-sending receipts, spending points, the sale popup, the offer wall.
    /// </summary>
    public class StoreTests
    {
        /// <summary>
        /// Registers, creates a role with the given name, waits 60 frames, cancels the first dialog
        /// and waits 30 more frames. Every test that needs the city calls this.
        /// </summary>
        static void EnterCity(string roleName)
        {
            GameHarness.Start();
            GameHarness.Register();
            GameHarness.Do("tap 180 456", "click Next >", "type 1 " + roleName, "type 2 Base", "click Complete >", "frames 60", "click Cancel", "frames 30");
        }

        [Fact]
        public void StoreFromOptionsIsAnsweredUnpaid()
        {
            EnterCity("Buyer");
            // No purchase event is raised here, so the store request goes out but no My_AddPoint
            // follows. The screen reports that 10010 was not bought.
            string log = GameHarness.Sent("click gui/button/menu", "click Option", "click Purchase", "tap 480 220");
            Assert.Contains("StoreKit: purchaseProduct 10010 1", log);
            Assert.DoesNotContain("My_AddPoint", log);
            Assert.Contains("10010 was not bought.", GameHarness.Screen);
        }

        [Fact]
        public void PaidPurchaseSendsTheReceipt()
        {
            EnterCity("Buyer");
            string log = GameHarness.Sent(() =>
            {
                // Raises the success callback with product id, receipt and count. The log line
                // below joins these three with " | " in the same order.
                StoreKitManager.RaisePurchaseSuccessful("10010", "receipt-paid", 1);
                GameHarness.Do("frames 30");
            });
            Assert.Contains("ExecCmd My_AddPoint Data=10010 | receipt-paid | 1", log);
            Assert.Contains("you will get 125 C later.", GameHarness.Screen);
            // After the receipt is sent, it must no longer be among the saved transactions.
            Assert.DoesNotContain(StoreKitBinding.getAllSavedTransactions(), t => t.base64EncodedTransactionReceipt == "receipt-paid");
        }

        [Fact]
        public void SynchronizeResendsASavedReceipt()
        {
            // Paid while logged out: the receipt stays saved.
            GameHarness.Start();
            // Raised before any login, so nothing is sent yet. The Synchronize click later sends
            // the saved receipt.
            StoreKitManager.RaisePurchaseSuccessful("10005", "receipt-saved", 1);
            EnterCity("Buyer");
            string log = GameHarness.Sent("tap 420 28", "click Get More", "click Synchronize", "frames 30");
            Assert.Contains("ExecCmd My_AddPoint Data=10005 | receipt-saved | 1", log);
            Assert.Contains("Synchronize complete.", GameHarness.Screen);
        }

        [Fact]
        public void GetMoreCrystalSpendsPoints()
        {
            EnterCity("Spender");
            GameHarness.Do("tap 80 20", "click Get More");
            Assert.Contains("for 5 C?", GameHarness.Screen);
            string log = GameHarness.Sent("click OK");
            Assert.Contains("ExecCmd My_FuncUse Data=CrystalApply | 1001 | 10001 | 0", log);
        }

        [Fact]
        public void TooFewPointsOfferOnlyThePurchase()
        {
            EnterCity("Broke");
            GameHarness.Do("tap 80 20", "click Get More");
            Assert.Contains("for 5 C?", GameHarness.Screen);
            // With Multiline, ^ and $ match at each screen line. This checks that no line starts
            // with "button" and ends with "OK", so the dialog offers no OK button.
            Assert.DoesNotMatch(new Regex("^button .* OK$", RegexOptions.Multiline), GameHarness.Screen);
            GameHarness.Do("click Purchase");
            Assert.Contains("Synchronize", GameHarness.Screen);
        }

        [Fact]
        public void SalePopupOpensTheStore()
        {
            // Set only for this test. The finally block clears it even when an assertion fails, so
            // later tests do not see it.
            Environment.SetEnvironmentVariable("SERVER_SALE", "1");
            try
            {
                // The sale is asked for 10 s of game time after the city opens.
                string log = GameHarness.Sent(() =>
                {
                    EnterCity("Saver");
                    GameHarness.Do("frames 330");
                });
                Assert.Contains("event/event.png", log);
                Assert.Contains("gui/hotSale/store", GameHarness.Screen);
                GameHarness.Do("click gui/hotSale/store");
                Assert.Contains("Synchronize", GameHarness.Screen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SERVER_SALE", null);
            }
        }

        [Fact]
        public void OfferWallGoesToTheNativeBinding()
        {
            EnterCity("Offers");
            // Clearing first means the assertion sees only the calls made by the click below.
            NativeBinding.Calls.Clear();
            GameHarness.Do("click gui/button/tapjoy");
            // Passes if any recorded call is tjShowOffers with an argument starting with http.
            Assert.Contains(NativeBinding.Calls, c => c.StartsWith("tjShowOffers http"));
        }
    }
}
