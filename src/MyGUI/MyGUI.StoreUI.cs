/*
 * Shows a store window listing purchasable products and runs purchases through StoreKitBinding
 * calls and StoreKitManager events. A static product list starts with built-in entries and is
 * replaced when the constructor's product request succeeds. The public static Init attaches the
 * static purchase-success handler, and the static constructor has it detached on the game's static
 * reset. Tapping an item starts a purchase. On success the receipt is sent to the server with
 * My_AddPoint, and the transaction is completed only after a matching non-error reply. Synchronize
 * hands the saved transactions to SyncReceipt.
 */
using Data;
using Data.Classes;
using UnityEngine;
using MyGUI;
using System.Collections.Generic;
using System.Xml.Linq;
using StoreKit;
using System.Linq;


namespace MyGUI
{
    public class StoreUI : WindowUIEx
    {
        public delegate void Callback(GameEventArgs e);

        const string BTN_CLOSE = "Close";
        const string BTN_SYNC = "Synchronize";

        string[] btns = new string[] { BTN_SYNC, BTN_CLOSE };

        VList list = new VList(40, 1);
        GUIStyle listItemStyle;

        /// <summary>
        /// Identifiers requested from the store, joined with commas for requestProductData.
        /// </summary>
        string[] productIds = new string[] { "10005", "10010", "10025", "10050", "10100" };
        /// <summary>
        /// Static, so a list received by one window is reused by later ones.
        /// </summary>
        static List<StoreKitProduct> products=new List<StoreKitProduct>();

        /// <summary>
        /// Per-window cache of icons keyed by product identifier.
        /// </summary>
        Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Serial number of the latest My_AddPoint sent for a purchase; it is static because the
        /// success handler that sets it is static.
        /// </summary>
        static string serialNo;

        Texture2D rateImg;

        public StoreUI()
            : base(new Rect((Game.screenWidth - 200) >> 1, (Game.screenHeight - 278) >> 1, 200, 278), "Store")
        {
            listItemStyle = new GUIStyle(frameStyle);
            listItemStyle.active.background = (Texture2D)Resources.Load("gui/window/frame_selected");

            // The bonus image loads only when AddPointRate is exactly 1.5; rates of 1 or less
            // clear it, and other rates above 1 leave it null.
            if (GameData.gameData.envData.Params.AddPointRate > 1)
            {
                if (GameData.gameData.envData.Params.AddPointRate == 1.5)
                {
                    rateImg = (Texture2D)Resources.Load("gui/store/img150");
                }
            }
            else
            {
                rateImg = null;
            }

            // Built-in entries fill the list only while it is empty, so they are shown until a
            // received product list replaces them.
            if (products.Count == 0)
            {
                var p = new StoreKitProduct();
                p.productIdentifier = "10005";
                p.price = "4.99";
                p.title = "50 C";
                p.currencySymbol = "$";
                products.Add(p);
                
                p = new StoreKitProduct();
                p.productIdentifier = "10010";
                p.price = "9.99";
                p.title = "125 C";
                p.currencySymbol = "$";
                products.Add(p);

                p = new StoreKitProduct();
                p.productIdentifier = "10025";
                p.price = "24.99";
                p.title = "350 C";
                p.currencySymbol = "$";
                products.Add(p);

                p = new StoreKitProduct();
                p.productIdentifier = "10050";
                p.price = "49.99";
                p.title = "800 C";
                p.currencySymbol = "$";
                products.Add(p);

                p = new StoreKitProduct();
                p.productIdentifier = "10100";
                p.price = "99.99";
                p.title = "2000 C";
                p.currencySymbol = "$";
                products.Add(p);
            }

            // Without payment permission the built-in list stays and no product request is made.
            if (!StoreKitBinding.canMakePayments())
            {
                return;
            }
            // Instance handlers; whichever result arrives removes both subscriptions.
            StoreKitManager.productListReceived += new StoreKitManager.ProductListReceivedEventHandler(StoreKitManager_productListReceived);
            StoreKitManager.productListRequestFailed += new StoreKitManager.StoreKitErrorEventHandler(StoreKitManager_productListRequestFailed);
            StoreKitBinding.requestProductData(string.Join(",", productIds));
        }

        /// <summary>
        /// Runs once for the type, before its first use, so the reset handler is registered a
        /// single time.
        /// </summary>
        static StoreUI()
        {
            Game.OnRestStaticValue += new GlobalEventHandler(Game_OnRestStaticValue);
        }

        /// <summary>
        /// Detaches the success handler on the game's static reset, so a later Init starts from no
        /// subscription.
        /// </summary>
        private static void Game_OnRestStaticValue()
        {            
            StoreKitManager.purchaseSuccessful -= StoreKitManager_purchaseSuccessful;         
        }

        /// <summary>
        /// Initialises the binding with its fixed arguments and subscribes the success handler only
        /// when payments are allowed.
        /// </summary>
        public static void Init()
        {
            StoreKitBinding.init("11", false);
            if (StoreKitBinding.canMakePayments())
            {                
                StoreKitManager.purchaseSuccessful += StoreKitManager_purchaseSuccessful;                
            }
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            list.OnGUI<StoreKitProduct>(enabled, new Rect(0, 0, client.width, client.height - 38), products, OnGUI_Item,blankStyle);

            string btn = OnGUI_Bottom(btns, new bool[] { enabled, enabled });
            switch (btn)
            {
                case BTN_CLOSE:
                    Close();
                    break;
                case BTN_SYNC:
                    new SyncReceipt().Run();
                    break;
            }
        }

