/*
 * Drives NoStoreKit through the Prime31 billing stub, whose answers arrive only on later frames,
 * and checks the exact order of the store's events. Each test seeds the stub's paid flag, owned
 * purchases, reachability or editor flag, then builds a store with three products. It runs whole
 * one-second frames and compares the recorded events. Engine.Reset in the base constructor also
 * clears the billing stub, but the store's static instance needs its own reset.
 */
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using Xunit;

public class StoreTests : EngineTest {

    private List<string> mEvents = new List<string>();

    public StoreTests() {

        // sInstance is static and Engine.Reset does not touch it, so a store from an earlier test
        // would otherwise remain.
        NoStoreKit.sInstance = null;
    }

    /// <summary>
    /// Index 0 is "coins" with its own Android id; indices 1 "unlock" and 2 "ads" have empty
    /// Android ids and are non-consumable. Each handler appends a tag such as "Success:unlock" to
    /// mEvents.
    /// </summary>
    private NoStoreKit MakeStore(bool inIsDebugAndroid = false) {

        NoStoreKit tStore = Make<NoStoreKit>("Store");
        tStore.mIsDebugAndroid = inIsDebugAndroid;
        tStore.mProductInfos = new List<ProductInfo> {
            new ProductInfo { mProductId = "coins", mProductIdAndroid = "android.coins" },
            new ProductInfo { mProductId = "unlock", mProductIdAndroid = "", mIsConsumable = false },
            new ProductInfo { mProductId = "ads", mProductIdAndroid = "", mIsConsumable = false }
        };
        tStore.HandleTransactionStart += () => mEvents.Add("Start");
        tStore.HandleTransactionSuccess += inInfo => mEvents.Add("Success:" + inInfo.mProductId);
        tStore.HandleTransactionRefund += inInfo => mEvents.Add("Refund:" + inInfo.mProductId);
        tStore.HandleTransactionFail += inError => mEvents.Add("Fail:" + inError);
        tStore.HandleTransactionCancel += inError => mEvents.Add("Cancel:" + inError);
        tStore.gameObject.SetActive(true);
        return tStore;
    }

    /// <summary>
    /// Each frame is one second of game time, so Frames(3) lets three seconds pass at timeScale 1.
    /// </summary>
    private static void Frames(int inCount) {

        for (int i = 0; i < inCount; ++i) {

            Engine.RunFrame(1);
        }
    }

    [Fact]
    public void AtStartOwnedProductsAreReportedAndRestorePurchasesReportsThemAgain() {

        GoogleIAB.sPurchases.Add(new GooglePurchase { productId = "android.coins" });
        GoogleIAB.sPurchases.Add(new GooglePurchase { productId = "unlock" });
        // A refunded purchase, expected to come back as a Refund event rather than a Success.
        GoogleIAB.sPurchases.Add(new GooglePurchase { productId = "ads", purchaseState = GooglePurchase.GooglePurchaseState.Refunded });
        NoStoreKit tStore = MakeStore();

        Frames(4);
        // The coins entry's id is expected to have become its Android id by now.
        Assert.Equal("android.coins", tStore.mProductInfos[0].mProductId);
        Assert.True(tStore.mProductInfos.TrueForAll(tInfo => tInfo.mIsAvailable));
        Assert.Equal(new[] { "Success:unlock", "Refund:ads" }, mEvents);

        // The coins success is expected one frame after the others.
        Frames(1);
        Assert.Equal(new[] { "Success:unlock", "Refund:ads", "Success:android.coins" }, mEvents);

        mEvents.Clear();
        tStore.RestorePurchases();
        Frames(1);
        // Restoring is expected to report unlock and ads again, but not coins.
        Assert.Equal(new[] { "Success:unlock", "Refund:ads" }, mEvents);
    }

