/*
 * Builds a small three-layer tk2dTileMap with painted tiles, a layer collider and a prefab
 * instance, then checks what NoTileMap.Save produces. The test expects a "Prefabs" holder and one
 * baked layer, with sprites batched at tile positions. It also expects a collider placeholder that
 * gets its MeshCollider only when the baked object is activated. The second test checks that Save
 * changes nothing when no tile map exists.
 */
using tk2dRuntime.TileMap;
using UnityEngine;
using Xunit;

public class TileMapTests : EngineTest {

    /// <summary>
    /// Parents first, then sets the world position, so the given position holds whatever the
    /// parent's offset.
    /// </summary>
    private static GameObject Child(string inName, Transform inParent, Vector3 inPosition) {

        GameObject tObject = new GameObject(inName);
        tObject.transform.parent = inParent;
        tObject.transform.position = inPosition;
        return tObject;
    }

    [Fact]
    public void SaveBakesThePaintedMapThatANoTileMapRebuildsTheCollidersOfWhenActivated() {

        tk2dTileMap tMap = Make<tk2dTileMap>("TileMap");
        tMap.transform.position = new Vector3(10, 0, 0);
        tMap.width = 3;
        tMap.height = 2;
        tMap.data.tileSize = new Vector3(2, 3, 1);
        tMap.SpriteCollectionInst = new tk2dSpriteCollectionData();
        tMap.Layers = new Layer[3];
        tMap.data.Layers = new LayerInfo[3];
        string[] tNames = { "Ground", "Empty", "Skipped" };

        // Only layer 0 requests a collider and layer 2 skips mesh generation, so "Ground" is the
        // only layer expected in the baked result.
        for (int i = 0; i < 3; ++i) {

            tMap.Layers[i] = new Layer { gameObject = Child(tNames[i], tMap.transform, new Vector3(10, 0, i)) };
            tMap.data.Layers[i] = new LayerInfo { generateCollider = i == 0, skipMeshGeneration = i == 2 };
        }

        // Arguments are x, y, layer, sprite id; the tile on layer 2 should not be baked.
        tMap.SetTile(0, 0, 0, 4);
        tMap.SetTile(2, 1, 0, 5);
        tMap.SetTile(1, 1, 2, 6);

        MeshCollider tCollider = Child("Collider", tMap.Layers[0].gameObject.transform, new Vector3(1, 1, 1)).AddComponent<MeshCollider>();
        tCollider.sharedMesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, triangles = new[] { 0, 1, 2 }, normals = new Vector3[3] };
        tCollider.sharedMaterial = new PhysicMaterial();
        Child("Renderer", tMap.Layers[0].gameObject.transform, new Vector3(0, 0, 0));

        Child("Tree 1 (2)", tMap.transform, new Vector3(4, 5, 6));
        // Index 3 is the tree, because the three layer objects were added as children first.
        tMap.TilePrefabsList.Add(new tk2dTileMap.TilemapPrefabInstance { instance = tMap.transform.GetChild(3).gameObject });
        tMap.gameObject.SetActive(true);

        NoTileMap tBaked = Make<NoTileMap>("Baked");
        Child("Old", tBaked.transform, new Vector3(0, 0, 0));
        tBaked.Save();

        Assert.Equal(tMap.transform.position, tBaked.transform.position);
        // "Old" is gone: only the prefab holder and "Ground" remain.
        Assert.Equal(2, tBaked.transform.childCount);

        Transform tPrefab = tBaked.transform.GetChild(0).GetChild(0);
        Assert.Equal("Prefabs", tPrefab.parent.gameObject.name);
        // The instance-count suffix " 1 (2)" is expected to be stripped from the name.
        Assert.Equal("Tree", tPrefab.gameObject.name);
        Assert.Equal(new Vector3(4, 5, 6), tPrefab.position);

        Transform tGround = tBaked.transform.GetChild(1);
        Assert.Equal("Ground", tGround.gameObject.name);
        Assert.Equal(new Vector3(10, 0, 0), tGround.position);

        tk2dBatchedSprite[] tSprites = tGround.GetComponent<tk2dStaticSpriteBatcher>().batchedSprites;
        Assert.Equal(new[] { 4, 5 }, System.Array.ConvertAll(tSprites, tSprite => tSprite.spriteId));
        // Tile (2,1) with tile size (2,3) sits at x = 2*2 = 4 and y = 1*3 = 3.
        Assert.Equal(new[] { 4f, 3f, 1f }, new[] { tSprites[1].relativeMatrix.m03, tSprites[1].relativeMatrix.m13, tSprites[1].relativeMatrix.m33 });
        Assert.Same(tMap.SpriteCollectionInst, tSprites[0].spriteCollection);

        // The "Renderer" child is not carried over; only the collider child survives, renamed
        // "Col".
        Assert.Equal(1, tGround.childCount);
        GameObject tCol = tGround.GetChild(0).gameObject;
        Assert.Equal("Col", tCol.name);
        Assert.Equal(new Vector3(1, 1, 1), tCol.transform.position);
        Assert.Null(tCol.GetComponent<MeshCollider>());

        // Activation rebuilds the MeshCollider from saved mesh data, sharing the original physics
        // material.
        tBaked.gameObject.SetActive(true);
        MeshCollider tRebuilt = tCol.GetComponent<MeshCollider>();
        Assert.Equal(tCollider.sharedMesh.vertices, tRebuilt.sharedMesh.vertices);
        Assert.Equal(tCollider.sharedMesh.triangles, tRebuilt.sharedMesh.triangles);
        Assert.Same(tCollider.sharedMaterial, tRebuilt.sharedMaterial);
    }

    [Fact]
    public void SaveWithoutATileMapLeavesTheBakedMapAsItWas() {

        NoTileMap tBaked = Make<NoTileMap>("Baked");
        Child("Old", tBaked.transform, new Vector3(0, 0, 0));

        tBaked.Save();
        Assert.Equal("Old", tBaked.transform.GetChild(0).gameObject.name);
    }
}
