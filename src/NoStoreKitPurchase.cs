/*
 * Turns a button press into a store purchase through the NoStoreKit singleton. A selected Android
 * test product takes priority when the store's debug mode is on. Otherwise a non-empty mProductId
 * is bought, and only when that is empty is mProductIndex used.
 */
using UnityEngine;

[RequireComponent(typeof(NoButton))]
[AddComponentMenu("Prisavio/StoreKit/NoStoreKitPurchaseButton")]
public class NoStoreKitPurchase : MonoBehaviour {

    /// <summary>
    /// Used only when mProductId is empty; NoStoreKit ignores out-of-range values.
    /// </summary>
    public int mProductIndex;

    public string mProductId = string.Empty;

    public AndroidDebugProductId mAndroidDebugProduct = AndroidDebugProductId.kNone;

    public enum AndroidDebugProductId { kNone, kPurchased, kCanceled, kRefunded, kUnavailable };


    private void Awake() {

        GetComponent<NoButton>().HandleButtonTriggered += OnButton;
    }

    private void OnButton() {

        // NoStoreKit.sInstance must exist at press time. These test ids match the ones NoStoreKit
        // adds after a debug inventory query.
        if (mAndroidDebugProduct != AndroidDebugProductId.kNone && NoStoreKit.sInstance.mIsDebugAndroid) {

            switch (mAndroidDebugProduct) {

                case AndroidDebugProductId.kPurchased:

                    NoStoreKit.sInstance.Purchase("android.test.purchased");
                    break;

                case AndroidDebugProductId.kCanceled:

                    NoStoreKit.sInstance.Purchase("android.test.canceled");
                    break;

                case AndroidDebugProductId.kRefunded:

                    NoStoreKit.sInstance.Purchase("android.test.refunded");
                    break;

                case AndroidDebugProductId.kUnavailable:

                    NoStoreKit.sInstance.Purchase("android.test.item_unavailable");
                    break;
            }
        }
        else if (mProductId != string.Empty) {

            NoStoreKit.sInstance.Purchase(mProductId);
        }
        else {

            NoStoreKit.sInstance.Purchase(mProductIndex);
        }
    }
}
