/*
 * Wraps Google in-app billing (Prime31 GoogleIAB) as a persistent singleton that reports purchase
 * outcomes through C# events. Start maps Android ids and calls init. When billing is supported, an
 * inventory query runs; its success marks products available, replays owned purchases and unlocks
 * Purchase. Purchase runs a fixed chain of guards, sets mIsProcessing and asks the store, and the
 * store callbacks clear that flag and raise the events. Consumables are consumed after purchase,
 * so their success is reported only when consumption completes. In the editor, purchases are
 * simulated after three seconds according to mDebugTrans.
 */
using UnityEngine;
using System.Collections;
using System;
using Prime31;
using System.Collections.Generic;

[AddComponentMenu("Prisavio/StoreKit/NoStoreKit")]

public class NoStoreKit : MonoBehaviour {

    /// <summary>
    /// Set by the first instance to Awake. NoStoreKitPurchase reaches the store through it.
    /// </summary>
    public static NoStoreKit sInstance;

    public bool mIsDebugAndroid;
    public DebugTransactionType mDebugTrans;

    /// <summary>
    /// Configured products. Their ids may be replaced by Android ids in Start, and their
    /// availability is set by inventory results. Purchase(int) indexes into this list.
    /// </summary>
    public List<ProductInfo> mProductInfos;

    /// <summary>
    /// Set when an inventory query succeeds and cleared when one fails. Outside the editor,
    /// Purchase refuses to run while it is false.
    /// </summary>
    private bool mIsProductListReturned;
    /// <summary>
    /// True from an inventory request until its success or failure callback. During that time
    /// Purchase answers "Try Again".
    /// </summary>
    private bool mIsProductListProcessing;

    /// <summary>
    /// Set by the billing support callbacks. It is also set true in Start when offline, but
    /// Purchase rejects offline requests before it checks this flag.
    /// </summary>
    private bool mIsPurchaseAllowed;

    /// <summary>
    /// Blocks overlapping purchases: it is set before a store or debug request and cleared by the
    /// callback that ends that request.
    /// </summary>
    private bool mIsProcessing;



    public delegate void OnAction();
    public event OnAction HandleTransactionStart;

    public delegate void OnFail(string inError);

    public event OnFail HandleTransactionCancel;
    public event OnFail HandleTransactionFail;

    public delegate void OnTransaction(ProductInfo inProductInfo);

    public event OnTransaction HandleTransactionSuccess;

    public event OnTransaction HandleTransactionRefund;

    public enum DebugTransactionType { kSuccess, kFail, kCancel };


    private void Awake() {

        // Only the first instance survives and persists across scene loads; later duplicates
        // destroy their own GameObject.
        if (sInstance == null) {

            sInstance = this;
            DontDestroyOnLoad(gameObject);

            if (mIsDebugAndroid) {

                Debug.LogWarning("NoStoreKit: mIsDebugAndroid is ON!");
            }
        }
        else if (sInstance != this) {

            Destroy(gameObject);
        }
    }


    public string mIABPublicKey = string.Empty;
    /// <summary>
    /// When non-empty, the inventory callbacks either replay Purchase with this id after a
    /// successful query or report "No List" after a failed one. Either way, they clear it.
    /// </summary>
    private string mPurchaseRequestedProductId = string.Empty;

    private IEnumerator Start() {

        if (mIABPublicKey == string.Empty) {

            Debug.LogWarning("NoStoreKit:IAB Key Not Set");
        }

        // Defers the rest of setup by one frame.
        yield return null;

        // A non-empty Android id replaces the generic id, so later lookups, queries and callbacks
        // all compare against the Android id.
        for (int i = 0; i < mProductInfos.Count; ++i) {

            if (mProductInfos[i].mProductIdAndroid != string.Empty) {

                mProductInfos[i].mProductId = mProductInfos[i].mProductIdAndroid;
            }
        }

        // Attached before init, so they are in place when init's outcome is reported.
        GoogleIABManager.billingSupportedEvent += OnIABBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += OnIABBillingNotSupported;

        // Init is attempted only while a network is reachable. Offline, no inventory query runs
        // from here, so Purchase later fails on the network or product-list checks.
        if (Application.internetReachability != NetworkReachability.NotReachable) {

            GoogleIAB.init(mIABPublicKey);
        }
        else {

            mIsPurchaseAllowed = true;
        }
    }

