// The engine's part, as Unity and the scenes' data would play it: builds the objects that the game's scripts
// go on, activates them, runs frames and clicks, and prints what each script did.
using System;
using System.Collections.Generic;
using tk2dRuntime.TileMap;
using UnityEngine;

public static class Program {

    /// <summary>
    /// Deactivates the object before adding the component, so the stub holds back Awake and
    /// OnEnable until SetActive(true). By then the caller has filled in the fields, as a scene's
    /// data would.
    /// </summary>
    private static T Make<T>(string inName) where T : Component {

        GameObject tObject = new GameObject(inName);
        tObject.SetActive(false);
        return tObject.AddComponent<T>();
    }

    /// <summary>
    /// Makes an active object with no components but its transform and hangs it under inParent. The
    /// stub's Transform.parent appends it to the parent's child list, so child indices follow
    /// creation order.
    /// </summary>
    private static GameObject Child(string inName, Transform inParent) {

        GameObject tObject = new GameObject(inName);
        tObject.transform.parent = inParent;
        return tObject;
    }

    public static void Main(string[] inArgs) {

        Make<Splash>("Splash").gameObject.SetActive(true);

        // Runs 0.1-second frames until Application.LoadLevel records a name; the stub's LoadLevel
        // only stores that name and loads nothing.
        while (Application.loadedLevelName == null) {

            Engine.RunFrame(0.1f);
        }

        Console.WriteLine("Splash loaded level " + Application.loadedLevelName);

        // The second product has an empty Android id and is not consumable, like the "unlock"
        // product in StoreTests.
        NoStoreKit tStore = Make<NoStoreKit>("Store");
        tStore.mProductInfos = new List<ProductInfo> {
            new ProductInfo { mProductId = "coins", mProductIdAndroid = "android.coins" },
            new ProductInfo { mProductId = "unlock", mProductIdAndroid = "", mIsConsumable = false }
        };
        tStore.HandleTransactionStart += () => Console.WriteLine("Store: transaction started");
        tStore.HandleTransactionSuccess += inInfo => Console.WriteLine("Store: bought " + inInfo.mProductId);
        tStore.HandleTransactionRefund += inInfo => Console.WriteLine("Store: refunded " + inInfo.mProductId);
        tStore.HandleTransactionFail += inError => Console.WriteLine("Store: failed, " + inError);
        tStore.HandleTransactionCancel += inError => Console.WriteLine("Store: cancelled, " + inError);
        // The handlers are attached before activation, so no store event raised from Awake,
        // OnEnable or a later frame goes unheard.
        tStore.gameObject.SetActive(true);

        // The panel's first child is the background sprite. GetChild(1) below reads the tinted
        // copy that NoButtonHighlight is expected to add beside it, as GuiTests checks.
        GameObject tPanel = new GameObject("Panel");
        Child("Background", tPanel.transform).AddComponent<tk2dSprite>();
        NoStoreKitPurchase tBuy = Make<NoStoreKitPurchase>("Buy");
        // Both components sit on one object, so the single SendMessage below reaches the
        // OnMouseUpAsButton of each.
        tBuy.gameObject.AddComponent<NoButtonHighlight>().mButtonBackground = tPanel.transform.GetChild(0).gameObject;
        tBuy.gameObject.SetActive(true);

        // Waits for the store's answers, which the billing stub delivers only on later frames.
        while (!tStore.mProductInfos[0].mIsAvailable) {

            Engine.RunFrame(0.1f);
        }

        // GoogleIAB.sIsPaid is never set here, so the billing stub fails any purchase it is asked
        // for.
        tBuy.gameObject.SendMessage("OnMouseUpAsButton");
        Console.WriteLine("Buy clicked, highlight shown: " + tPanel.transform.GetChild(1).gameObject.activeSelf);
        Engine.RunFrame(0.1f);
        Console.WriteLine("Highlight shown: " + tPanel.transform.GetChild(1).gameObject.activeSelf);

        NoDynamicTextMesh tCoins = Make<NoDynamicTextMesh>("Coins");
        tCoins.mIsCommaSeperated = true;
        tCoins.gameObject.SetActive(true);
        // With grouping on, GuiTests expects the default "1234567" to read "1,234,567".
        tCoins.SetText(inArgs.Length > 0 ? inArgs[0] : "1234567");
        Console.WriteLine("Coins label: " + tCoins.GetComponent<tk2dTextMesh>().text);

        NoScreenSpaceCamera tCamera = Make<NoScreenSpaceCamera>("Camera");
        tCamera.GetComponent<Camera>().aspect = 1.5f;
        // The camera keeps the stub's default orthographicSize of 5.
        tCamera.gameObject.SetActive(true);
        NoScreenSpaceSlicedSprite tScreen = Make<NoScreenSpaceSlicedSprite>("Screen");
        tk2dSlicedSprite tSliced = tScreen.GetComponent<tk2dSlicedSprite>();
        tSliced.Collection = new tk2dSpriteCollectionData { halfTargetHeight = 32 };
        tScreen.mSize = new Vector2(1, 0.5f);
        tScreen.gameObject.SetActive(true);
        // One frame runs Start and Update; GuiTests also runs a frame before it reads the size.
        Engine.RunFrame(0.1f);
        Console.WriteLine("Screen panel size: " + tSliced.dimensions.x + " x " + tSliced.dimensions.y);

        tk2dTileMap tMap = Make<tk2dTileMap>("TileMap");
        tMap.width = 4;
        tMap.height = 3;
        // Each layer's game object is a child of the map, so the layers sit at transform indices 0
        // and 1.
        tMap.Layers = new[] { new Layer { gameObject = Child("Ground", tMap.transform) }, new Layer { gameObject = Child("Decor", tMap.transform) } };
        // Only the ground layer asks for a collider, and the collider object below is added under
        // that layer.
        tMap.data.Layers = new[] { new LayerInfo { generateCollider = true }, new LayerInfo() };

        // Fills row 0 of layer 0 with tile 1 across all 4 columns. The stub keys each tile by x, y
        // and layer, and an unset cell reads as -1.
        for (int i = 0; i < tMap.width; ++i) {

            tMap.SetTile(i, 0, 0, 1);
        }

        tMap.SetTile(1, 1, 1, 2);
        MeshCollider tCollider = Child("Collider", tMap.Layers[0].gameObject.transform).AddComponent<MeshCollider>();
        // Four vertices and six indices make two triangles.
        tCollider.sharedMesh = new Mesh { vertices = new Vector3[4], triangles = new[] { 0, 1, 2, 0, 2, 3 }, normals = new Vector3[4] };
        // A prefab instance that the map lists as placed on it; it is also parented under the map.
        tMap.TilePrefabsList.Add(new tk2dTileMap.TilemapPrefabInstance { instance = Child("Tree 1", tMap.transform) });
        tMap.gameObject.SetActive(true);

        NoTileMap tLevel = Make<NoTileMap>("Level");
        // Save runs while the object is still inactive, before its Awake.
        tLevel.Save();
        tLevel.gameObject.SetActive(true);

        // Lists each child of the level object, with its batched sprite count if it has a
        // tk2dStaticSpriteBatcher. Each grandchild follows, with a MeshCollider's triangle count
        // taken as its index count divided by 3, rounded down.
        for (int i = 0; i < tLevel.transform.childCount; ++i) {

            Transform tBaked = tLevel.transform.GetChild(i);
            tk2dStaticSpriteBatcher tBatcher = tBaked.GetComponent<tk2dStaticSpriteBatcher>();
            Console.Write("Baked " + tBaked.gameObject.name + ": " + (tBatcher == null ? "" : tBatcher.batchedSprites.Length + " sprites"));

            for (int j = 0; j < tBaked.childCount; ++j) {

                MeshCollider tRebuilt = tBaked.GetChild(j).GetComponent<MeshCollider>();
                Console.Write(" " + tBaked.GetChild(j).gameObject.name + (tRebuilt == null ? "" : " with a rebuilt collider of " + tRebuilt.sharedMesh.triangles.Length / 3 + " triangles"));
            }

            Console.WriteLine();
        }
    }
}