        /// <summary>
        /// Results, including null for a missing resource, are cached, so each identifier is loaded
        /// at most once per window.
        /// </summary>
        private Texture2D GetIcon(string id)
        {
            Texture2D icon;
            if (!icons.TryGetValue(id,out icon))
            {
                icon = (Texture2D)Resources.Load("icon/consume/" + id);
                icons.Add(id,icon);
            }
            return icon;
        }

        private void OnGUI_Item(bool enabled, Rect clip, Rect r, StoreKitProduct data)
        {
            GUI2X.BeginGroup(r);

            GUI.enabled = enabled;
            // The whole row is the button; a tap shows a processing message and attaches the
            // failure and cancel handlers before the purchase request.
            if (SoundButton.OnGUI(new Rect(0, 0, r.width, r.height),string.Empty, listItemStyle))
            {
                if (StoreKitBinding.canMakePayments())
                {
                    MessageBox.Show("Processing Store Purchase...");
                    StoreKitManager.purchaseFailed += new StoreKitManager.StoreKitErrorEventHandler(StoreKitManager_purchaseFailed);
                    StoreKitManager.purchaseCancelled += new StoreKitManager.StoreKitErrorEventHandler(StoreKitManager_purchaseCancelled);
                    StoreKitBinding.purchaseProduct(data.productIdentifier,1);
                }
            }
            GUI.enabled = true;

            // Icon on the left, the optional rate image at x 100, then title and price beside the
            // icon.
            Texture2D icon = GetIcon(data.productIdentifier);
            if (icon != null)
            {
                GUI2X.DrawTexture(new Rect(4, 4, 32, 32),icon);
            }

            if (rateImg!=null)
            {
                GUI2X.DrawTexture(new Rect(100, 4, 73, 31), rateImg);
            }

            GUI2X.Label(new Rect(44, 4, r.width - 44, 16), data.title, textStyleL);
            GUI2X.Label(new Rect(44, 20, r.width - 44, 16), data.currencySymbol + " " + data.price, textStyleL);
            
            GUI2X.EndGroup();
        }

        /// <summary>
        /// Both error handlers detach the pair; a cancel closes all message boxes, the processing
        /// one included, and a failure shows the error. Neither does more once the player is logged
        /// out.
        /// </summary>
        static void StoreKitManager_purchaseCancelled(string error)
        {
            StoreKitManager.purchaseFailed -= StoreKitManager_purchaseFailed;
            StoreKitManager.purchaseCancelled -= StoreKitManager_purchaseCancelled;

            if (!GameData.gameData.Logined)
            {
                return;
            }


            MessageBox.CloseAll();
        }

        static void StoreKitManager_purchaseFailed(string error)
        {            
            StoreKitManager.purchaseFailed -= StoreKitManager_purchaseFailed;
            StoreKitManager.purchaseCancelled -= StoreKitManager_purchaseCancelled;

            if (!GameData.gameData.Logined)
            {
                return;
            }

            MessageBox.Show(error, null, null, "OK");
        }

        /// <summary>
        /// Detaches the error handlers and, if logged in, sends the product identifier, receipt and
        /// quantity to the server.
        /// </summary>
        private static void StoreKitManager_purchaseSuccessful(string productIdentifier, string receipt, int quantity)
        {
            StoreKitManager.purchaseFailed -= StoreKitManager_purchaseFailed;
            StoreKitManager.purchaseCancelled -= StoreKitManager_purchaseCancelled;

            if (!GameData.gameData.Logined)
            {
                return;
            }

            GameEventHandler h = null;
            h = delegate(GameEventArgs e)
            {
                // Only the reply to this purchase's command counts, and an error reply leaves the
                // handler waiting.
                if (e.serialNo == serialNo && e.code!="error")
                {
                    int point=0;
                    try
                    {
                        // The amount comes from AddPoint/Point in the reply XML; a missing element
                        // or parse failure leaves it 0, which just closes the message boxes
                        // instead of announcing an amount.
                        point = e.data.Element("AddPoint").Element("Point").Int32Value();
                    }
                    catch (System.Exception)
                    {
                    	
                    }
                    if (point == 0)
                    {
                        MessageBox.CloseAll();
                    }
                    else
                    {
                        MessageBox.Show("Purchase successfully, you will get " + point + " C later.", null, null, "OK");
                    }
                    GameData.gameData.OnSendCmdReturn-=h;
                    // The transaction is completed only here, after a matching non-error reply.
                    StoreKitBinding.completeAndRecordTransaction(receipt);

                    Debug.Log("充值成功"+e.code);
                }
            };

            GameData.gameData.OnSendCmdReturn+=h;
            serialNo = GameData.gameData.SendCmd(GameCmd.My_AddPoint, false, productIdentifier, receipt, quantity);
        }


        /// <summary>
        /// On failure the current list is kept and the error is shown.
        /// </summary>
        void StoreKitManager_productListRequestFailed(string error)
        {
            StoreKitManager.productListReceived -= new StoreKitManager.ProductListReceivedEventHandler(StoreKitManager_productListReceived);
            StoreKitManager.productListRequestFailed -= new StoreKitManager.StoreKitErrorEventHandler(StoreKitManager_productListRequestFailed);

            MessageBox.Show(error, null, null, "OK");
        }

        void StoreKitManager_productListReceived(List<StoreKitProduct> productList)
        {
            StoreKitManager.productListReceived -= new StoreKitManager.ProductListReceivedEventHandler(StoreKitManager_productListReceived);
            StoreKitManager.productListRequestFailed -= new StoreKitManager.StoreKitErrorEventHandler(StoreKitManager_productListRequestFailed);

            // Sorted by string.Compare of identifiers before replacing the shared list.
            productList.Sort((x,y)=>string.Compare(x.productIdentifier, y.productIdentifier));
            products=productList;
        }
    }
}