    /// <summary>
    /// Editor simulation: waits three seconds, raises the event chosen by mDebugTrans, then clears
    /// mIsProcessing. A success passes the info looked up by id, which is null for an id that is
    /// not in the list.
    /// </summary>
    private IEnumerator DebugTransaction(string inProductId) {

        Debug.Log("NoStoreKit: DebugTransaction");
        yield return new WaitForSeconds(3);

        switch (mDebugTrans) {

            case DebugTransactionType.kSuccess:

                if (HandleTransactionSuccess != null) {

                    HandleTransactionSuccess(GetProductInfo(inProductId));
                }
                break;

            case DebugTransactionType.kFail:

                if (HandleTransactionFail != null) {

                    HandleTransactionFail("Debug Fail");
                }
                break;

            case DebugTransactionType.kCancel:

                if (HandleTransactionCancel != null) {

                    HandleTransactionCancel("Debug Cancel");
                }
                break;
        }

        mIsProcessing = false;
    }

    /// <summary>
    /// Builds the id array for inventory queries, in list order.
    /// </summary>
    private string[] GetProductIds() {

        string[] outProductIds = new string[mProductInfos.Count];

        for (int i = 0; i < mProductInfos.Count; ++i) {

            outProductIds[i] = mProductInfos[i].mProductId;
        }

        return outProductIds;
    }


    /// <summary>
    /// An out-of-range index is ignored without raising any event.
    /// </summary>
    public void Purchase(int inProductIndex) {

        if (inProductIndex < 0 || inProductIndex >= mProductInfos.Count) {

            return;
        }

        Purchase(mProductInfos[inProductIndex].mProductId);
    }

    /// <summary>
    /// Linear search by id; returns the first match, or null if there is none.
    /// </summary>
    private ProductInfo GetProductInfo(string inProductId) {

        for (int i = 0; i < mProductInfos.Count; ++i) {

            if (mProductInfos[i].mProductId == inProductId) {

                return mProductInfos[i];
            }
        }

        return null;
    }


    public void Purchase(string inProductIdentifier) {

        // Raised before any guard, so listeners see a start event even for requests that are
        // rejected immediately below.
        if (HandleTransactionStart != null) {

            HandleTransactionStart();
        }

        // In the editor every guard is skipped, including the busy check, and the request is
        // simulated.
        if (Application.isEditor) {

            mIsProcessing = true;
            StartCoroutine(DebugTransaction(inProductIdentifier));
            return;
        }

        // The guards run in a fixed order, and the first one that fails sets the error string:
        // network, billing allowed, product list, busy, then product availability.
        if (Application.internetReachability == NetworkReachability.NotReachable) {

            Debug.Log("NoStoreKit:Fail:No Internet");
            if (HandleTransactionFail != null) {

                HandleTransactionFail("No Net");
            }
            return;
        }
        
        if (!mIsPurchaseAllowed) {

            Debug.Log("NoStoreKit:Fail:Purchase Not Allowed");
            if (HandleTransactionFail != null) {

                HandleTransactionFail("Locked");
            }
            return;
        }


        if (!mIsProductListReturned || mIsProductListProcessing) {

            if (mIsProductListProcessing) {

                Debug.Log("NoStoreKit:Fail:Product List Processing");

                if (HandleTransactionFail != null) {

                    HandleTransactionFail("Try Again");
                }
                return;
            }
            else {

                Debug.Log("NoStoreKit:Fail:No Product List");
                if (HandleTransactionFail != null) {

                    HandleTransactionFail("No Products");
                }
                return;
            }
        }

        // Only one store request can be pending at a time; a second call while one is pending
        // fails with "Busy".
        if (mIsProcessing) {

            Debug.Log("NoStoreKit:Fail:Busy");
            if (HandleTransactionFail != null) {

                HandleTransactionFail("Busy");
            }
            return;
        }


        ProductInfo info = null;

        for (int i = 0; i < mProductInfos.Count; ++i) {

            if (mProductInfos[i].mProductId == inProductIdentifier) {

                info = mProductInfos[i];
                break;
            }
        }

        // A product missing from the list and a product the inventory query did not report both
        // fail as "No Product".
        if (info == null || !info.mIsAvailable) {

            Debug.Log("NoStoreKit:Fail:Product Not Found:" + inProductIdentifier);
            if (HandleTransactionFail != null) {

                HandleTransactionFail("No Product");
            }
            return;
        }

        // Set before the request, so the matching callback can clear it.
        mIsProcessing = true;
        GoogleIAB.purchaseProduct(inProductIdentifier);
    }

