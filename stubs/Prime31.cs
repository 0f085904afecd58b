// Stand-in for Google Play in-app billing through the Prime31 plug-in, a billing service that cannot be had
// here. It answers on a later frame of the engine, never inside the call, and unpaid: a purchase fails.
// Only a test's own call sets sIsPaid (then purchases succeed) or puts purchases into sPurchases.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31 {

    public class GooglePurchase {

        public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

        public string productId;
        public GooglePurchaseState purchaseState;
    }

    public class GoogleSkuInfo {

        public string productId;
    }

    public static class GoogleIABManager {

        public static Action billingSupportedEvent;
        public static Action<string> billingNotSupportedEvent;
        public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static Action<string> queryInventoryFailedEvent;
        public static Action<GooglePurchase> purchaseSucceededEvent;
        public static Action<string, int> purchaseFailedEvent;
        public static Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static Action<string> consumePurchaseFailedEvent;
    }

    public static class GoogleIAB {

        public static bool sIsPaid;
        public static List<GooglePurchase> sPurchases = new List<GooglePurchase>();

        /// <summary>
        /// This stub always reports billing as supported a frame later and ignores the key, unlike
        /// the plug-in, which reports what Google Play answers.
        /// </summary>
        public static void init(string inPublicKey) {

            Engine.sNextFrame.Add(() => GoogleIABManager.billingSupportedEvent?.Invoke());
        }

        public static void queryInventory(string[] inProductIds) {

            Engine.sNextFrame.Add(() => {

                List<GoogleSkuInfo> tSkus = new List<GoogleSkuInfo>();

                // Every requested id comes back as a product here, even an unknown one; Google
                // Play returns details only for products it knows.
                foreach (string tProductId in inProductIds) {

                    tSkus.Add(new GoogleSkuInfo { productId = tProductId });
                }

                List<GooglePurchase> tOwned = sPurchases.FindAll(tPurchase => Array.IndexOf(inProductIds, tPurchase.productId) >= 0);
                GoogleIABManager.queryInventorySucceededEvent?.Invoke(tOwned, tSkus);
            });
        }

        public static void purchaseProduct(string inProductId) {

            Engine.sNextFrame.Add(() => {

                if (!sIsPaid) {

                    GoogleIABManager.purchaseFailedEvent?.Invoke("Billing stand-in: not paid", 1);
                    return;
                }

                GooglePurchase tPurchase = new GooglePurchase { productId = inProductId };
                sPurchases.Add(tPurchase);
                GoogleIABManager.purchaseSucceededEvent?.Invoke(tPurchase);
            });
        }

        public static void consumeProduct(string inProductId) {

            Engine.sNextFrame.Add(() => {

                GooglePurchase tPurchase = sPurchases.Find(tOwned => tOwned.productId == inProductId && tOwned.purchaseState == GooglePurchase.GooglePurchaseState.Purchased);

                if (tPurchase == null) {

                    GoogleIABManager.consumePurchaseFailedEvent?.Invoke("Billing stand-in: not owned: " + inProductId);
                    return;
                }

                sPurchases.Remove(tPurchase);
                GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(tPurchase);
            });
        }

        /// <summary>
        /// Does nothing here, whereas the plug-in releases its billing service connection.
        /// </summary>
        public static void unbindService() {

        }

        internal static void Reset() {

            sIsPaid = false;
            sPurchases.Clear();

            foreach (System.Reflection.FieldInfo tEvent in typeof(GoogleIABManager).GetFields()) {

                tEvent.SetValue(null, null);
            }
        }
    }
}
