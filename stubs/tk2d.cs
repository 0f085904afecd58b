// Stand-in for 2D Toolkit, a sprite system that cannot be had here: only the members that the game's scripts
// call, with their data. Nothing is drawn: Commit and Build, which make the meshes, do nothing.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData {

    public float halfTargetHeight;
}

public class tk2dBaseSprite : MonoBehaviour {

    public Color color = Color.white;
    public tk2dSpriteCollectionData Collection;
}

public class tk2dSprite : tk2dBaseSprite {

}

public class tk2dSlicedSprite : tk2dBaseSprite {

    /// <summary>
    /// A plain field here; in 2D Toolkit, setting dimensions also rebuilds the sprite's mesh.
    /// </summary>
    public Vector2 dimensions;
}

public class tk2dTextMesh : MonoBehaviour {

    public string text = string.Empty;

    public void Commit() {

    }
}

public class tk2dTileMapData {

    public Vector3 tileSize = Vector3.one;
    public tk2dRuntime.TileMap.LayerInfo[] Layers;
}

public class tk2dTileMap : MonoBehaviour {

    public class TilemapPrefabInstance {

        public GameObject instance;
    }

    public int width;
    public int height;
    public tk2dTileMapData data = new tk2dTileMapData();
    public tk2dRuntime.TileMap.Layer[] Layers;
    public tk2dSpriteCollectionData SpriteCollectionInst;
    public List<TilemapPrefabInstance> TilePrefabsList = new List<TilemapPrefabInstance>();

    private Dictionary<(int, int, int), int> mTiles = new Dictionary<(int, int, int), int>();

    public int GetTile(int inX, int inY, int inLayer) {

        int tTile;
        return mTiles.TryGetValue((inX, inY, inLayer), out tTile) ? tTile : -1;
    }

    public void SetTile(int inX, int inY, int inLayer, int inTile) {

        mTiles[(inX, inY, inLayer)] = inTile;
    }

    public Vector3 GetTilePosition(int inX, int inY) {

        return new Vector3(inX * data.tileSize.x, inY * data.tileSize.y, 0);
    }
}

public class tk2dBatchedSprite {

    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
    public Matrix4x4 relativeMatrix;
}

public class tk2dStaticSpriteBatcher : MonoBehaviour {

    public enum Flags { None = 0, GenerateCollider = 1 }

    public tk2dBatchedSprite[] batchedSprites;
    public Flags flags;

    public void SetFlag(Flags inFlag, bool inIsSet) {

        flags = inIsSet ? flags | inFlag : flags & ~inFlag;
    }

    public void Build() {

    }
}

namespace tk2dRuntime.TileMap {

    public class Layer {

        public GameObject gameObject;
    }

    public class LayerInfo {

        public bool skipMeshGeneration;
        public bool generateCollider;
    }
}