    /// <summary>
    /// Queries the inventory again. On success, owned non-consumables are reported again, owned
    /// consumables are consumed, and refunds raise HandleTransactionRefund.
    /// </summary>
    public void RestorePurchases() {

        GoogleIAB.queryInventory(GetProductIds());
        mIsProductListProcessing = true;
    }


    /// <summary>
    /// Store callbacks are attached only while the component is enabled. Results that arrive while
    /// it is disabled are not handled, so mIsProcessing would stay set.
    /// </summary>
    private void OnEnable() {

        GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
        GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
    }

    private void OnDisable() {

        GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;
        GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;
    }

    private void OnDestroy() {

        GoogleIAB.unbindService();
    }


    #region Event handlers

    /// <summary>
    /// Unsupported billing makes Purchase fail with "Locked".
    /// </summary>
    void OnIABBillingNotSupported(string obj) {

        mIsPurchaseAllowed = false;
    }

    /// <summary>
    /// Once billing is confirmed, purchases are allowed and the product list is requested; Purchase
    /// stays blocked until that list returns.
    /// </summary>
    void OnIABBillingSupported() {

        mIsPurchaseAllowed = true;
        GoogleIAB.queryInventory(GetProductIds());

        mIsProductListProcessing = true;
    }

    /// <summary>
    /// A failed consume ends the transaction as a failure, even though the store purchase itself
    /// went through.
    /// </summary>
    void OnConsumePurchaseFailed(string obj) {

        if (HandleTransactionFail != null) {

            HandleTransactionFail("Fail");
        }
        mIsProcessing = false;
    }

    /// <summary>
    /// Final step for consumables: success is reported with the configured info for the consumed
    /// id.
    /// </summary>
    void OnConsumePurchaseSucceeded(GooglePurchase obj) {

        Debug.Log("Consume" + obj.purchaseState);
        if (HandleTransactionSuccess != null) {

            HandleTransactionSuccess(GetProductInfo(obj.productId));
        }
        mIsProcessing = false;
    }

    /// <summary>
    /// The response code is ignored, and every failure is raised as "Fail". HandleTransactionCancel
    /// is raised only by the editor simulation.
    /// </summary>
    void OnPurchaseFailed(string obj, int inResponse) {

        if (HandleTransactionFail != null) {

            HandleTransactionFail("Fail");
        }
        mIsProcessing = false;
    }

    /// <summary>
    /// Consumables are consumed first and reported by OnConsumePurchaseSucceeded, which keeps
    /// mIsProcessing set until then; non-consumables are reported here. An id that is not in the
    /// list raises nothing and leaves mIsProcessing set.
    /// </summary>
    void OnPurchaseSucceeded(GooglePurchase obj) {

        Debug.Log("Purchase:" + obj.purchaseState);
        for (int i = 0; i < mProductInfos.Count; ++i) {

            if (obj.productId == mProductInfos[i].mProductId) {

                if (mProductInfos[i].mIsConsumable) {

                    GoogleIAB.consumeProduct(mProductInfos[i].mProductId);
                }
                else {

                    if (HandleTransactionSuccess != null) {

                        HandleTransactionSuccess(GetProductInfo(obj.productId));
                    }
                    mIsProcessing = false;
                }

                return;
            }
        }
    }

