/*
 * Resends the store's saved transactions to the server one at a time with My_AddPoint, starting
 * from the last, and shows a completion message once none remain. Run takes the list and starts
 * Process. Each matching non-error reply removes its handler and calls Process for the next
 * transaction, so logging out or setting canceled stops the chain at the next step.
 */
using System.Collections.Generic;
using Data;
using StoreKit;
using System.Linq;

namespace MyGUI
{
   public  class SyncReceipt
    {
       private GameData gameData;
       private List<StoreKitTransaction> ts;


       public bool canceled;

      public SyncReceipt()
        {
            gameData = GameData.gameData;
        }

      public void Run()
      {
          ts = StoreKitBinding.getAllSavedTransactions();
         
          Process();
      }

      /// <summary>
      /// Needs ts from Run; an empty list at the start shows the completion message at once.
      /// </summary>
      public void Process()
      {
          if (!gameData.Logined || canceled)
          {
              return;
          }

          if (ts.Count > 0)
          {
              var t = ts.Last();
              ts.RemoveAt(ts.Count - 1);

              string serialNo = null;
              GameEventHandler h = null;
              h = delegate(GameEventArgs args)
              {
                  if (args.serialNo == serialNo && args.code != "error")
                  {
                      gameData.OnSendCmdReturn -= h;
                      Process();                      
                  }
              };
              UnityEngine.Debug.Log("process:"+t.productIdentifier);
              gameData.OnSendCmdReturn += h;
              serialNo = gameData.SendCmd(GameCmd.My_AddPoint, false, t.productIdentifier, t.base64EncodedTransactionReceipt, t.quantity);
          }
          else
          {
              MessageBox.Show("Synchronize complete.", null, null, "OK");             
          }
      }

    }
}