    /// <summary>
    /// Expected outcomes: an empty id buys the indexed product, coins, and a set id wins. An unpaid
    /// billing stub gives "Fail:Fail". Android debug mode with kPurchased buys Google Play's
    /// reserved test product instead.
    /// </summary>
    [Theory]
    [InlineData(true, 0, "", false, NoStoreKitPurchase.AndroidDebugProductId.kNone, "Success:android.coins")]
    [InlineData(true, 0, "unlock", false, NoStoreKitPurchase.AndroidDebugProductId.kNone, "Success:unlock")]
    [InlineData(false, 0, "unlock", false, NoStoreKitPurchase.AndroidDebugProductId.kNone, "Fail:Fail")]
    [InlineData(true, 0, "unlock", true, NoStoreKitPurchase.AndroidDebugProductId.kPurchased, "Success:android.test.purchased")]
    public void AClickOnAPurchaseButtonBuysItsProduct(bool inIsPaid, int inIndex, string inProductId, bool inIsDebugAndroid, NoStoreKitPurchase.AndroidDebugProductId inDebugProduct, string inExpected) {

        GoogleIAB.sIsPaid = inIsPaid;
        MakeStore(inIsDebugAndroid);
        NoStoreKitPurchase tButton = Make<NoStoreKitPurchase>("Buy");
        tButton.mProductIndex = inIndex;
        tButton.mProductId = inProductId;
        tButton.mAndroidDebugProduct = inDebugProduct;
        tButton.gameObject.SetActive(true);
        Frames(4);

        tButton.gameObject.SendMessage("OnMouseUpAsButton");
        Frames(2);
        Assert.Equal(new[] { "Start", inExpected }, mEvents);
    }

    /// <summary>
    /// Expected outcomes: after 2 frames a purchase fails as "Locked", and after 3 as "Try Again".
    /// Offline from the start gives "No Products", and offline only at purchase gives "No Net". An
    /// unknown id gives "No Product".
    /// </summary>
    [Theory]
    [InlineData(2, false, false, "unlock", "Fail:Locked")]
    [InlineData(3, false, false, "unlock", "Fail:Try Again")]
    [InlineData(4, true, false, "unlock", "Fail:No Products")]
    [InlineData(4, false, true, "unlock", "Fail:No Net")]
    [InlineData(4, false, false, "nothing", "Fail:No Product")]
    public void APurchaseFailsOnceWithTheReasonItChecks(int inFrames, bool inIsOfflineAtStart, bool inIsOfflineAtPurchase, string inProductId, string inExpected) {

        GoogleIAB.sIsPaid = true;
        Application.internetReachability = inIsOfflineAtStart ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        NoStoreKit tStore = MakeStore();
        Frames(inFrames);

        Application.internetReachability = inIsOfflineAtPurchase ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        tStore.Purchase(inProductId);
        Frames(3);
        Assert.Equal(new[] { "Start", inExpected }, mEvents);
    }

    [Fact]
    public void APurchaseWhileOneRunsIsBusyAndAnIndexOutOfRangeDoesNothing() {

        GoogleIAB.sIsPaid = true;
        NoStoreKit tStore = MakeStore();
        Frames(4);

        // With three products, index 3 is out of range and is expected to raise no event, not even
        // Start.
        tStore.Purchase(3);
        tStore.Purchase("unlock");
        // This call comes while the previous one runs, so it is expected to start and fail as
        // "Busy" at once, before the first succeeds on the next frame.
        tStore.Purchase("unlock");
        Frames(1);
        Assert.Equal(new[] { "Start", "Start", "Fail:Busy", "Success:unlock" }, mEvents);
    }

    [Theory]
    [InlineData(NoStoreKit.DebugTransactionType.kSuccess, "Success:unlock")]
    [InlineData(NoStoreKit.DebugTransactionType.kFail, "Fail:Debug Fail")]
    [InlineData(NoStoreKit.DebugTransactionType.kCancel, "Cancel:Debug Cancel")]
    public void InTheEditorAPurchaseAnswersAsSetAfterThreeSeconds(NoStoreKit.DebugTransactionType inDebugTrans, string inExpected) {

        Application.isEditor = true;
        NoStoreKit tStore = MakeStore();
        tStore.mDebugTrans = inDebugTrans;

        // No frames run before this editor purchase; its answer is expected after the third
        // one-second frame.
        tStore.Purchase("unlock");
        Frames(2);
        Assert.Equal(new[] { "Start" }, mEvents);

        Frames(1);
        Assert.Equal(new[] { "Start", inExpected }, mEvents);
    }

    [Fact]
    public void ASecondStoreDestroysItsOwnObject() {

        GoogleIAB.sPurchases.Add(new GooglePurchase { productId = "unlock" });
        NoStoreKit tFirst = MakeStore();
        // Both stores log into the same mEvents, so a single Success:unlock shows that only the
        // first store reported the owned purchase.
        MakeStore();

        Assert.Same(tFirst, NoStoreKit.sInstance);
        Frames(4);
        Assert.Equal(new[] { "Success:unlock" }, mEvents);
    }
}