    void OnQueryInventoryFailed(string obj) {

        Debug.Log("NoStoreKit:QueryInventoryFailed");

        // Marks the list as not returned, so Purchase answers "No Products" until a later query
        // succeeds.
        mIsProductListProcessing = false;
        mIsProductListReturned = false;

        if (mPurchaseRequestedProductId != string.Empty) {

            Debug.Log("NoStoreKit:Fail:No Product List");

            mPurchaseRequestedProductId = string.Empty;
            if (HandleTransactionFail != null) {

                HandleTransactionFail("No List");
            }
        }
    }


    void OnQueryInventorySucceeded(List<GooglePurchase> arg1, List<GoogleSkuInfo> arg2) {

        // Debug mode appends the four Android test ids as available consumables on every
        // successful query, so repeated queries add duplicates, and GetProductInfo returns the
        // first of them.
        if (mIsDebugAndroid) {

            mProductInfos.Add(ProductInfo.Create("android.test.purchased"));
            mProductInfos.Add(ProductInfo.Create("android.test.canceled"));
            mProductInfos.Add(ProductInfo.Create("android.test.refunded"));
            mProductInfos.Add(ProductInfo.Create("android.test.item_unavailable"));
        }

        Debug.Log("NoStoreKit:ProcuctAvailableCount:" + arg2.Count);

        // Availability is only ever set to true here; a product that is absent from a later query
        // keeps its earlier flag.
        for (int i = 0; i < arg2.Count; ++i) {

            Debug.Log("NoStoreKit:ProductAvailable:" + arg2[i].productId);

            for (int j = 0; j < mProductInfos.Count; ++j) {

                if (mProductInfos[j].mProductId == arg2[i].productId) {

                    mProductInfos[j].mIsAvailable = true;
                    break;
                }
            }
        }

        // Replays owned purchases. Purchased consumables are consumed and reported on consume
        // success, purchased non-consumables report success, refunds raise the refund event, and
        // cancellations are only logged. The inner loop does not break, so every list entry with a
        // matching id is handled. Replayed successes do not change mIsProcessing.
        for (int i = 0; i < arg1.Count; ++i) {

            for (int j = 0; j < mProductInfos.Count; ++j) {

                if (mProductInfos[j].mProductId == arg1[i].productId) {

                    switch (arg1[i].purchaseState) {

                        case GooglePurchase.GooglePurchaseState.Purchased:


                            if (mProductInfos[j].mIsConsumable) {

                                GoogleIAB.consumeProduct(mProductInfos[j].mProductId);
                            }
                            else {

                                if (HandleTransactionSuccess != null) {

                                    Debug.Log("NoStoreKit:" + arg1[i].productId + ":Purchased");
                                    HandleTransactionSuccess(mProductInfos[j]);
                                }
                            }

                            break;

                        case GooglePurchase.GooglePurchaseState.Cancelled:

                            Debug.Log("NoStoreKit:" + arg1[i].productId + ":Canceled");
                            break;

                        case GooglePurchase.GooglePurchaseState.Refunded:

                            if (HandleTransactionRefund != null) {

                                Debug.Log("NoStoreKit:" + arg1[i].productId + ":Refunded");
                                HandleTransactionRefund(mProductInfos[j]);
                            }
                            break;
                    }
                }
            }
        }

        // These flags are set after the replay, so a deferred Purchase below passes the
        // product-list guards.
        mIsProductListReturned = true;
        mIsProductListProcessing = false;

        if(mPurchaseRequestedProductId != string.Empty) {

            string tProductId = mPurchaseRequestedProductId;
            mPurchaseRequestedProductId = string.Empty;

            // Retries the pending id through the full Purchase path, which raises
            // HandleTransactionStart again.
            Purchase(tProductId);
        }
    }

    #endregion
}
